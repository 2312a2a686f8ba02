/*
 * Wraps a game ship for a battle. The constructor copies the flotilla and group GUIDs from its
 * parent flotilla and builds its simulation object. It then creates one section per game ship
 * section, registering each with the repository and attaching it as a child and a sub-entity.
 * Medals won during the fight collect in a list, and ApplyMedals hands them to a ship design.
 * Dispose releases the sections before dropping the setup.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// A ship fighting in a flotilla. It works on a copy of the game ship's values; the report applies
/// the changes back to the game ship afterwards.
/// </summary>
public class EncounterShip : EncounterEntity_Ship, IEncounterShipRequestedData, IMedalHolder
{
	/// <summary>
	/// Read by CamouflagedShipDesignGUID and GetSimulationObjectToBuildUpon, and set to null by
	/// Dispose.
	/// </summary>
	private EncounterShipSetup shipSetup;

	// The medals the report gave the ship in this battle.
	private readonly List<Medal> medals = new List<Medal>();

	public EncounterShip(GameEntityGUID encounterEntityGUID, EncounterShipSetup shipSetup, EncounterFlotilla parent, IEncounterEntityRepository repository)
		: base(encounterEntityGUID, parent)
	{
		this.shipSetup = shipSetup;
		this.Ship = shipSetup.Ship;
		this.InitialLevelDescriptorName = shipSetup.LevelName;
		this.ShipEncounterGUID = encounterEntityGUID;
		this.FlotillaEncounterGUID = parent.FlotillaEncounterGUID;
		this.GroupEncounterGUID = parent.GroupEncounterGUID;
		// Built from the game ship's simulation object name; GetSimulationObjectToBuildUpon picks
		// the object the build starts from.
		this.BuildSimulationObject(this.Ship.SimulationObject.Name);
		ShipSection[] sections = this.Ship.Sections ?? new ShipSection[0];
		this.Sections = new EncounterShipSection[sections.Length];
		for (int i = 0; i < sections.Length; i++)
		{
			// Each section takes a fresh GUID from the repository, is registered there, and is
			// added as a child and a sub-entity. A ship with three sections therefore registers
			// three sections plus all of their modules.
			this.Sections[i] = new EncounterShipSection(repository.GenerateEncounterEntityGUID(), sections[i], this, repository);
			repository.Register(this.Sections[i]);
			this.AddChild(this.Sections[i]);
			this.SubEntitiesList.Add(this.Sections[i]);
		}
	}

	public List<Medal> Medals
	{
		get
		{
			return this.medals;
		}
	}

	public void AddMedal(MedalDefinition medalDefinition)
	{
		// A null definition is ignored, so no empty medal enters the list.
		if (medalDefinition != null)
		{
			this.medals.Add(new Medal(medalDefinition));
		}
	}

	/// <summary>
	/// The medals won in this battle go to the ship's design.
	/// </summary>
	public void ApplyMedals(ShipDesign shipDesign)
	{
		if (shipDesign == null)
		{
			return;
		}
		for (int i = 0; i < this.medals.Count; i++)
		{
			shipDesign.AddMedal(this.medals[i].MedalDefinition);
		}
	}

	public bool ActiveInEncounter
	{
		get
		{
			return true;
		}
	}

	public GameEntityGUID CamouflagedShipDesignGUID
	{
		get
		{
			return this.shipSetup.CamouflagedShipDesignGUID;
		}
	}

	public Empire Empire
	{
		get
		{
			return this.Ship.GetEmpire();
		}
	}

	/// <summary>
	/// Where the ship stands within its flotilla's formation.
	/// </summary>
	public Vector3 FormationPosition { get; set; }

	public GameEntityGUID GarrisonGUID
	{
		get
		{
			return (this.Ship.Garrison != null) ? this.Ship.Garrison.GUID : GameEntityGUID.Zero;
		}
	}

	public StaticString InitialLevelDescriptorName { get; private set; }

	public bool IsCamouflaged
	{
		get
		{
			return this.Ship.IsCamouflaged;
		}
	}

	public StaticString LevelName
	{
		get
		{
			// Read from this encounter entity's descriptor of the ship level type, while
			// InitialLevelDescriptorName keeps the name the setup carried.
			return this.GetDescriptorNameFromType(Ship.ShipLevelDescriptorType);
		}
	}

	public EncounterShipSection[] Sections { get; private set; }

	public Ship Ship { get; private set; }

	public ShipDesign ShipDesign
	{
		get
		{
			return this.Ship.ShipDesign;
		}
	}

	public GameEntityGUID ShipGUID
	{
		get
		{
			return this.Ship.GUID;
		}
	}

	public StaticString ShipSize
	{
		get
		{
			return this.ShipDesign.Hull.Size;
		}
	}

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

	public override EncounterEntityType Type
	{
		get
		{
			return EncounterEntityType.Ship;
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
			// The disposed flag makes a repeated call return at once. Sections are disposed after
			// the base and then replaced by an empty array.
			for (int i = 0; i < this.Sections.Length; i++)
			{
				this.Sections[i].Dispose();
			}

			this.Sections = new EncounterShipSection[0];
			this.shipSetup = null;
		}
	}

	protected override SimulationObject GetSimulationObjectToBuildUpon()
	{
		// Tries the base's choice, then the setup's simulation object, then the ship's own, and
		// takes the first one that is not null.
		return base.GetSimulationObjectToBuildUpon() ?? this.shipSetup.SimulationObject ?? this.Ship.SimulationObject;
	}
}
