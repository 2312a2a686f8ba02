/*
 * Tracks victories for one game. LoadGame fills the condition list from the database and resolves
 * the achieved victory from the name that SerializeAttributes read, so a load must serialize
 * before LoadGame runs. On the server, ServerCheckForVictoryConditions tests each condition per
 * major empire, and ForceRiseVictory records each hit and fires VictoryConditionRaised. On the
 * client, ClientBeginTurn recomputes progress and imminent alerts, ClientRefreshEmpireRanks ranks
 * empires by global score, and ClientSetAchievedVictory records the win. HasAlreadyWon feeds the
 * end-turn validator registered in BindServices and removed in UnbindServices.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

/// <summary>
/// Victory bookkeeping: the victory conditions of the game's data, the victories raised and the
/// sub-category that marks the victory wonders among the constructibles.
/// </summary>
public class VictoryManager : GameAncillary, IVictoryManagementService
{
	public static readonly StaticString ConstructibleSubCategoryVictoryWonder = "SubCategoryVictoryWonder";

	/// <summary>
	/// ServerCheckForVictoryConditions registers the turn number under this key in the prerequisite
	/// context, so prerequisites can read the turn.
	/// </summary>
	public static readonly StaticString TurnContextName = "Turn";

	/// <summary>
	/// The event fires only when a check crosses the threshold from below: progress going from 0.70
	/// to 0.80 fires it, while going from 0.80 to 0.90 does not.
	/// </summary>
	public static readonly float ImminentProgress = 0.75f;

	/// <summary>
	/// Refilled by LoadGame in the order the database returns its values; DefaultVictory is the
	/// first entry.
	/// </summary>
	private readonly List<VictoryConditionDefinition> victoryConditions = new List<VictoryConditionDefinition>();

	/// <summary>
	/// Grows with each ForceRiseVictory call until ServerDiscardAllVictoryConditionsRaisedThisTurn
	/// empties it.
	/// </summary>
	private readonly List<VictoryConditionRaisedEventArgs> victoriesRaisedThisTurn = new List<VictoryConditionRaisedEventArgs>();

	private Game game;

	/// <summary>
	/// Set only when SerializeAttributes reads a save; LoadGame turns it into AchievedVictory.
	/// </summary>
	private StaticString achievedVictoryName;

	public event EventHandler<VictoryConditionRaisedEventArgs> VictoryConditionRaised;

	public event EventHandler<EventArgs> EmpireRanksUpdated;

	public IEnumerable<VictoryConditionDefinition> VictoryConditionsEnabledThisGame
	{
		get
		{
			// Returns the live list, not a copy.
			return this.victoryConditions;
		}
	}

	public IEnumerable<VictoryConditionDefinition> VictoryConditionsFilteredThisGame
	{
		get
		{
			return this.victoryConditions;
		}
	}

	public VictoryConditionDefinition DefaultVictory
	{
		get
		{
			// Null when the database held no condition.
			return (this.victoryConditions.Count > 0) ? this.victoryConditions[0] : null;
		}
	}

	public VictoryConditionDefinition AchievedVictory { get; private set; }

	public bool HasAlreadyWon { get; set; }

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IVictoryManagementService>(this);
		Services.GetService<IEndTurnService>().RegisterValidator(this.EndTurnValidator);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		// Unregisters in the reverse order of BindServices.
		Services.GetService<IEndTurnService>().UnregisterValidator(this.EndTurnValidator);
		serviceContainer.RemoveService<IVictoryManagementService>();
		base.UnbindServices(serviceContainer);
	}

	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		this.game = game;
		// Cleared first, so loading again does not duplicate the conditions.
		this.victoryConditions.Clear();
		IDatabase<VictoryConditionDefinition> database = Databases.GetDatabase<VictoryConditionDefinition>(false);
		if (database != null)
		{
			this.victoryConditions.AddRange(database.GetValues());
		}
		// A loaded game that was won stays won.
		this.AchievedVictory = this.victoryConditions.Find(definition => definition.Name == this.achievedVictoryName);
	}

	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		this.HasAlreadyWon = serializer.SerializeAttribute<bool>("HasAlreadyWon", this.HasAlreadyWon);
		// Writes the achieved victory's name, or empty when there is none. On reading, the value
		// goes to achievedVictoryName, not directly to AchievedVictory.
		this.achievedVictoryName = serializer.SerializeAttribute<StaticString>("AchievedVictory", (this.AchievedVictory != null) ? this.AchievedVictory.Name : StaticString.Empty);
	}

	/// <summary>
	/// Each major empire still in the game that meets the prerequisites of a condition it has not
	/// yet achieved wins it; a condition with no prerequisite is never met.
	/// </summary>
	public void ServerCheckForVictoryConditions(PlayerController serverPlayerController, int turn, Dictionary<string, List<int>> victoriousEmpiresPerVictoryConditionName)
	{
		if (this.game == null)
		{
			return;
		}
		foreach (Empire empire in this.game.Empires)
		{
			MajorEmpire majorEmpire = empire as MajorEmpire;
			if (majorEmpire == null || majorEmpire.HasBeenEliminated)
			{
				continue;
			}
			// The conditions read the empire's properties and the turn.
			PrerequisiteContext context = new PrerequisiteContext(majorEmpire.SimulationObject);
			context.Register(VictoryManager.TurnContextName, turn);
			foreach (VictoryConditionDefinition victoryCondition in this.VictoryConditionsEnabledThisGame)
			{
				// The cheap checks come before the prerequisite evaluation. A condition the empire
				// already achieved is skipped, so it is not raised again.
				if (victoryCondition.Prerequisites == null || victoryCondition.Prerequisites.Length == 0 || majorEmpire.HasAchievedVictory(victoryCondition.Name) || !PrerequisiteHelper.CheckPrerequisites(context, victoryCondition))
				{
					continue;
				}
				List<int> empireIndexes;
				// The caller owns the dictionary; each list is created on the first win for a
				// condition. If empires 0 and 2 both meet one condition, its list becomes [0, 2].
				if (!victoriousEmpiresPerVictoryConditionName.TryGetValue(victoryCondition.Name, out empireIndexes))
				{
					empireIndexes = new List<int>();
					victoriousEmpiresPerVictoryConditionName.Add(victoryCondition.Name, empireIndexes);
				}
				empireIndexes.Add(majorEmpire.Index);
				// Raised at once, so one empire can win several conditions in the same call.
				this.ForceRiseVictory(victoryCondition, majorEmpire);
			}
		}
	}

	// An empire's progress toward each victory is measured as a turn begins; an empire whose progress
	// reaches ImminentProgress raises the victory-imminent event once.
	public void ClientCheckForAlerts()
	{
		if (this.Game == null)
		{
			return;
		}
		IEventService eventService = Services.GetService<IEventService>();
		foreach (MajorEmpire majorEmpire in this.Game.EnumerableMajorEmpires)
		{
			if (majorEmpire.HasBeenEliminated)
			{
				continue;
			}
			PrerequisiteContext context = new PrerequisiteContext(majorEmpire.SimulationObject);
			foreach (VictoryConditionDefinition victoryConditionDefinition in this.VictoryConditionsEnabledThisGame)
			{
				VictoryCondition victoryCondition = majorEmpire.GetVictoryCondition(victoryConditionDefinition.Name);
				if (string.IsNullOrEmpty(victoryConditionDefinition.ProgressFormula) || victoryCondition.Achieved)
				{
					continue;
				}
				float previousProgress = victoryCondition.Progress;
				// The formula is tokenized on every check. Clamp01 keeps the result between 0 and
				// 1, so a formula that yields 1.3 stores 1.
				object[] tokens = Interpreter.TokenizeToReversePolishNotation(victoryConditionDefinition.ProgressFormula);
				victoryCondition.Progress = UnityEngine.Mathf.Clamp01(Interpreter.ToFloat(Interpreter.Execute(tokens, context.InterpreterContext)));
				// Without an event service, progress is still stored but no alert is sent.
				if (previousProgress < VictoryManager.ImminentProgress && victoryCondition.Progress >= VictoryManager.ImminentProgress && eventService != null)
				{
					eventService.Notify(new EventEmpireVictoryImminent(majorEmpire, victoryCondition));
				}
			}
		}
	}

	public void ServerDiscardAllVictoryConditionsRaisedThisTurn()
	{
		this.victoriesRaisedThisTurn.Clear();
	}

	// The score victory's score is the empire's global score; the empires are ranked by it, the first 0.
	public void ClientRefreshEmpireRanks()
	{
		// Sorting a copy leaves the game's own empire sequence untouched.
		List<MajorEmpire> empires = new List<MajorEmpire>(this.Game.EnumerableMajorEmpires);
		foreach (MajorEmpire empire in empires)
		{
			empire.GetVictoryCondition(GuiEndGameSummary.VictoryScore).Score = empire.GetPropertyValue(SimulationProperties.Empire.EmpireGlobalScore);
		}
		// Comparing second to first sorts in descending order, so the top empire gets rank 0.
		// List.Sort is not stable, so the order of tied empires is not kept.
		empires.Sort((first, second) => second.VictoryCompareTo(first, GuiEndGameSummary.VictoryScore));
		for (int rank = 0; rank < empires.Count; rank++)
		{
			empires[rank].SetVictoryConditionRank(GuiEndGameSummary.VictoryScore, rank);
		}
		if (this.EmpireRanksUpdated != null)
		{
			this.EmpireRanksUpdated(this, EventArgs.Empty);
		}
	}

	public void ClientSetAchievedVictory(StaticString[] achievedVictories)
	{
		// Reset first, so an empty array or unknown names leave no achieved victory. The first
		// known name in array order wins. HasAlreadyWon is set only on a match and is never
		// cleared here.
		this.AchievedVictory = null;
		if (achievedVictories == null)
		{
			return;
		}
		foreach (StaticString name in achievedVictories)
		{
			VictoryConditionDefinition victoryCondition = this.victoryConditions.Find(definition => definition.Name == name);
			if (victoryCondition != null)
			{
				this.AchievedVictory = victoryCondition;
				this.HasAlreadyWon = true;
				return;
			}
		}
	}

	public void ClientBeginTurn()
	{
		this.ClientCheckForAlerts();
	}

	// No victory property is tracked by the conditions of this game.
	public float GetPropertyValue(StaticString propertyName)
	{
		return 0f;
	}

	// Once the game has a winner, no turn ends.
	private bool EndTurnValidator(bool force)
	{
		// The force flag is ignored: a won game blocks ending the turn even when forced.
		return !this.HasAlreadyWon;
	}

	public void ForceRiseVictory(VictoryConditionDefinition victoryCondition, Empire empire)
	{
		VictoryConditionRaisedEventArgs raised = new VictoryConditionRaisedEventArgs(victoryCondition, empire);
		// There is no duplicate check, so raising the same condition for the same empire twice
		// records it twice.
		this.victoriesRaisedThisTurn.Add(raised);
		if (this.VictoryConditionRaised != null)
		{
			this.VictoryConditionRaised(this, raised);
		}
	}
}
