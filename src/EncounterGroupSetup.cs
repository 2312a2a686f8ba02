/*
 * Keeps the contenders' garrison setups and, once a play is set, splits their ships into main and
 * reinforcement flotilla setups plus two unassigned lists. SetPlay rebuilds all four lists from
 * scratch, and AddContenderSetup calls it again when asked, with the group last passed in. Pack
 * writes the role, distribution method, spawn index, play name, contenders and then both flotilla
 * lists as ship GUIDs. Unpack reads them in the same order, and the contenders must come before
 * the flotillas because ships are matched by GUID among the contenders' ships.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// A group's plan for a battle: the chosen play, the fleets its contenders bring, and which ship
/// goes in which flotilla slot of the play. Ships that fit no slot stay unassigned.
/// </summary>
public class EncounterGroupSetup : IDisposable
{
	/// <summary>
	/// This is the group from the last SetPlay. Its prerequisite context is reused when
	/// AddContenderSetup refreshes the flotillas, and Dispose clears it.
	/// </summary>
	private EncounterGroup lastGroup;

	public EncounterGroupSetup()
	{
		this.ContenderSetups = new List<EncounterContenderSetup>();
		this.FlotillaSetups = new List<EncounterFlotillaSetup>();
		this.ReinforcementFlotillaSetups = new List<EncounterFlotillaSetup>();
		this.UnassignedShipList = new EncounterGroupSetup.ShipSetupList();
		this.UnassignedReinforcementShipList = new EncounterGroupSetup.ShipSetupList();
		// Starts true so that a setup built in code counts as properly unpacked; only Unpack sets
		// it to false.
		this.HasBeenProperlyUnpacked = true;
	}

	public EncounterGroupSetup(EncounterGroupRole role) : this()
	{
		this.Role = role;
	}

	public enum ShipsDistributionMethod
	{
		Default,
		OptimalRange
	}

	public int AvailableShipsCount
	{
		get
		{
			// Counts front-line ships only, whether or not they sit in a flotilla.
			int count = 0;
			foreach (EncounterShipSetup shipSetup in this.GetContenderShipSetups(false))
			{
				count++;
			}

			return count;
		}
	}

	public List<EncounterContenderSetup> ContenderSetups { get; private set; }

	public ShipsDistributionMethod CurrentDistributionMethod { get; set; }

	public List<EncounterFlotillaSetup> FlotillaSetups { get; private set; }

	/// <summary>
	/// False when a ship or the play named in the packed setup could not be found again.
	/// </summary>
	public bool HasBeenProperlyUnpacked { get; private set; }

	/// <summary>
	/// Command points of every ship the contenders bring to the front line.
	/// </summary>
	public float OverallCommandPoints
	{
		get
		{
			float commandPoints = 0f;
			foreach (EncounterShipSetup shipSetup in this.GetContenderShipSetups(false))
			{
				commandPoints += shipSetup.Ship.CommandPoints;
			}

			return commandPoints;
		}
	}

	public EncounterPlayDefinition PlayDefinition { get; private set; }

	public List<EncounterFlotillaSetup> ReinforcementFlotillaSetups { get; private set; }

	public int ReinforcementSpawnParametersIndex { get; set; }

	public EncounterGroupRole Role { get; private set; }

	public EncounterGroupSetup.ShipSetupList UnassignedReinforcementShipList { get; private set; }

	public EncounterGroupSetup.ShipSetupList UnassignedShipList { get; private set; }

	public void AddContenderSetup(EncounterContenderSetup contenderSetup, bool refreshFlotillas)
	{
		if (contenderSetup == null)
		{
			return;
		}

		// Any setup with the same contender index is replaced, so adding a contender twice leaves
		// one entry, now at the end of the list.
		this.ContenderSetups.RemoveAll(setup => setup.ContenderIndex == contenderSetup.ContenderIndex);
		this.ContenderSetups.Add(contenderSetup);
		// Without a refresh, the flotillas keep their current ships, and the new contender's ships
		// are in no flotilla and no unassigned list until SetPlay runs.
		if (refreshFlotillas && this.PlayDefinition != null)
		{
			this.SetPlay(this.PlayDefinition, this.lastGroup);
		}
	}

	public void Dispose()
	{
		this.ContenderSetups.Clear();
		this.FlotillaSetups.Clear();
		this.ReinforcementFlotillaSetups.Clear();
		this.UnassignedShipList.Clear();
		this.UnassignedReinforcementShipList.Clear();
		this.lastGroup = null;
	}

	public EncounterContenderSetup GetContenderSetupByContenderIndex(int contenderIndex)
	{
		for (int i = 0; i < this.ContenderSetups.Count; i++)
		{
			if (this.ContenderSetups[i].ContenderIndex == contenderIndex)
			{
				return this.ContenderSetups[i];
			}
		}

		return null;
	}

	public IEnumerable<EncounterShipSetup> GetHeroShipSetups()
	{
		// Walks the main flotillas, then the reinforcement flotillas. Unassigned ships are never
		// returned.
		foreach (EncounterShipSetup shipSetup in this.GetAssignedShipSetups())
		{
			if (shipSetup.Ship is HeroShip)
			{
				yield return shipSetup;
			}
		}
	}

	public IEnumerable<IEncounterShipRequestedData> GetShipsData()
	{
		foreach (EncounterShipSetup shipSetup in this.GetAssignedShipSetups())
		{
			yield return shipSetup;
		}
	}

	public void ResetShipDistributionMethod(Empire empire)
	{
		DepartmentOfDefense agency = (empire != null) ? empire.GetAgency<DepartmentOfDefense>() : null;
		// With no empire or no agency, the current method is left as it is.
		if (agency != null)
		{
			this.CurrentDistributionMethod = agency.LastSelectedEncounterShipDistributionMethod;
		}
	}

	/// <summary>
	/// Takes the play's flotilla slots and fills them again with the contenders' ships, front-line
	/// ships in the main slots and reinforcements in the reinforcement slots, in the order the
	/// fleets were added. A slot the group may not use stays empty.
	/// </summary>
	public void SetPlay(EncounterPlayDefinition playDefinition, EncounterGroup group)
	{
		this.PlayDefinition = playDefinition;
		this.lastGroup = group;
		// All four lists are emptied before the null check, so a null play leaves no flotillas and
		// no unassigned ships.
		this.FlotillaSetups.Clear();
		this.ReinforcementFlotillaSetups.Clear();
		this.UnassignedShipList.Clear();
		this.UnassignedReinforcementShipList.Clear();
		if (playDefinition == null)
		{
			return;
		}

		// With no group there is no context, and every flotilla counts as valid.
		PrerequisiteContext context = (group != null) ? group.PrerequisiteContext : null;
		EncounterGroupSetup.FillFlotillaSetups(playDefinition.Flotillas, context, this.FlotillaSetups);
		EncounterGroupSetup.FillFlotillaSetups(playDefinition.ReinforcementFlotillas, context, this.ReinforcementFlotillaSetups);
		// Main slots take only the ships of front-line garrisons, and reinforcement slots only
		// those of reinforcement garrisons.
		EncounterGroupSetup.Distribute(this.GetContenderShipSetups(false), this.FlotillaSetups, this.UnassignedShipList);
		EncounterGroupSetup.Distribute(this.GetContenderShipSetups(true), this.ReinforcementFlotillaSetups, this.UnassignedReinforcementShipList);
	}

	public void Pack(BinaryWriter writer)
	{
		writer.Write((int)this.Role);
		writer.Write((int)this.CurrentDistributionMethod);
		writer.Write(this.ReinforcementSpawnParametersIndex);
		// An empty name stands for no play. Unpack then leaves PlayDefinition null without marking
		// the setup as badly unpacked.
		writer.Write((this.PlayDefinition != null) ? this.PlayDefinition.Name.ToString() : string.Empty);
		writer.Write(this.ContenderSetups.Count);
		for (int i = 0; i < this.ContenderSetups.Count; i++)
		{
			this.ContenderSetups[i].Pack(writer);
		}

		// Each flotilla stores only its validity and its ship GUIDs. Unpack recovers the
		// definitions from the play by index.
		EncounterGroupSetup.PackFlotillaSetups(writer, this.FlotillaSetups);
		EncounterGroupSetup.PackFlotillaSetups(writer, this.ReinforcementFlotillaSetups);
	}

	/// <summary>
	/// Reads what Pack wrote. Ships are found again among the contenders' fleets by their GUID.
	/// </summary>
	public void Unpack(BinaryReader reader)
	{
		// Dispose empties every list and clears lastGroup, so Unpack replaces the setup instead of
		// adding to it.
		this.Dispose();
		this.HasBeenProperlyUnpacked = true;
		this.Role = (EncounterGroupRole)reader.ReadInt32();
		this.CurrentDistributionMethod = (ShipsDistributionMethod)reader.ReadInt32();
		this.ReinforcementSpawnParametersIndex = reader.ReadInt32();
		string playName = reader.ReadString();
		this.PlayDefinition = null;
		if (!string.IsNullOrEmpty(playName))
		{
			IDatabase<EncounterPlayDefinition> database = Databases.GetDatabase<EncounterPlayDefinition>(false);
			EncounterPlayDefinition playDefinition;
			if (database != null && database.TryGetValue(playName, out playDefinition))
			{
				this.PlayDefinition = playDefinition;
			}
			else
			{
				this.HasBeenProperlyUnpacked = false;
			}
		}

		int contenderCount = reader.ReadInt32();
		for (int i = 0; i < contenderCount; i++)
		{
			EncounterContenderSetup contenderSetup = new EncounterContenderSetup();
			contenderSetup.Unpack(reader);
			this.ContenderSetups.Add(contenderSetup);
		}

		// The contenders are already read at this point, which FindContenderShipSetup needs
		// because it searches their garrison setups.
		this.UnpackFlotillaSetups(reader, (this.PlayDefinition != null) ? this.PlayDefinition.Flotillas : null, this.FlotillaSetups);
		this.UnpackFlotillaSetups(reader, (this.PlayDefinition != null) ? this.PlayDefinition.ReinforcementFlotillas : null, this.ReinforcementFlotillaSetups);
		this.CollectUnassigned(false, this.FlotillaSetups, this.UnassignedShipList);
		this.CollectUnassigned(true, this.ReinforcementFlotillaSetups, this.UnassignedReinforcementShipList);
	}

	private static void FillFlotillaSetups(EncounterFlotillaDefinition[] flotillaDefinitions, PrerequisiteContext context, List<EncounterFlotillaSetup> flotillaSetups)
	{
		if (flotillaDefinitions == null)
		{
			return;
		}

		for (int i = 0; i < flotillaDefinitions.Length; i++)
		{
			EncounterFlotillaSetup flotillaSetup = new EncounterFlotillaSetup(flotillaDefinitions[i]);
			// For example, a play with three slots whose second slot fails its prerequisites gives
			// three setups, with the second marked invalid so that CanAddShip refuses every ship
			// for it.
			flotillaSetup.IsFlotillaValid = context == null || flotillaDefinitions[i].IsFlotillaValid(context);
			flotillaSetups.Add(flotillaSetup);
		}
	}

	private static void Distribute(IEnumerable<EncounterShipSetup> shipSetups, List<EncounterFlotillaSetup> flotillaSetups, EncounterGroupSetup.ShipSetupList unassigned)
	{
		foreach (EncounterShipSetup shipSetup in shipSetups)
		{
			bool assigned = false;
			// Each ship goes to the first flotilla, in play order, that accepts it. For example,
			// if slot 0 refuses a ship and slot 1 takes it, slot 2 and later slots are not tried.
			for (int i = 0; i < flotillaSetups.Count && !assigned; i++)
			{
				// With the check on, AddShip goes through CanAddShip, which also refuses ships for
				// invalid flotillas and ships the flotilla already holds.
				assigned = flotillaSetups[i].AddShip(shipSetup, true);
			}

			if (!assigned)
			{
				unassigned.Add(shipSetup);
			}
		}
	}

	private static void PackFlotillaSetups(BinaryWriter writer, List<EncounterFlotillaSetup> flotillaSetups)
	{
		writer.Write(flotillaSetups.Count);
		for (int i = 0; i < flotillaSetups.Count; i++)
		{
			writer.Write(flotillaSetups[i].IsFlotillaValid);
			writer.Write(flotillaSetups[i].ShipSetups.Count);
			for (int j = 0; j < flotillaSetups[i].ShipSetups.Count; j++)
			{
				writer.Write((ulong)flotillaSetups[i].ShipSetups[j].ShipGUID);
			}
		}
	}

	private void UnpackFlotillaSetups(BinaryReader reader, EncounterFlotillaDefinition[] flotillaDefinitions, List<EncounterFlotillaSetup> flotillaSetups)
	{
		int flotillaCount = reader.ReadInt32();
		for (int i = 0; i < flotillaCount; i++)
		{
			// Definitions are matched by position. A packed flotilla past the end of the play's
			// list, or read with no play, gets a null definition.
			EncounterFlotillaDefinition flotillaDefinition = (flotillaDefinitions != null && i < flotillaDefinitions.Length) ? flotillaDefinitions[i] : null;
			EncounterFlotillaSetup flotillaSetup = new EncounterFlotillaSetup(flotillaDefinition);
			flotillaSetup.IsFlotillaValid = reader.ReadBoolean();
			int shipCount = reader.ReadInt32();
			for (int j = 0; j < shipCount; j++)
			{
				GameEntityGUID shipGUID = reader.ReadUInt64();
				EncounterShipSetup shipSetup = this.FindContenderShipSetup(shipGUID);
				if (shipSetup != null)
				{
					// The ship is added directly without CanAddShip, so the packed assignment
					// comes back even if it would not pass the slot's rules now.
					flotillaSetup.ShipSetups.Add(shipSetup);
				}
				else
				{
					// A ship no longer among the contenders is dropped, but its GUID has already
					// been read, so the stream stays aligned.
					this.HasBeenProperlyUnpacked = false;
				}
			}

			if (flotillaDefinition == null)
			{
				this.HasBeenProperlyUnpacked = false;
			}

			flotillaSetups.Add(flotillaSetup);
		}
	}

	private void CollectUnassigned(bool reinforcement, List<EncounterFlotillaSetup> flotillaSetups, EncounterGroupSetup.ShipSetupList unassigned)
	{
		foreach (EncounterShipSetup shipSetup in this.GetContenderShipSetups(reinforcement))
		{
			// Only the given flotilla list is searched. A front-line ship that unpacking placed in
			// a reinforcement flotilla, or the reverse, is therefore listed here as unassigned.
			if (!flotillaSetups.Exists(flotillaSetup => flotillaSetup.ShipSetups.Contains(shipSetup)))
			{
				unassigned.Add(shipSetup);
			}
		}
	}

	private EncounterShipSetup FindContenderShipSetup(GameEntityGUID shipGUID)
	{
		// Front-line ships are searched before reinforcements, and the first GUID match is
		// returned.
		foreach (EncounterShipSetup shipSetup in this.GetContenderShipSetups(false))
		{
			if (shipSetup.ShipGUID == shipGUID)
			{
				return shipSetup;
			}
		}

		foreach (EncounterShipSetup shipSetup in this.GetContenderShipSetups(true))
		{
			if (shipSetup.ShipGUID == shipGUID)
			{
				return shipSetup;
			}
		}

		return null;
	}

	private IEnumerable<EncounterShipSetup> GetAssignedShipSetups()
	{
		for (int i = 0; i < this.FlotillaSetups.Count; i++)
		{
			for (int j = 0; j < this.FlotillaSetups[i].ShipSetups.Count; j++)
			{
				yield return this.FlotillaSetups[i].ShipSetups[j];
			}
		}

		for (int i = 0; i < this.ReinforcementFlotillaSetups.Count; i++)
		{
			for (int j = 0; j < this.ReinforcementFlotillaSetups[i].ShipSetups.Count; j++)
			{
				yield return this.ReinforcementFlotillaSetups[i].ShipSetups[j];
			}
		}
	}

	private IEnumerable<EncounterShipSetup> GetContenderShipSetups(bool reinforcement)
	{
		for (int i = 0; i < this.ContenderSetups.Count; i++)
		{
			List<EncounterGarrisonSetup> garrisonSetups = this.ContenderSetups[i].GarrisonSetups;
			for (int j = 0; j < garrisonSetups.Count; j++)
			{
				// The filter uses each garrison's own Reinforcement flag, so all ships of one
				// garrison fall on the same side.
				if (garrisonSetups[j].Reinforcement != reinforcement)
				{
					continue;
				}

				for (int k = 0; k < garrisonSetups[j].ShipSetups.Count; k++)
				{
					yield return garrisonSetups[j].ShipSetups[k];
				}
			}
		}
	}

	/// <summary>
	/// Ships of the setup that are in no flotilla; in battle they stay out, inactive.
	/// </summary>
	public class ShipSetupList : List<EncounterShipSetup>
	{
		public EncounterShipInactive[] BuildInactiveEncounterShips()
		{
			// Builds one inactive ship per unassigned setup, in list order. An empty list gives an
			// empty array.
			EncounterShipInactive[] result = new EncounterShipInactive[this.Count];
			for (int i = 0; i < this.Count; i++)
			{
				result[i] = new EncounterShipInactive(this[i]);
			}

			return result;
		}
	}
}
