using System.Collections.Generic;

/// <summary>
/// A fleet or garrison as it stands in a battle, with the ships it brought and the node it would
/// fall back to if its side retreats.
/// </summary>
public class EncounterGarrison : IEncounterGarrisonRequestedData
{
	private List<IEncounterShipRequestedData> ships = new List<IEncounterShipRequestedData>();

	public EncounterGarrison(EncounterGarrisonSetup garrisonSetup)
	{
		this.Garrison = garrisonSetup.Garrison;
		this.GarrisonGUID = garrisonSetup.GarrisonGUID;
		this.InvolvedInEncounter = garrisonSetup.InvolvedInEncounter;
		this.Reinforcement = garrisonSetup.Reinforcement;
		this.Ranking = garrisonSetup.Ranking;
		this.UpdateEscapeNode();
	}

	public int EmpireIndex
	{
		get
		{
			return (this.Garrison != null && this.Garrison.Empire != null) ? this.Garrison.Empire.Index : -1;
		}
	}

	/// <summary>
	/// Involved with all of its ships.
	/// </summary>
	public bool FullyInvolvedInEncounter
	{
		get
		{
			return this.InvolvedInEncounter && this.Garrison != null && this.ships.Count == this.Garrison.ShipsCount;
		}
	}

	public GameEntityGUID HeroShipGUID
	{
		get
		{
			return (this.Garrison != null && this.Garrison.HeroShip != null) ? this.Garrison.HeroShip.GUID : GameEntityGUID.Zero;
		}
	}

	/// <summary>
	/// The garrison's place in the attack order, from its setup.
	/// </summary>
	public int Ranking { get; private set; }

	public GameNode EstimatedEscapeNode { get; private set; }

	public Garrison Garrison { get; private set; }

	public GameEntityGUID GarrisonGUID { get; private set; }

	public string GarrisonLocalizedName
	{
		get
		{
			return (this.Garrison != null) ? this.Garrison.LocalizedName : string.Empty;
		}
	}

	// The hero leading the garrison's fleet (null when it has none).
	public Hero Hero
	{
		get
		{
			IHeroAssignation heroAssignation = this.Garrison as IHeroAssignation;
			return (heroAssignation != null) ? heroAssignation.AssignedHero : null;
		}
	}

	public bool InvolvedInEncounter { get; private set; }

	public bool Reinforcement { get; private set; }

	public IEnumerable<IEncounterShipRequestedData> ShipsData
	{
		get
		{
			return this.ships;
		}
	}

	/// <summary>
	/// A fleet falls back to the node it came from, when that is not where the battle is.
	/// </summary>
	public static GameNode GetBestEscapeNodeForFleet(Fleet fleet, GameNode orbit)
	{
		if (fleet == null)
		{
			return null;
		}

		GameNode escapeNode = fleet.GetEscapeNode();
		if (escapeNode == null || escapeNode == orbit)
		{
			return null;
		}

		return escapeNode;
	}

	public bool AddShip(IEncounterShipRequestedData ship)
	{
		if (ship == null || ship.Ship == null || ship.Ship.Garrison == null || ship.Ship.Garrison.GUID != this.GarrisonGUID)
		{
			return false;
		}

		if (!this.ships.Contains(ship))
		{
			this.ships.Add(ship);
		}

		return true;
	}

	public void UpdateEscapeNode()
	{
		Fleet fleet = this.Garrison as Fleet;
		this.EstimatedEscapeNode = (fleet != null) ? EncounterGarrison.GetBestEscapeNodeForFleet(fleet, fleet.Position.GetOrbit()) : null;
	}
}
