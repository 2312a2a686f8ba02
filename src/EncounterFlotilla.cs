using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// One flotilla slot of a group's play in battle, with the ships its setup put there.
/// </summary>
public class EncounterFlotilla : EncounterEntity_Flotilla, IEncounterFlotillaRequestedData
{
	public EncounterFlotilla(GameEntityGUID encounterEntityGUID, EncounterFlotillaDefinition flotillaDefinition, int index, EncounterGroup parent, bool reinforcement)
		: base(encounterEntityGUID, parent)
	{
		this.FlotillaDefinition = flotillaDefinition;
		this.Index = index;
		this.Reinforcement = reinforcement;
		this.IsFlotillaValid = true;
		this.Ships = new EncounterShip[0];
		this.FlotillaEncounterGUID = encounterEntityGUID;
		this.GroupEncounterGUID = parent.GroupEncounterGUID;
		this.BuildSimulationObject(string.Format("{0}Flotilla#{1}", reinforcement ? "Reinforcement" : string.Empty, index));
	}

	/// <summary>
	/// The range the flotilla fights at in each phase, as set by the battle; null until then.
	/// </summary>
	public EncounterFlotillaTargetingRange[] AvailableTargetingRanges { get; set; }

	public EncounterFlotillaDefinition FlotillaDefinition { get; private set; }

	public int Index { get; private set; }

	/// <summary>
	/// A flotilla fights only when its slot may be used and holds at least one ship.
	/// </summary>
	public bool IsActiveInEncounter
	{
		get
		{
			return this.IsFlotillaValid && this.Ships.Length > 0;
		}
	}

	public bool IsFlotillaValid { get; private set; }

	public bool Reinforcement { get; private set; }

	public EncounterShip[] Ships { get; private set; }

	public IEnumerable<IEncounterShipRequestedData> ShipsData
	{
		get
		{
			for (int i = 0; i < this.Ships.Length; i++)
			{
				yield return this.Ships[i];
			}
		}
	}

	public EncounterFlotillaSpawnParametersDefinition SpawnParametersDefinition { get; private set; }

	/// <summary>
	/// The path the flotilla follows in the battle, given by its match.
	/// </summary>
	public EncounterTrajectory Trajectory { get; set; }

	public override IEnumerable<IEncounterEntity> SubEntities
	{
		get
		{
			return this.SubEntitiesList;
		}
	}

	public override EncounterEntityType SubEntityType
	{
		get
		{
			return EncounterEntityType.Ship;
		}
	}

	public override EncounterEntityType Type
	{
		get
		{
			return EncounterEntityType.Flotilla;
		}
	}

	/// <summary>
	/// Builds one battle ship per ship of the setup; each is registered and becomes a child.
	/// </summary>
	public void ParseSetup(EncounterFlotillaSetup flotillaSetup, IEncounterEntityRepository repository)
	{
		this.IsFlotillaValid = flotillaSetup.IsFlotillaValid;
		if (this.FlotillaDefinition != null)
		{
			foreach (SimulationDescriptor descriptor in this.FlotillaDefinition.GetDescriptors())
			{
				this.AddDescriptor(descriptor, false);
			}
		}

		this.Ships = new EncounterShip[flotillaSetup.ShipSetups.Count];
		for (int i = 0; i < flotillaSetup.ShipSetups.Count; i++)
		{
			EncounterShip encounterShip = new EncounterShip(repository.GenerateEncounterEntityGUID(), flotillaSetup.ShipSetups[i], this, repository);
			repository.Register(encounterShip);
			this.Ships[i] = encounterShip;
			this.AddChild(encounterShip);
			this.SubEntitiesList.Add(encounterShip);
		}

		this.Refresh(false);
	}

	public void SetSpawnParametersDefinition(EncounterFlotillaSpawnParametersDefinition spawnParametersDefinition)
	{
		this.SpawnParametersDefinition = spawnParametersDefinition;
	}

	protected override void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}

		base.Dispose(disposing);
		if (disposing)
		{
			for (int i = 0; i < this.Ships.Length; i++)
			{
				this.Ships[i].Dispose();
			}

			this.Ships = new EncounterShip[0];
			this.FlotillaDefinition = null;
		}
	}
}
