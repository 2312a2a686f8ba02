/*
 * Builds one ship section for the battle. It takes the ship, flotilla and group GUIDs from its
 * parent ship and builds its simulation object. It then creates, registers and attaches one module
 * per section module. Dispose releases the modules and drops the game section.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// One section of a ship in battle and the modules mounted on it.
/// </summary>
public class EncounterShipSection : EncounterEntity_Ship
{
	public EncounterShipSection(GameEntityGUID encounterEntityGUID, ShipSection section, EncounterShip parent, IEncounterEntityRepository repository)
		: base(encounterEntityGUID, parent)
	{
		this.Section = section;
		this.ShipEncounterGUID = parent.ShipEncounterGUID;
		this.FlotillaEncounterGUID = parent.FlotillaEncounterGUID;
		this.GroupEncounterGUID = parent.GroupEncounterGUID;
		this.BuildSimulationObject(section.SimulationObject.Name);
		// Unlike the ship's sections, Modules has no null fallback, so the game section must carry
		// a module list.
		this.Modules = new EncounterModule[section.Modules.Count];
		for (int i = 0; i < section.Modules.Count; i++)
		{
			this.Modules[i] = new EncounterModule(repository.GenerateEncounterEntityGUID(), section.Modules[i], this);
			repository.Register(this.Modules[i]);
			this.AddChild(this.Modules[i]);
			this.SubEntitiesList.Add(this.Modules[i]);
		}
	}

	public EncounterModule[] Modules { get; private set; }

	public ShipSection Section { get; private set; }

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
			return EncounterEntityType.Module;
		}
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
			for (int i = 0; i < this.Modules.Length; i++)
			{
				this.Modules[i].Dispose();
			}

			this.Modules = new EncounterModule[0];
			this.Section = null;
		}
	}

	protected override SimulationObject GetSimulationObjectToBuildUpon()
	{
		// Falls back to the game section's simulation object when the base offers none. After
		// Dispose, Section is null, so this must not be called then.
		return base.GetSimulationObjectToBuildUpon() ?? this.Section.SimulationObject;
	}
}
