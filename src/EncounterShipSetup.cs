using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// One ship as placed in a group's setup before the battle: the game ship and the simulation object
/// the battle reads its values from (the ship's own, or a copy restored after a replay).
/// </summary>
public class EncounterShipSetup : IEncounterShipRequestedData
{
	public EncounterShipSetup(Ship ship)
	{
		this.Ship = ship;
		this.SimulationObject = ship.SimulationObject;
		this.LevelName = ship.GetDescriptorNameFromType(Ship.ShipLevelDescriptorType);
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
			return GameEntityGUID.Zero;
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
	/// The largest honor multiplier among a group's ships applies to the whole group.
	/// </summary>
	public float HonorGainMultiplier
	{
		get
		{
			return this.GetPropertyValue(SimulationProperties.Ship.HonorGainMultiplier);
		}
	}

	public bool IsCamouflaged
	{
		get
		{
			return this.Ship.IsCamouflaged;
		}
	}

	public StaticString LevelName { get; set; }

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

	public SimulationObject SimulationObject { get; set; }

	public EncounterEntityStatus Status
	{
		get
		{
			return EncounterEntityStatus.Alive;
		}
	}

	public float GetPropertyValue(StaticString propertyName)
	{
		return (this.SimulationObject != null) ? this.SimulationObject.GetPropertyValue(propertyName) : 0f;
	}
}
