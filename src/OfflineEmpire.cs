/*
 * Copies a MajorEmpire's name, index, colour, faction name, player and elimination flags, honor
 * flag and per-condition victory scores and ranks into plain properties, so the summary can be
 * shown and saved without live game objects. The MajorEmpire constructor takes the snapshot.
 * SerializeAttributes writes or reads the scalar fields as attributes, and SerializeElements
 * handles the colour, victory table and won list as elements. The faction is kept only by name and
 * turned into a GuiFaction on the first read of Faction, by looking it up in the faction database.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using UnityEngine;

/// <summary>
/// What an end-of-game summary keeps of one major empire once the game is gone: identity, colour,
/// faction, victory standings and trivia.
/// </summary>
public class OfflineEmpire : ISerializable
{
	public OfflineEmpire()
	{
		this.VictoryStatusTable = new Dictionary<StaticString, OfflineEmpire.VictoryStatus>();
		this.WonVictories = new List<StaticString>();
		this.Trivias = new List<OfflineEmpire.Trivia>();
	}

	/// <summary>
	/// this() runs first, so the collections exist before the loop below fills them.
	/// </summary>
	public OfflineEmpire(MajorEmpire majorEmpire) : this()
	{
		this.Name = majorEmpire.Name;
		this.Index = majorEmpire.Index;
		this.LocalizedName = majorEmpire.LocalizedName;
		this.Color = majorEmpire.Color;
		this.factionName = (majorEmpire.Faction != null) ? majorEmpire.Faction.Name : null;
		// True only when this empire is the same object as the GUI's player empire at snapshot
		// time.
		this.IsPlayer = majorEmpire == Gui.PlayerEmpire;
		this.IsEliminated = majorEmpire.HasBeenEliminated;
		// Honor counts as usable only when the simulation property is above zero.
		this.CanUseHonor = majorEmpire.GetPropertyValue(SimulationProperties.Empire.CanUseHonor) > 0f;
		foreach (VictoryCondition victoryCondition in majorEmpire.VictoryConditions)
		{
			if (victoryCondition.Achieved)
			{
				this.WonVictories.Add(victoryCondition.VictoryConditionDefinitionName);
			}
			// Every condition gets a status, whether won or not. If two conditions share a
			// definition name, the later one's score and rank replace the earlier ones.
			this.VictoryStatusTable[victoryCondition.VictoryConditionDefinitionName] = new OfflineEmpire.VictoryStatus { Score = victoryCondition.Score, Rank = victoryCondition.Rank };
		}
	}

	public enum TriviaType
	{
		First,
		Second,
		Third,
		Fourth
	}

	public StaticString Name { get; private set; }

	public int Index { get; private set; }

	public string LocalizedName { get; private set; }

	public Color Color { get; private set; }

	public bool IsPlayer { get; private set; }

	public bool IsEliminated { get; private set; }

	public bool CanUseHonor { get; private set; }

	public Dictionary<StaticString, OfflineEmpire.VictoryStatus> VictoryStatusTable { get; private set; }

	public List<StaticString> WonVictories { get; private set; }

	public List<OfflineEmpire.Trivia> Trivias { get; private set; }

	/// <summary>
	/// Null when the faction is unknown or not in the faction database any more.
	/// </summary>
	public GuiFaction Faction
	{
		get
		{
			// Resolved once and cached. If the name is empty, the database is missing or it has no
			// such faction, null is returned and the lookup is tried again on the next read.
			if (this.guiFaction == null && !StaticString.IsNullOrEmpty(this.factionName))
			{
				IDatabase<Faction> database = Databases.GetDatabase<Faction>(false);
				Faction faction;
				if (database != null && database.TryGetValue(this.factionName, out faction))
				{
					this.guiFaction = new GuiFaction(faction);
				}
			}
			return this.guiFaction;
		}
	}

	public bool HasWon(StaticString victoryName)
	{
		// A linear search of WonVictories, which holds the conditions marked Achieved at snapshot
		// time or those loaded as won.
		return this.WonVictories.Contains(victoryName);
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// Each call's result is assigned back, so the same method serves both writing and reading.
		this.Name = serializer.SerializeAttribute<StaticString>("Name", this.Name);
		this.Index = serializer.SerializeAttribute<int>("Index", this.Index);
		this.LocalizedName = serializer.SerializeAttribute<string>("LocalizedName", this.LocalizedName);
		// Only the faction name is stored; guiFaction is rebuilt from it on demand.
		this.factionName = serializer.SerializeAttribute<StaticString>("Faction", this.factionName);
		this.IsPlayer = serializer.SerializeAttribute<bool>("IsPlayer", this.IsPlayer);
		this.IsEliminated = serializer.SerializeAttribute<bool>("IsEliminated", this.IsEliminated);
		this.CanUseHonor = serializer.SerializeAttribute<bool>("CanUseHonor", this.CanUseHonor);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.Color = serializer.SerializeElement<Color>("Color", this.Color);
		this.VictoryStatusTable = serializer.SerializeElement<StaticString, OfflineEmpire.VictoryStatus>("VictoryStatusTable", this.VictoryStatusTable);
		this.WonVictories = serializer.SerializeElement<StaticString>("WonVictories", this.WonVictories);
	}

	private StaticString factionName;

	private GuiFaction guiFaction;

	public class VictoryStatus
	{
		public float Score { get; set; }

		public int Rank { get; set; }
	}

	public class Trivia
	{
		public OfflineEmpire.TriviaType Type { get; set; }

		public string Title { get; set; }

		public string Description { get; set; }

		public float Value { get; set; }

		public Texture2D Unit { get; set; }

		public bool IsAnimated { get; set; }

		public GameObject Model { get; set; }

		public Texture2D Image { get; set; }
	}
}
