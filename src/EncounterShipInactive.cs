/*
 * Answers the same ship queries as an active ship using its setup alone, and reports itself as
 * inactive and not in the encounter. Each getter checks the setup for null, so after Dispose they
 * return Zero, null, false, empty or 0 instead of throwing.
 */
using System;
using Cyrotor;

/// <summary>
/// A ship that came to the battle but sits in no flotilla: it is reported, never fought.
/// </summary>
public class EncounterShipInactive : IEncounterShipRequestedData, IDisposable
{
	private EncounterShipSetup shipSetup;

	public EncounterShipInactive(EncounterShipSetup shipSetup)
	{
		this.shipSetup = shipSetup;
	}

	public bool ActiveInEncounter
	{
		get
		{
			return false;
		}
	}

	public GameEntityGUID CamouflagedShipDesignGUID
	{
		get
		{
			return (this.shipSetup != null) ? this.shipSetup.CamouflagedShipDesignGUID : GameEntityGUID.Zero;
		}
	}

	public Empire Empire
	{
		get
		{
			return (this.shipSetup != null) ? this.shipSetup.Empire : null;
		}
	}

	public bool IsCamouflaged
	{
		get
		{
			return this.shipSetup != null && this.shipSetup.IsCamouflaged;
		}
	}

	public StaticString LevelName
	{
		get
		{
			return (this.shipSetup != null) ? this.shipSetup.LevelName : StaticString.Empty;
		}
	}

	public Ship Ship
	{
		get
		{
			return (this.shipSetup != null) ? this.shipSetup.Ship : null;
		}
	}

	public ShipDesign ShipDesign
	{
		get
		{
			return (this.shipSetup != null) ? this.shipSetup.ShipDesign : null;
		}
	}

	public GameEntityGUID ShipGUID
	{
		get
		{
			return (this.shipSetup != null) ? this.shipSetup.ShipGUID : GameEntityGUID.Zero;
		}
	}

	public EncounterEntityStatus Status
	{
		get
		{
			return EncounterEntityStatus.Inactive;
		}
	}

	public void Dispose()
	{
		// Only drops the reference; the setup itself is not disposed here.
		this.shipSetup = null;
	}

	public float GetPropertyValue(StaticString propertyName)
	{
		// After Dispose this returns 0, which a caller cannot tell apart from a real zero value.
		return (this.shipSetup != null) ? this.shipSetup.GetPropertyValue(propertyName) : 0f;
	}
}
