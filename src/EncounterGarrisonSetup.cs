/*
 * Builds one ship setup per ship of a garrison, hero included, and records whether the garrison
 * fights, whether it is held back and its place in the attack sequence. Pack writes only the
 * garrison GUID and three values. Unpack reads them back in the same order, finds the garrison by
 * that GUID and rebuilds fresh ship setups from it, so nothing per ship is read from the stream.
 */
using System.Collections.Generic;
using System.IO;
using Cyrotor.Unity.Framework;

/// <summary>
/// A fleet or garrison a contender brings to a battle. Those not involved wait their turn, in
/// AttackSequence order, as reinforcements.
/// </summary>
public class EncounterGarrisonSetup : IEncounterGarrisonRequestedData
{
	public EncounterGarrisonSetup()
	{
		this.ShipSetups = new List<EncounterShipSetup>();
	}

	public EncounterGarrisonSetup(Garrison garrison, bool involvedInEncounter, bool mainLine, int attackSequence) : this()
	{
		this.InvolvedInEncounter = involvedInEncounter;
		// A garrison outside the main line is a reinforcement.
		this.Reinforcement = !mainLine;
		this.AttackSequence = attackSequence;
		this.SetGarrison(garrison);
	}

	public int AttackSequence { get; private set; }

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
			// The hero ship counts here, as it does in SetGarrison, which adds one setup per ship
			// of ShipsIncludingHero. For example, 4 ships plus a hero need 5 setups.
			return this.InvolvedInEncounter && this.Garrison != null && this.ShipSetups.Count == this.Garrison.ShipsIncludingHeroCount;
		}
	}

	public Hero Hero
	{
		get
		{
			IHeroAssignation heroAssignation = this.Garrison as IHeroAssignation;
			return (heroAssignation != null) ? heroAssignation.AssignedHero : null;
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
	/// The garrison's place in the attack order.
	/// </summary>
	public int Ranking
	{
		get
		{
			return this.AttackSequence;
		}
	}

	public GameNode EstimatedEscapeNode
	{
		get
		{
			Fleet fleet = this.Garrison as Fleet;
			// Unlike EncounterGarrison, this does not drop an escape node that equals the battle's
			// orbit.
			return (fleet != null) ? fleet.GetEscapeNode() : null;
		}
	}

	public Garrison Garrison { get; private set; }

	public GameEntityGUID GarrisonGUID { get; private set; }

	public string GarrisonLocalizedName
	{
		get
		{
			return (this.Garrison != null) ? this.Garrison.LocalizedName : string.Empty;
		}
	}

	public bool InvolvedInEncounter { get; private set; }

	public bool Reinforcement { get; private set; }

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

	public void Pack(BinaryWriter writer)
	{
		// The GUID goes out as a 64-bit integer, and Unpack reads it with ReadUInt64. The order of
		// these four writes must match the reads.
		writer.Write((ulong)this.GarrisonGUID);
		writer.Write(this.InvolvedInEncounter);
		writer.Write(this.Reinforcement);
		writer.Write(this.AttackSequence);
	}

	/// <summary>
	/// The garrison is found again by its GUID; one that no longer exists is left null, with no ship.
	/// </summary>
	public void Unpack(BinaryReader reader)
	{
		GameEntityGUID garrisonGUID = reader.ReadUInt64();
		this.InvolvedInEncounter = reader.ReadBoolean();
		this.Reinforcement = reader.ReadBoolean();
		this.AttackSequence = reader.ReadInt32();
		Garrison garrison = null;
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (service != null)
		{
			service.TryGetValue<Garrison>(garrisonGUID, out garrison);
		}

		this.SetGarrison(garrison);
		// This is set after SetGarrison, which stores GameEntityGUID.Zero when no garrison was
		// found, so the packed GUID is kept even then.
		this.GarrisonGUID = garrisonGUID;
	}

	private void SetGarrison(Garrison garrison)
	{
		this.Garrison = garrison;
		this.GarrisonGUID = (garrison != null) ? garrison.GUID : GameEntityGUID.Zero;
		// Clearing first lets SetGarrison run again, as Unpack does, without doubling the ship
		// setups.
		this.ShipSetups.Clear();
		if (garrison != null)
		{
			foreach (Ship ship in garrison.ShipsIncludingHero)
			{
				this.ShipSetups.Add(new EncounterShipSetup(ship));
			}
		}
	}
}
