using System.Collections.Generic;

/// <summary>
/// The ships a player puts in one flotilla slot of the chosen play; the slot's definition says what
/// it accepts.
/// </summary>
public class EncounterFlotillaSetup : IEncounterFlotillaRequestedData
{
	public EncounterFlotillaSetup(EncounterFlotillaDefinition flotillaDefinition)
	{
		this.FlotillaDefinition = flotillaDefinition;
		this.ShipSetups = new List<EncounterShipSetup>();
		this.IsFlotillaValid = true;
	}

	public EncounterFlotillaDefinition FlotillaDefinition { get; private set; }

	/// <summary>
	/// False when the play offers this slot but the group may not use it.
	/// </summary>
	public bool IsFlotillaValid { get; set; }

	public List<EncounterShipSetup> ShipSetups { get; private set; }

	public IEnumerable<IEncounterShipRequestedData> ShipsData
	{
		get
		{
			for (int i = 0; i < this.ShipSetups.Count; i++)
			{
				yield return this.ShipSetups[i];
			}
		}
	}

	/// <summary>
	/// Looks in target for a ship that can take the place of shipSetup, so that both flotillas stay
	/// valid once shipSetup moves from source to target and the other ship moves back.
	/// </summary>
	public static bool TryFindShipToSwapWith(EncounterShipSetup shipSetup, EncounterFlotillaSetup source, EncounterFlotillaSetup target, out EncounterShipSetup shipToSwapWith)
	{
		shipToSwapWith = null;
		if (shipSetup == null || source == null || target == null || source == target)
		{
			return false;
		}

		List<EncounterShipSetup> sourceShips = new List<EncounterShipSetup>(source.ShipSetups);
		sourceShips.Remove(shipSetup);
		for (int i = 0; i < target.ShipSetups.Count; i++)
		{
			EncounterShipSetup candidate = target.ShipSetups[i];
			List<EncounterShipSetup> targetShips = new List<EncounterShipSetup>(target.ShipSetups);
			targetShips.Remove(candidate);
			if (target.FlotillaDefinition.IsShipValid(shipSetup, targetShips) && source.FlotillaDefinition.IsShipValid(candidate, sourceShips))
			{
				shipToSwapWith = candidate;
				return true;
			}
		}

		return false;
	}

	public bool CanAddShip(EncounterShipSetup shipSetup)
	{
		if (shipSetup == null || !this.IsFlotillaValid || this.ShipSetups.Contains(shipSetup))
		{
			return false;
		}

		return this.FlotillaDefinition == null || this.FlotillaDefinition.IsShipValid(shipSetup, this.ShipSetups);
	}

	public bool AddShip(EncounterShipSetup shipSetup, bool check)
	{
		if (check && !this.CanAddShip(shipSetup))
		{
			return false;
		}

		this.ShipSetups.Add(shipSetup);
		return true;
	}

	public bool CanRemoveShip(EncounterShipSetup shipSetup)
	{
		return this.ShipSetups.Contains(shipSetup);
	}

	public bool RemoveShip(EncounterShipSetup shipSetup)
	{
		return this.ShipSetups.Remove(shipSetup);
	}
}
