/*
 * Tracks one invasion of a colonized star system by an attacking fleet, from its first round to
 * its end. The constructor stores only GUIDs, and Load must resolve them into the empire and node
 * references that most methods use. Each round begins with SetSpawnReport, which also picks
 * strategies and zeroes ship manpower stocks. It ends with SetBattleReport, which applies damage
 * (unless a replay is pending) and then either requests the viewer or calls OnBattleFinished to
 * notify war points. Finish ends the battle at most once and returns leftover manpower according
 * to the final state. Update polls three absolute time limits and raises one event for each.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// Version gates in SerializeAttributes and SerializeElements: strategies are read from version 1,
/// Location from 2, HonorGainMultipliers from 3, and the archived report lists from 4.
/// </summary>
[SerializationVersion(4u)]
public class GroundBattle : IHonorGainProvider, ISerializable, IGameEntity, IDisposable, IGalaxyEntityMappingOverride
{
	/// <summary>
	/// Chosen in the constructor from the runtime type of the defender system. ExploitedStarSystem
	/// maps to Mothership, PirateLair maps to PirateLair, and any other system maps to StarSystem.
	/// </summary>
	public enum GroundBattleLocation
	{
		StarSystem,
		Mothership,
		PirateLair
	}

	public delegate void GroundBattleEvent(GroundBattle groundBattle);

	/// <summary>
	/// Set by Dispose(bool), so references are cleared only on the first dispose.
	/// </summary>
	private bool disposed;

	private static readonly StaticString ScoreProviderListName = "GroundBattleFinished";

	/// <summary>
	/// Node of the defender system, saved so that Load can still find DefenderNode after the
	/// colonized system no longer exists in the repository.
	/// </summary>
	private GameEntityGUID gameNodeGUID;

	/// <summary>
	/// One-name array, so ComputeHonorGain(Empire) can reuse the array overload and read the honor
	/// score at index 0.
	/// </summary>
	private static readonly StaticString[] HonorAsArray = new StaticString[1] { DepartmentOfTheTreasury.HonorScoreVariableName };

	/// <summary>
	/// Shared by every instance. ComputeHonorGain locks on it and clears it before registering its
	/// variables, so two concurrent evaluations never see each other's values.
	/// </summary>
	private static InterpreterContext InterpreterContext = new InterpreterContext();

	/// <summary>
	/// Key into the WarPointsRewardDefinition database, read by Finish when a battle ends in the
	/// Standy state.
	/// </summary>
	public static readonly StaticString StandByRewardDefinitionName = "StandByGroundBattle";

	/// <summary>
	/// The fleet's displayed empire, which may differ from its real one. War lookups and war-point
	/// events use the displayed empire, while reports and manpower use the real one.
	/// </summary>
	private GameEntityGUID displayedAttackerEmpireGUID;

	/// <summary>
	/// Kept in step with ReplayEmpire by SetReplayEmpire; it is GameEntityGUID.Zero when no empire
	/// may replay.
	/// </summary>
	private GameEntityGUID replayEmpireGUID;

	/// <summary>
	/// Reused on every GetValidOutcomes call, so a caller that keeps the returned list sees it
	/// cleared and refilled by the next call.
	/// </summary>
	private List<string> outcomes = new List<string>();

	public static int TroopTypeCount = Enum.GetNames(typeof(GroundBattleTroopType)).Length;

	public static int OpponentCount = Enum.GetNames(typeof(GroundBattleOpponent)).Length;

	public static StaticString AttackerStrategyDescriptorType = "GroundBattleAttackerStrategy";

	public static StaticString DefenderStrategyDescriptorType = "GroundBattleDefenderStrategy";

	/// <summary>
	/// Spawn and battle reports from earlier rounds, archived by SetSpawnReport before it replaces
	/// them. The first spawn entry supplies the initial manpower that ComputeHonorGain uses.
	/// </summary>
	private List<GroundBattleSpawnReport> oldSpawnReports = new List<GroundBattleSpawnReport>();

	private List<GroundBattleBattleReport> oldBattleReports = new List<GroundBattleBattleReport>();

	public GameEntityGUID GUID { get; private set; }

	public GameEntityGUID AttackerFleetGUID { get; private set; }

	public GameEntityGUID DefenderColonizedStarSystemGUID { get; private set; }

	public GameEntityGUID AttackerEmpireGUID { get; private set; }

	public Empire AttackerEmpire { get; private set; }

	public Empire DisplayedAttackerEmpire { get; private set; }

	public Empire DefenderEmpire { get; private set; }

	public GameEntityGUID DefenderEmpireGUID { get; private set; }

	/// <summary>
	/// Queries the entity repository on every access, so it returns null once the system has left
	/// the repository.
	/// </summary>
	public ColonizedStarSystem DefenderColonizedStarSystem => TryRetrieveDefenderSystem();

	public GroundBattleLocation Location { get; private set; }

	public StarSystemNode DefenderNode { get; private set; }

	public bool IsAttackerStrategySet { get; private set; }

	public bool IsDefenderStrategySet { get; private set; }

	public StaticString AttackerStrategy { get; private set; }

	public StaticString DefenderStrategy { get; private set; }

	public GroundBattleSpawnReport SpawnReport { get; private set; }

	public GroundBattleBattleReport BattleReport { get; private set; }

	public GroundBattleState State { get; private set; }

	public int CurrentTurn { get; private set; }

	public int TurnWhenFinished { get; private set; }

	/// <summary>
	/// Two entries: index 0 for the attacker and index 1 for the defender. Filled by the
	/// constructor and serialized from version 3.
	/// </summary>
	public float[] HonorGainMultipliers { get; private set; }

	/// <summary>
	/// True while an empire may still replay this battle; OnReplayAccepted and OnReplayRefused both
	/// clear it through SetReplayEmpire(null).
	/// </summary>
	public bool CanBeReplayed => ReplayEmpire != null;

	public Empire ReplayEmpire { get; private set; }

	public bool HasBeenReplayed { get; set; }

	public bool Finished { get; private set; }

	/// <summary>
	/// The three limits are absolute Game.Time values, and 0 means inactive. Update fires each one
	/// once and then resets it to 0.
	/// </summary>
	public double SetupTimeLimit { get; set; }

	public double OutcomeTimeLimit { get; set; }

	public double ReplayTimeLimit { get; set; }

	/// <summary>
	/// Raised by RequestDisplayViewer. When nothing subscribes, that method calls OnBattleFinished
	/// itself.
	/// </summary>
	public event EventHandler<GroundBattleViewerDisplayRequestedEventArgs> OnViewerDisplayRequested;

	public event GroundBattleEvent OnGroundBattleFinished;

	public event GroundBattleEvent OnGroundBattleSpawnReportReceived;

	public event GroundBattleEvent OnGroundBattleBattleReportReceived;

	public event GroundBattleEvent OnGroundBattleStrategyChanged;

	public event GroundBattleEvent OnGroundBattleSetupTimerFinished;

	public event GroundBattleEvent OnGroundBattleOutcomeTimerFinished;

	public event GroundBattleEvent OnGroundBattleReplayTimerFinished;

	/// <summary>
	/// Used for deserialization. Everything else comes from SerializeAttributes, SerializeElements
	/// and then Load.
	/// </summary>
	public GroundBattle()
	{
		AttackerStrategy = StaticString.Empty;
		DefenderStrategy = StaticString.Empty;
		Location = GroundBattleLocation.StarSystem;
	}

	/// <summary>
	/// Only GUIDs are captured from the fleet and system here. AttackerEmpire,
	/// DisplayedAttackerEmpire, DefenderEmpire and DefenderNode stay null until Load resolves them.
	/// </summary>
	public GroundBattle(GameEntityGUID guid, Fleet attackerFleet, ColonizedStarSystem defenderSystem, StaticString attackerStrategy, StaticString defenderStrategy, Empire replayEmpire, bool hasBeenReplayed)
	{
		GUID = guid;
		AttackerEmpireGUID = attackerFleet.Empire.GUID;
		displayedAttackerEmpireGUID = attackerFleet.DisplayedEmpire.GUID;
		AttackerFleetGUID = attackerFleet.GUID;
		DefenderColonizedStarSystemGUID = defenderSystem.GUID;
		SetReplayEmpire(replayEmpire);
		HasBeenReplayed = hasBeenReplayed;
		State = GroundBattleState.Ongoing;
		Location = GroundBattleLocation.StarSystem;
		// ExploitedStarSystem is tested before PirateLair. Any system that is neither keeps the
		// StarSystem value set just above.
		if (defenderSystem is ExploitedStarSystem)
		{
			Location = GroundBattleLocation.Mothership;
		}
		else if (defenderSystem is PirateLair)
		{
			Location = GroundBattleLocation.PirateLair;
		}
		AttackerStrategy = attackerStrategy;
		DefenderStrategy = defenderStrategy;
		// float.MinValue is a sentinel, so the first real ship value always replaces it. For
		// example, attacker ships with 1.5 and 2 give 2.
		HonorGainMultipliers = new float[2]
		{
			float.MinValue,
			float.MinValue
		};
		// Keeps, for each side, the highest ship HonorGainMultiplier. Index 0 is used when a
		// docked fleet belongs to the attacker's empire and 1 when it belongs to the defender's,
		// and the ships read are that docked fleet's.
		for (int dockedIndex = 0; dockedIndex < DefenderColonizedStarSystem.Node.DockedEntities.Count; dockedIndex++)
		{
			Fleet fleet = DefenderColonizedStarSystem.Node.DockedEntities[dockedIndex];
			// Fleets of third-party empires keep -1 and add nothing to either side.
			int opponentIndex = -1;
			if (fleet.Empire == attackerFleet.Empire)
			{
				opponentIndex = 0;
			}
			else if (fleet.Empire == defenderSystem.Empire)
			{
				opponentIndex = 1;
			}
			if (opponentIndex >= 0)
			{
				for (int i = 0; i < fleet.Ships.Count; i++)
				{
					Ship ship = fleet.Ships[i];
					float propertyValue = ship.GetPropertyValue(SimulationProperties.Ship.HonorGainMultiplier);
					if (propertyValue > HonorGainMultipliers[opponentIndex])
					{
						HonorGainMultipliers[opponentIndex] = propertyValue;
					}
				}
			}
		}
		// A side with no matching docked ship still holds the sentinel and falls back to a neutral
		// 1.
		for (int j = 0; j < HonorGainMultipliers.Length; j++)
		{
			if (HonorGainMultipliers[j] == float.MinValue)
			{
				HonorGainMultipliers[j] = 1f;
			}
		}
	}

	/// <summary>
	/// Reads the final counts of the last round, so it needs a BattleReport with at least one
	/// round.
	/// </summary>
	public int[] GetTroopTypeFinalCountsByIndex(int opponentIndex)
	{
		return BattleReport.Rounds[BattleReport.RoundsCount - 1].OpponentTroopTypeFinalCounts[opponentIndex].Array;
	}

	/// <summary>
	/// Per-troop-type starting counts of the current round's spawn report, indexed by opponent (0
	/// attacker, 1 defender).
	/// </summary>
	public int[] GetTroopTypeInitCountsByIndex(int opponentIndex)
	{
		return SpawnReport.OpponentTroopTypeInitCounts[opponentIndex];
	}

	/// <summary>
	/// Returns an empty list unless the attacker won and the defender system still exists and is
	/// waiting for an outcome. Otherwise it adds one name per database definition that accepts this
	/// battle. Order follows database enumeration, and two valid definitions of the same kind add
	/// the same name twice.
	/// </summary>
	public List<string> GetValidOutcomes()
	{
		outcomes.Clear();
		if (State != GroundBattleState.AttackerVictory || DefenderColonizedStarSystem == null || !DefenderColonizedStarSystem.IsWaitingForGroundBattleOutcome)
		{
			return outcomes;
		}
		IDatabase<GroundBattleOutcomeDefinition> database = Databases.GetDatabase<GroundBattleOutcomeDefinition>();
		Game.AssertNotNull(database);
		foreach (GroundBattleOutcomeDefinition outcomeDefinition in database)
		{
			if (outcomeDefinition.IsValid(this))
			{
				if (outcomeDefinition is GroundBattleOutcomeCaptureDefinition)
				{
					outcomes.Add("Capture");
				}
				else if (outcomeDefinition is GroundBattleOutcomeCreateGhostDefinition)
				{
					outcomes.Add("CreateGhost");
				}
				else if (outcomeDefinition is GroundBattleOutcomeLootDefinition)
				{
					outcomes.Add("Loot");
				}
				else if (outcomeDefinition is GroundBattleOutcomeRazeDefinition)
				{
					outcomes.Add("Raze");
				}
				else if (outcomeDefinition is GroundBattleOutcomeRazeGhostDefinition)
				{
					outcomes.Add("RazeGhost");
				}
			}
		}
		return outcomes;
	}

	/// <summary>
	/// Evaluates only the honor score variable and returns that single value.
	/// </summary>
	public float ComputeHonorGain(Empire empire)
	{
		float[] honorGains = ComputeHonorGain(empire, HonorAsArray);
		return honorGains[0];
	}

	/// <summary>
	/// Fills the shared context with 0/1 flags, multipliers and initial manpower, then runs each
	/// requested variable's score-provider tokens. The result has the same length and order as
	/// variableNames. A name with no provider, or whose evaluation throws, keeps 0. It returns null
	/// when the "GroundBattleFinished" list or its providers are missing.
	/// </summary>
	public float[] ComputeHonorGain(Empire empire, StaticString[] variableNames)
	{
		ScoreProviderListDefinition scoreProviderListDefinitionFromName = ScoreProviderEvent.GetScoreProviderListDefinitionFromName(ScoreProviderListName);
		if (scoreProviderListDefinitionFromName == null || scoreProviderListDefinitionFromName.ScoreProviders == null)
		{
			return null;
		}
		lock (InterpreterContext)
		{
			InterpreterContext.Clear();
			GroundBattleState groundBattleState = State;
			float aborted = 0f;
			float standby = 0f;
			float hasWon = 0f;
			float hasLost = 0f;
			float isAttacker = 0f;
			float isDefender = 0f;
			float honorGainMultiplier = 0f;
			int index;
			// Any empire that is not the attacker takes the defender's flags and multiplier index,
			// third parties included.
			if (AttackerEmpire == empire)
			{
				isAttacker = 1f;
				index = 0;
			}
			else
			{
				isDefender = 1f;
				index = 1;
			}
			honorGainMultiplier = HonorGainMultipliers[index];
			// For example, AttackerVictory asked for the defender gives HasWon 0 and HasLost 1.
			// Replay, Ongoing and any unlisted state leave all four outcome flags at 0.
			switch (groundBattleState)
			{
			case GroundBattleState.AttackerVictory:
				hasWon = isAttacker;
				hasLost = isDefender;
				break;
			case GroundBattleState.DefenderVictory:
				hasWon = isDefender;
				hasLost = isAttacker;
				break;
			case GroundBattleState.Standy:
				standby = 1f;
				break;
			case GroundBattleState.Aborted_AttackerEliminated:
			case GroundBattleState.Aborted_DiplomaticRelationChange:
			case GroundBattleState.Aborted_ColonizedStarSystemNotExistingAnymore:
				aborted = 1f;
				break;
			}
			float attackerInitialManpower = 0f;
			float defenderInitialManpower = 0f;
			// The first archived spawn report is preferred, so a battle of several rounds reports
			// the manpower of its opening round, not of the latest one.
			if (oldSpawnReports != null && oldSpawnReports.Count > 0)
			{
				attackerInitialManpower = oldSpawnReports[0].OpponentTotalManPowers[0];
				defenderInitialManpower = oldSpawnReports[0].OpponentTotalManPowers[1];
			}
			else if (SpawnReport != null)
			{
				attackerInitialManpower = SpawnReport.OpponentTotalManPowers[0];
				defenderInitialManpower = SpawnReport.OpponentTotalManPowers[1];
			}
			InterpreterContext.Register("Empire", empire.SimulationObject);
			InterpreterContext.Register("Aborted", aborted);
			InterpreterContext.Register("Standby", standby);
			InterpreterContext.Register("HasWon", hasWon);
			InterpreterContext.Register("HasLost", hasLost);
			InterpreterContext.Register("IsAttacker", isAttacker);
			InterpreterContext.Register("IsDefender", isDefender);
			InterpreterContext.Register("HonorGainMultiplier", honorGainMultiplier);
			InterpreterContext.Register("AttackerInitialManpower", attackerInitialManpower);
			InterpreterContext.Register("DefenderInitialManpower", defenderInitialManpower);
			DepartmentOfForeignAffairs agency = empire.GetAgency<DepartmentOfForeignAffairs>();
			Game.AssertNotNull(agency);
			Empire otherEmpire = ((AttackerEmpire == empire) ? DefenderEmpire : AttackerEmpire);
			// Stays 1 when the diplomatic object is missing or lacks the property.
			float relationHonorGainMultiplier = 1f;
			SimulationObjectWrapper diplomaticEmpireSimulationObject = agency.GetDiplomaticEmpireSimulationObject(otherEmpire.Index);
			if (diplomaticEmpireSimulationObject != null && diplomaticEmpireSimulationObject.HasProperty(SimulationProperties.DiplomaticEmpire.HonorGainMultiplier))
			{
				relationHonorGainMultiplier = diplomaticEmpireSimulationObject.GetPropertyValue(SimulationProperties.DiplomaticEmpire.HonorGainMultiplier);
			}
			InterpreterContext.Register("RelationHonorGainMultiplier", relationHonorGainMultiplier);
			float[] honorGainValues = new float[variableNames.Length];
			for (int i = 0; i < variableNames.Length; i++)
			{
				ScoreProviderListDefinition.ScoreProvider scoreProvider = scoreProviderListDefinitionFromName.GetScoreProvider(variableNames[i]);
				if (scoreProvider == null)
				{
					continue;
				}
				try
				{
					// The interpreter result is cast to float; a throw is logged and leaves this
					// slot at 0 while the other variables are still evaluated.
					honorGainValues[i] = (float)Cyrotor.Unity.Framework.Interpreter.Execute(scoreProvider.Tokens, InterpreterContext);
				}
				catch (Exception e)
				{
					Game.LogError("An exception was raised when computing a GroundBattle honor gain");
					Game.LogException(e);
				}
			}
			return honorGainValues;
		}
	}

	/// <summary>
	/// The same method reads and writes; each assignment takes back the value read when loading.
	/// References to entities are not stored, only their GUIDs.
	/// </summary>
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		GUID = serializer.SerializeAttribute("GUID", GUID);
		AttackerEmpireGUID = serializer.SerializeAttribute("AttackerEmpireGUID", AttackerEmpireGUID);
		AttackerFleetGUID = serializer.SerializeAttribute("AttackerFleetGUID", AttackerFleetGUID);
		DefenderColonizedStarSystemGUID = serializer.SerializeAttribute("DefenderColonizedStarSystemGUID", DefenderColonizedStarSystemGUID);
		CurrentTurn = serializer.SerializeAttribute("Turn", CurrentTurn);
		DefenderEmpireGUID = serializer.SerializeAttribute("DefenderEmpireGUID", DefenderEmpireGUID);
		gameNodeGUID = serializer.SerializeAttribute("GameNodeGUID", gameNodeGUID);
		Finished = serializer.SerializeAttribute("Finished", Finished);
		TurnWhenFinished = serializer.SerializeAttribute("TurnWhenFinished", TurnWhenFinished);
		State = serializer.SerializeAttribute("State", State);
		displayedAttackerEmpireGUID = serializer.SerializeAttribute("DisplayedAttackerEmpireGUID", displayedAttackerEmpireGUID);
		replayEmpireGUID = serializer.SerializeAttribute("ReplayEmpireGUID", replayEmpireGUID);
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1)
		{
			AttackerStrategy = serializer.SerializeAttribute("AttackerStrategy", AttackerStrategy);
			DefenderStrategy = serializer.SerializeAttribute("DefenderStrategy", DefenderStrategy);
		}
		// Saves older than version 2 have no Location and are loaded as StarSystem.
		if (versionNumber >= 2)
		{
			Location = serializer.SerializeAttribute("Location", Location);
		}
		else
		{
			Location = GroundBattleLocation.StarSystem;
		}
		HasBeenReplayed = serializer.SerializeAttribute("HasBeenReplayed", HasBeenReplayed);
	}

	/// <summary>
	/// Below version 3, HonorGainMultipliers is not read and keeps its current value. Below version
	/// 4, the archived report lists keep their initial empty lists.
	/// </summary>
	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		SpawnReport = serializer.SerializeElement("SpawnReport", SpawnReport);
		BattleReport = serializer.SerializeElement("BattleReport", BattleReport);
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 3)
		{
			HonorGainMultipliers = serializer.SerializeElement("HonorGainMultipliers", HonorGainMultipliers);
		}
		if (versionNumber >= 4)
		{
			oldBattleReports = serializer.SerializeElement("OldBattleReports", oldBattleReports);
			oldSpawnReports = serializer.SerializeElement("OldSpawnReports", oldSpawnReports);
		}
	}

	/// <summary>
	/// When the defender system still exists, its empire and node are taken from it and their GUIDs
	/// refreshed. Otherwise the saved GUIDs are used and the battle is marked Finished, so a later
	/// Finish call returns at once.
	/// </summary>
	public void Load()
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (service.TryGetValue<Empire>(AttackerEmpireGUID, out var attackerEmpire))
		{
			AttackerEmpire = attackerEmpire;
		}
		if (service.TryGetValue<Empire>(displayedAttackerEmpireGUID, out var displayedAttackerEmpire))
		{
			DisplayedAttackerEmpire = displayedAttackerEmpire;
		}
		ColonizedStarSystem colonizedStarSystem = TryRetrieveDefenderSystem();
		if (colonizedStarSystem != null)
		{
			DefenderEmpire = colonizedStarSystem.Empire;
			Game.AssertNotNull(DefenderEmpire);
			DefenderEmpireGUID = DefenderEmpire.GUID;
			DefenderNode = colonizedStarSystem.Node;
			Game.AssertNotNull(DefenderNode);
			gameNodeGUID = DefenderNode.GUID;
		}
		else
		{
			service.TryGetValue(DefenderEmpireGUID, out var entity);
			DefenderEmpire = entity as Empire;
			Game.AssertNotNull(DefenderEmpire);
			service.TryGetValue(gameNodeGUID, out entity);
			DefenderNode = entity as StarSystemNode;
			Game.AssertNotNull(DefenderNode);
			Finished = true;
		}
		service.TryGetValue<Empire>(replayEmpireGUID, out var replayEmpire);
		ReplayEmpire = replayEmpire;
	}

	/// <summary>
	/// Only posts the order through the attacker's client controller. The battle changes state when
	/// StandBy runs.
	/// </summary>
	public void OrderStandBy()
	{
		OrderStandByServerGroundBattle order = new OrderStandByServerGroundBattle(GUID);
		AttackerEmpire.PlayerControllers.Client.PostOrder(order);
	}

	/// <summary>
	/// Ends the battle as Standy with no outcome timer. In Finish, both sides get manpower back and
	/// the attacker may lose war points to the defender.
	/// </summary>
	public void StandBy()
	{
		Finish(GroundBattleState.Standy, 0.0);
	}

	/// <summary>
	/// Guarded by Finished, so only the first call takes effect. Finished is set before the state
	/// switch, so a state that throws still leaves the battle marked finished. Replay does not
	/// record a finish turn and sends no finish events.
	/// </summary>
	public void Finish(GroundBattleState state, double outcomeTimeLimit = 0.0)
	{
		if (Finished)
		{
			return;
		}
		Finished = true;
		Game.Assert(state != GroundBattleState.Ongoing);
		State = state;
		if (state != GroundBattleState.Replay)
		{
			IEndTurnService service = Services.GetService<IEndTurnService>();
			Game.AssertNotNull(service);
			TurnWhenFinished = service.Turn;
		}
		bool aborted = false;
		IEventService service2 = Services.GetService<IEventService>();
		Game.AssertNotNull(service2);
		// Which side gets leftover manpower depends on the state. AttackerVictory returns it to
		// the attacker, and DefenderVictory and Aborted_AttackerEliminated to the defender. Standy
		// and Aborted_DiplomaticRelationChange return it to both. A vanished system returns it to
		// the attacker only. Replay returns both sides' spawn-report amounts.
		switch (State)
		{
		case GroundBattleState.AttackerVictory:
			GiveBackManpower(GroundBattleOpponent.Attacker);
			// Only an attacker victory arms the outcome timer, which Update later turns into
			// OnGroundBattleOutcomeTimerFinished.
			OutcomeTimeLimit = outcomeTimeLimit;
			break;
		case GroundBattleState.DefenderVictory:
			GiveBackManpower(GroundBattleOpponent.Defender);
			break;
		case GroundBattleState.Standy:
		{
			GiveBackManpower(GroundBattleOpponent.Attacker);
			GiveBackManpower(GroundBattleOpponent.Defender);
			IDatabase<WarPointsRewardDefinition> database = Databases.GetDatabase<WarPointsRewardDefinition>();
			Game.AssertNotNull(database);
			// The reward is credited from the defender against the attacker, and only when it is
			// positive.
			if (database.TryGetValue(StandByRewardDefinitionName, out var rewardDefinition))
			{
				float warPoints = rewardDefinition.ComputeValue();
				if (warPoints > 0f)
				{
					service2.Notify(new EventWarPointsGainedFromGroundBattle(DefenderEmpire, AttackerEmpire, warPoints));
				}
			}
			break;
		}
		case GroundBattleState.Aborted_ColonizedStarSystemNotExistingAnymore:
			GiveBackManpower(GroundBattleOpponent.Attacker);
			aborted = true;
			break;
		case GroundBattleState.Aborted_DiplomaticRelationChange:
			GiveBackManpower(GroundBattleOpponent.Attacker);
			GiveBackManpower(GroundBattleOpponent.Defender);
			aborted = true;
			break;
		case GroundBattleState.Aborted_AttackerEliminated:
			GiveBackManpower(GroundBattleOpponent.Defender);
			break;
		case GroundBattleState.Replay:
			GiveBackManpower(GroundBattleOpponent.Attacker, fromSpawnReport: true);
			GiveBackManpower(GroundBattleOpponent.Defender, fromSpawnReport: true);
			break;
		default:
			throw new NotImplementedException();
		}
		// Needs a battle report, because GetAttackerResult reads it. A pirate defender gets a pair
		// of outcome-applied events, while other defenders are handled by the attacker's
		// DepartmentOfDefense.
		if (state != GroundBattleState.Replay && BattleReport != null && GetAttackerResult() == GroundBattleResult.DecisiveVictory)
		{
			if (DefenderEmpire is PirateEmpire)
			{
				service2.Notify(new EventGroundBattleOutcomeApplied(AttackerEmpire, DefenderEmpire, this));
				service2.Notify(new EventGroundBattleOutcomeApplied(DefenderEmpire, AttackerEmpire, this));
			}
			else
			{
				DepartmentOfDefense agency = AttackerEmpire.GetAgency<DepartmentOfDefense>();
				Game.AssertNotNull(agency);
				agency.NotifyGroundBattleVictory(this);
			}
		}
		// Local subscribers run before the event service hears of an abort or a finish.
		if (this.OnGroundBattleFinished != null)
		{
			this.OnGroundBattleFinished(this);
		}
		if (aborted)
		{
			service2.Notify(new EventGroundBattleAborted(AttackerEmpire, this));
		}
		if (state != GroundBattleState.Replay)
		{
			service2.Notify(new EventGroundBattleFinished(AttackerEmpire, this));
			service2.Notify(new EventGroundBattleFinished(DefenderEmpire, this));
		}
	}

	public void Dispose()
	{
		Diagnostics.Log("Disposing GroundBattle {0}", new object[1] { GUID });
		Dispose(disposing: true);
	}

	/// <summary>
	/// Each limit is checked on its own, and all three may fire in one call. The limit is reset
	/// before its event is raised, so a handler can set a new limit without it being wiped. For
	/// example, SetupTimeLimit 12.5 with Game.Time 12.6 fires once and becomes 0.
	/// </summary>
	public void Update()
	{
		if (SetupTimeLimit > 0.0 && Game.Time >= SetupTimeLimit)
		{
			SetupTimeLimit = 0.0;
			if (this.OnGroundBattleSetupTimerFinished != null)
			{
				this.OnGroundBattleSetupTimerFinished(this);
			}
		}
		if (ReplayTimeLimit > 0.0 && Game.Time >= ReplayTimeLimit)
		{
			ReplayTimeLimit = 0.0;
			if (this.OnGroundBattleReplayTimerFinished != null)
			{
				this.OnGroundBattleReplayTimerFinished(this);
			}
		}
		if (OutcomeTimeLimit > 0.0 && Game.Time >= OutcomeTimeLimit)
		{
			OutcomeTimeLimit = 0.0;
			if (this.OnGroundBattleOutcomeTimerFinished != null)
			{
				this.OnGroundBattleOutcomeTimerFinished(this);
			}
		}
	}

	/// <summary>
	/// Compares by GUID. An empire that is neither side gets an empty string and a warning.
	/// </summary>
	public string GetStrategyNameOfEmpire(Empire empire)
	{
		if (empire.GUID == AttackerEmpire.GUID)
		{
			return AttackerStrategy;
		}
		if (empire.GUID == DefenderEmpire.GUID)
		{
			return DefenderStrategy;
		}
		Gui.LogWarning("Empire {0} is neither defender or attacker.", new object[1] { empire.LocalizedName });
		return string.Empty;
	}

	/// <summary>
	/// Only the first choice in a round is kept, because SetSpawnReport resets both flags at the
	/// start of each round.
	/// </summary>
	public void SetAttackerStrategy(StaticString attackerStrategy)
	{
		if (!IsAttackerStrategySet)
		{
			AttackerStrategy = attackerStrategy;
			IsAttackerStrategySet = true;
			if (this.OnGroundBattleStrategyChanged != null)
			{
				this.OnGroundBattleStrategyChanged(this);
			}
		}
	}

	public void SetDefenderStrategy(StaticString defenderStrategy)
	{
		if (!IsDefenderStrategySet)
		{
			DefenderStrategy = defenderStrategy;
			IsDefenderStrategySet = true;
			if (this.OnGroundBattleStrategyChanged != null)
			{
				this.OnGroundBattleStrategyChanged(this);
			}
		}
	}

	/// <summary>
	/// Starts a new round. Previous reports are archived, the battle report is cleared, and the
	/// setup timer and current turn are set. Strategy choices are reopened and ship manpower stocks
	/// are moved into the round, which is why they are zeroed. Strategies are checked against the
	/// new report, and the attacker's invasion turn is recorded on the defender system.
	/// </summary>
	public void SetSpawnReport(GroundBattleSpawnReport spawnReport, double setupTimeLimit = 0.0)
	{
		if (SpawnReport != null)
		{
			oldSpawnReports.Add(SpawnReport);
		}
		SpawnReport = spawnReport;
		if (BattleReport != null)
		{
			oldBattleReports.Add(BattleReport);
		}
		BattleReport = null;
		SetupTimeLimit = setupTimeLimit;
		IGameService service = Services.GetService<IGameService>();
		Game.Assert(service != null);
		Game game = service.Game as Game;
		Game.Assert(game != null);
		CurrentTurn = game.Turn;
		IsAttackerStrategySet = false;
		IsDefenderStrategySet = false;
		for (int i = 0; i < DefenderNode.DockedEntities.Count; i++)
		{
			Fleet fleet = DefenderNode.DockedEntities[i];
			// A fleet is skipped when it is invisible, or when it matches neither the attacker's
			// real and displayed empires nor the defender's empire on both counts. Third-party and
			// disguised fleets keep their manpower stock.
			if (fleet.IsInvisible || ((!(fleet.Empire == AttackerEmpire) || !(fleet.DisplayedEmpire == DisplayedAttackerEmpire)) && (!(fleet.Empire == DefenderEmpire) || !(fleet.DisplayedEmpire == DefenderEmpire))))
			{
				continue;
			}
			foreach (Ship fleetShip in fleet.ShipsIncludingHero)
			{
				fleetShip.SetPropertyBaseValue(SimulationProperties.Ship.ShipManpowerStock, 0f);
			}
			fleet.Refresh(silent: false);
		}
		// Must run after SpawnReport is replaced, because UpdateStrategy reads the new report's
		// available strategies.
		UpdateStrategy(GroundBattleOpponent.Attacker);
		UpdateStrategy(GroundBattleOpponent.Defender);
		DefenderColonizedStarSystem.SetEmpireLastInvasionTurn(AttackerEmpire.Index, game.Turn);
		if (this.OnGroundBattleSpawnReportReceived != null)
		{
			this.OnGroundBattleSpawnReportReceived(this);
		}
	}

	/// <summary>
	/// Destructions are applied at once only when no replay is possible. Otherwise they wait for
	/// OnReplayRefused, and an accepted replay never applies them.
	/// </summary>
	public void SetBattleReport(GroundBattleBattleReport battleReport, double replayTimeLimit = 0.0)
	{
		BattleReport = battleReport;
		ReplayTimeLimit = replayTimeLimit;
		SetupTimeLimit = 0.0;
		if (!CanBeReplayed)
		{
			ApplyDestructions();
		}
		IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
		Empire empire = service.ActivePlayerController.Empire as Empire;
		// The viewer is considered only for the active player's empire when it is the attacker or
		// the defender, and the watch toggle in the registry (default true) is on.
		if ((AttackerEmpire.Index == empire.Index || DefenderEmpire.Index == empire.Index) && Cyrotor.Unity.Framework.Application.Registry.GetValue(GroundBattleSetupNotificationWindow.WatchGroundBattleToggleRegistryPath, defaultValue: true))
		{
			// The viewer is skipped when the defender surrendered, or when the active empire is
			// not a graphical major-empire player. It is also skipped for empire 0 when AI is
			// enabled on human players at startup.
			bool displayViewer = !BattleReport.DefenderSurrendered;
			if (displayViewer)
			{
				MajorEmpire majorEmpire = empire as MajorEmpire;
				displayViewer = majorEmpire != null && majorEmpire.Player.Type == PlayerType.Graphical && (empire.Index != 0 || !Cyrotor.Unity.Framework.Application.Preferences.EnableAIOnHumanPlayersAtStartup);
			}
			if (displayViewer)
			{
				// Either side starting with no troops also skips the viewer. For example, init
				// counts of [0, 0, 0] sum to 0 and set displayViewer to false.
				for (int i = 0; i < BattleReport.OpponentTroopTypeInitCounts.Length; i++)
				{
					GroundBattleBattleReportUnitCounts groundBattleBattleReportUnitCounts = BattleReport.OpponentTroopTypeInitCounts[i];
					int troopCount = 0;
					for (int j = 0; j < groundBattleBattleReportUnitCounts.Array.Length; j++)
					{
						int count = groundBattleBattleReportUnitCounts.Array[j];
						troopCount += count;
					}
					if (troopCount < 1)
					{
						displayViewer = false;
						break;
					}
				}
			}
			if (displayViewer)
			{
				RequestDisplayViewer();
			}
			else
			{
				OnBattleFinished();
			}
		}
		else
		{
			OnBattleFinished();
		}
	}

	/// <summary>
	/// Clearing the replay empire also zeroes its GUID and cancels any pending replay timer.
	/// </summary>
	public void SetReplayEmpire(Empire empire)
	{
		ReplayEmpire = empire;
		if (empire != null)
		{
			replayEmpireGUID = empire.GUID;
			return;
		}
		replayEmpireGUID = GameEntityGUID.Zero;
		ReplayTimeLimit = 0.0;
	}

	/// <summary>
	/// True once finished, or when the current round's report arrived this turn. For example,
	/// CurrentTurn 7 at game turn 7 with a BattleReport gives true; at turn 8 it gives false until
	/// a new round starts.
	/// </summary>
	public bool HasBeenComputedForThisTurn()
	{
		IGameService service = Services.GetService<IGameService>();
		Game.Assert(service != null);
		Game game = service.Game as Game;
		Game.Assert(game != null);
		return Finished || (CurrentTurn == game.Turn && BattleReport != null);
	}

	public GroundBattleResult GetAttackerResult()
	{
		return GetOpponentResult(GroundBattleOpponent.Attacker);
	}

	public GroundBattleResult GetDefenderResult()
	{
		return GetOpponentResult(GroundBattleOpponent.Defender);
	}

	/// <summary>
	/// Delegates to the battle report, so it must not be called before SetBattleReport.
	/// </summary>
	public GroundBattleResult GetOpponentResult(GroundBattleOpponent opponent)
	{
		return BattleReport.GetOpponentResult(opponent);
	}

	/// <summary>
	/// When a subscriber exists, this method does not call OnBattleFinished itself.
	/// </summary>
	public void RequestDisplayViewer()
	{
		if (this.OnViewerDisplayRequested != null)
		{
			this.OnViewerDisplayRequested(this, new GroundBattleViewerDisplayRequestedEventArgs());
		}
		else
		{
			// No viewer shows the battle (an engine scene): it is over at once, as when the player doesn't watch.
			this.OnBattleFinished();
		}
	}

	/// <summary>
	/// The report-received event fires even when no report is set. Only the war-point and report
	/// notifications need one.
	/// </summary>
	public void OnBattleFinished()
	{
		if (this.OnGroundBattleBattleReportReceived != null)
		{
			this.OnGroundBattleBattleReportReceived(this);
		}
		if (BattleReport == null)
		{
			return;
		}
		IEventService service = Services.GetService<IEventService>();
		Game.AssertNotNull(service);
		IDiplomaticWarRepositoryService service2 = Services.GetService<IDiplomaticWarRepositoryService>();
		Game.AssertNotNull(service2);
		if (service2.TryGetWarInstanceOpposingEmpires(DisplayedAttackerEmpire, DefenderEmpire, out var war))
		{
			// diff is the attacker role's war-point trend after the two reward notifications minus
			// the trend before them. For example, a trend of -3 before and +2 after gives 5 to the
			// attacker and -5 to the defender.
			float diff = -war.GetWarPointsTrend(war.GetRole(DisplayedAttackerEmpire));
			service.Notify(new EventWarPointsGainedFromGroundBattle(DisplayedAttackerEmpire, DefenderEmpire, BattleReport.AttackerWarPointReward));
			service.Notify(new EventWarPointsGainedFromGroundBattle(DefenderEmpire, DisplayedAttackerEmpire, BattleReport.DefenderWarPointReward));
			diff += war.GetWarPointsTrend(war.GetRole(DisplayedAttackerEmpire));
			service.Notify(new EventGroundBattleReport(AttackerEmpire, this, diff));
			service.Notify(new EventGroundBattleReport(DefenderEmpire, this, 0f - diff));
		}
		else
		{
			service.Notify(new EventGroundBattleReport(AttackerEmpire, this, 0f));
			service.Notify(new EventGroundBattleReport(DefenderEmpire, this, 0f));
		}
		IColonizedStarSystemRepositoryService service3 = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(service3);
		// Ghost systems on the same node whose empire provides a bonus deployment limit to either
		// side also receive a report with no war-point change.
		foreach (ColonizedStarSystem value in service3.GetValues(DefenderNode.NodePosition))
		{
			if (value != DefenderColonizedStarSystem && value.State == StarSystemState.Ghost && (DepartmentOfForeignAffairs.HasDiplomaticAbility(value.Empire, DefenderEmpire, DiplomaticAbilityDefinition.Names.ProvideBonusDeploymentLimit) || DepartmentOfForeignAffairs.HasDiplomaticAbility(value.Empire, DisplayedAttackerEmpire, DiplomaticAbilityDefinition.Names.ProvideBonusDeploymentLimit)))
			{
				service.Notify(new EventGroundBattleReport(value.Empire, this, 0f));
			}
		}
	}

	/// <summary>
	/// Always maps this entity to the "GroundBattle" name.
	/// </summary>
	public bool TryResolve(out string mappingName)
	{
		mappingName = "GroundBattle";
		return true;
	}

	/// <summary>
	/// Reports success with no context.
	/// </summary>
	public bool TryResolve(out InterpreterContext context)
	{
		context = null;
		return true;
	}

	/// <summary>
	/// Ends a battle that the replay empire chose to replay. Previously granted war-point rewards
	/// are reversed by notifying their negatives. Finish as Replay returns both sides' spawn
	/// manpower without finish events. The battle is then unregistered and disposed. Finish must
	/// come before Dispose, because Dispose nulls the reports and empires that Finish reads.
	/// </summary>
	public void OnReplayAccepted()
	{
		SetReplayEmpire(null);
		if (BattleReport != null)
		{
			IDiplomaticWarRepositoryService service = Services.GetService<IDiplomaticWarRepositoryService>();
			Game.AssertNotNull(service);
			if (service.TryGetWarInstanceOpposingEmpires(DisplayedAttackerEmpire, DefenderEmpire, out var war))
			{
				IEventService service2 = Services.GetService<IEventService>();
				Game.AssertNotNull(service2);
				service2.Notify(new EventWarPointsGainedFromGroundBattle(DisplayedAttackerEmpire, DefenderEmpire, 0f - BattleReport.AttackerWarPointReward));
				service2.Notify(new EventWarPointsGainedFromGroundBattle(DefenderEmpire, DisplayedAttackerEmpire, 0f - BattleReport.DefenderWarPointReward));
			}
		}
		Finish(GroundBattleState.Replay);
		IGroundBattleRepositoryService service3 = Services.GetService<IGroundBattleRepositoryService>();
		Game.AssertNotNull(service3);
		service3.Unregister(this);
		Dispose();
	}

	/// <summary>
	/// Applies the destructions that SetBattleReport held back while a replay was possible.
	/// </summary>
	public void OnReplayRefused()
	{
		SetReplayEmpire(null);
		ApplyDestructions();
	}

	/// <summary>
	/// For an empire outside the battle, the role is Attacker if it provides a bonus deployment
	/// limit to the attacker, and Defender otherwise, even when it helps neither side. Participants
	/// return false with Attacker as a placeholder role.
	/// </summary>
	public bool IsEmpireThirdParty(Empire empire, out GroundBattleOpponent role)
	{
		if (empire != AttackerEmpire && empire != DefenderEmpire)
		{
			bool providesBonusToAttacker = DepartmentOfForeignAffairs.HasDiplomaticAbility(empire, AttackerEmpire, DiplomaticAbilityDefinition.Names.ProvideBonusDeploymentLimit);
			role = (providesBonusToAttacker ? GroundBattleOpponent.Attacker : GroundBattleOpponent.Defender);
			return true;
		}
		role = GroundBattleOpponent.Attacker;
		return false;
	}

	/// <summary>
	/// Drops entity and report references once. GUIDs, strategies and state stay readable
	/// afterwards.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (!disposed && disposing)
		{
			AttackerEmpire = null;
			DefenderEmpire = null;
			DefenderNode = null;
			SpawnReport = null;
			BattleReport = null;
			ReplayEmpire = null;
			HonorGainMultipliers = null;
			disposed = true;
		}
	}

	public override string ToString()
	{
		return $"{GetType()} #{GUID}";
	}

	public ColonizedStarSystem TryRetrieveDefenderSystem()
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (service.TryGetValue<ColonizedStarSystem>(DefenderColonizedStarSystemGUID, out var value))
		{
			return value;
		}
		return null;
	}

	/// <summary>
	/// Skipped entirely on surrender. Otherwise bombarded improvements are removed, populations are
	/// removed, and the defender's leftover garrison manpower is written back to the system.
	/// </summary>
	private void ApplyDestructions()
	{
		if (BattleReport.DefenderSurrendered)
		{
			return;
		}
		ColonizedStarSystem colonizedStarSystem = TryRetrieveDefenderSystem();
		Game.AssertNotNull(colonizedStarSystem);
		for (int i = 0; i < BattleReport.BombardmentDestroyedImprovementsGUID.Count; i++)
		{
			colonizedStarSystem.RemoveStarSystemImprovement(BattleReport.BombardmentDestroyedImprovementsGUID[i]);
		}
		DestroyPopulations(BattleReport.PermanentlyConvertedPopulations);
		DestroyPopulations(BattleReport.BombardmentDestroyedPopulations);
		float finalManpower = BattleReport.OpponentFinalManPowers[1];
		float fleetAndPopulationManpower = BattleReport.OpponentFinalFleetManPowers[1] + BattleReport.OpponentFinalPopulationManPowers[1];
		// Garrison manpower is the final total less the fleet and population shares, floored at 0.
		// For example, 100 - (30 + 20) gives 50.
		float remainingManpower = Math.Max(0f, finalManpower - fleetAndPopulationManpower);
		float systemManpower = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock);
		if (colonizedStarSystem.Citadel != null)
		{
			systemManpower += colonizedStarSystem.Citadel.GetPropertyValue(SimulationProperties.Citadel.CitadelManpowerStock);
		}
		// Stocks are only rewritten when the leftover fits within what they currently hold, so
		// they can only go down. For example, a system stock of 40 and a citadel stock of 20 hold
		// 60, which is at least 50. With a citadel maximum of 35, the citadel gets 35 and the
		// system 15.
		if (remainingManpower <= systemManpower)
		{
			if (colonizedStarSystem.Citadel != null)
			{
				float maximumCitadelManpower = colonizedStarSystem.Citadel.GetPropertyValue(SimulationProperties.Citadel.MaximumCitadelManpower);
				float citadelManpower = Math.Min(maximumCitadelManpower, remainingManpower);
				remainingManpower -= citadelManpower;
				colonizedStarSystem.Citadel.SetPropertyBaseValue(SimulationProperties.Citadel.CitadelManpowerStock, citadelManpower);
				colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemManpowerStock, remainingManpower);
			}
			else
			{
				colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemManpowerStock, remainingManpower);
			}
		}
		colonizedStarSystem.Refresh(silent: false);
	}

	/// <summary>
	/// Removes each entry by transferring its negative count for that affinity. Nothing happens
	/// once the system is gone or destroyed.
	/// </summary>
	private void DestroyPopulations(List<GroundBattleBattleReportPopulationCount> destroyedPopulations)
	{
		ColonizedStarSystem colonizedStarSystem = TryRetrieveDefenderSystem();
		if (colonizedStarSystem != null && !colonizedStarSystem.Destroyed)
		{
			DepartmentOfTheInterior agency = colonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
			for (int i = 0; i < destroyedPopulations.Count; i++)
			{
				GroundBattleBattleReportPopulationCount groundBattleBattleReportPopulationCount = destroyedPopulations[i];
				agency.TransferPopulationOnStarSystem(colonizedStarSystem, groundBattleBattleReportPopulationCount.Affinity, -groundBattleBattleReportPopulationCount.Count);
			}
		}
	}

	/// <summary>
	/// Returns null when the attacker fleet is no longer in the entity repository.
	/// </summary>
	private Fleet TryRetrieveAttackerFleet()
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (service.TryGetValue<Fleet>(AttackerFleetGUID, out var value))
		{
			return value;
		}
		return null;
	}

	/// <summary>
	/// The amount comes from the battle report unless fromSpawnReport is set or no battle report
	/// exists, then from the spawn report, and is otherwise 0. Whatever is left after the
	/// side-specific step goes to the empire's manpower pool.
	/// </summary>
	private void GiveBackManpower(GroundBattleOpponent opponent, bool fromSpawnReport = false)
	{
		float manpower = 0f;
		int opponentIndex = (int)opponent;
		if (BattleReport != null && !fromSpawnReport)
		{
			manpower = BattleReport.OpponentTotalManPowers[opponentIndex];
		}
		else if (SpawnReport != null)
		{
			manpower = SpawnReport.OpponentTotalManPowers[opponentIndex];
		}
		Empire empire = ((opponent == GroundBattleOpponent.Attacker) ? AttackerEmpire : DefenderEmpire);
		// For the defender, manpower already stocked in the system and its citadel is subtracted
		// first, with negative stocks counted as 0, so it is not returned twice.
		if (opponent == GroundBattleOpponent.Defender)
		{
			ColonizedStarSystem colonizedStarSystem = TryRetrieveDefenderSystem();
			if (colonizedStarSystem != null)
			{
				manpower -= Math.Max(colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock), 0f);
				if (colonizedStarSystem.Citadel != null)
				{
					manpower -= Math.Max(colonizedStarSystem.Citadel.GetPropertyValue(SimulationProperties.Citadel.CitadelManpowerStock), 0f);
				}
			}
		}
		else
		{
			// Sorting by GUID makes the fill order independent of docking order; fleets are filled
			// from the highest GUID down. For example, 50 manpower with fleets missing 20 and 40
			// fills the first with 20 and the second with 30.
			List<Fleet> dockedFleets = new List<Fleet>(DefenderNode.DockedEntities);
			dockedFleets.Sort((Fleet left, Fleet right) => left.GUID.CompareTo(right.GUID));
			for (int index = dockedFleets.Count - 1; index >= 0 && manpower > 0f; index--)
			{
				Fleet fleet = dockedFleets[index];
				if (fleet.IsInvisible || fleet.Empire != empire)
				{
					continue;
				}
				float localManpowerStock = fleet.GetLocalManpowerStock();
				float maximumLocalManpower = fleet.GetMaximumLocalManpower();
				float missingManpower = maximumLocalManpower - localManpowerStock;
				float transferredManpower = Math.Min(missingManpower, manpower);
				fleet.SetLocalManpowerStock(localManpowerStock + transferredManpower);
				manpower -= transferredManpower;
				// A remainder of 0.01 or less stops the loop; it still goes on to the empire pool
				// below.
				if (manpower <= 0.01f)
				{
					break;
				}
			}
		}
		DepartmentOfTheTreasury agency = empire.GetAgency<DepartmentOfTheTreasury>();
		// The amount is passed by ref, so the transfer uses whatever value the check leaves in it.
		if (agency != null && agency.IsTransferOfResourcePossible(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireManpower, ref manpower))
		{
			agency.TryTransferResources(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireManpower, manpower);
		}
	}

	/// <summary>
	/// Keeps the side's current strategy if the new spawn report still offers it enabled, and
	/// otherwise falls back to the first enabled one. For example, a disabled "X" with options [A
	/// disabled, B enabled] becomes B. An empty or null current name goes straight to the fallback.
	/// </summary>
	private void UpdateStrategy(GroundBattleOpponent groundBattleOpponent)
	{
		int opponentIndex = (int)groundBattleOpponent;
		GroundBattleSpawnReportAvailableStrategy groundBattleSpawnReportAvailableStrategy = null;
		StaticString staticString = ((groundBattleOpponent == GroundBattleOpponent.Attacker) ? AttackerStrategy : DefenderStrategy);
		GroundBattleSpawnReportAvailableStrategy[] opponentStrategies = SpawnReport.AvailableStrategies[opponentIndex];
		if (!StaticString.IsNullOrEmpty(staticString))
		{
			for (int i = 0; i < opponentStrategies.Length; i++)
			{
				if (opponentStrategies[i].Name == staticString && opponentStrategies[i].IsEnabled)
				{
					groundBattleSpawnReportAvailableStrategy = opponentStrategies[i];
					break;
				}
			}
		}
		if (groundBattleSpawnReportAvailableStrategy == null)
		{
			for (int j = 0; j < opponentStrategies.Length; j++)
			{
				if (opponentStrategies[j].IsEnabled)
				{
					groundBattleSpawnReportAvailableStrategy = opponentStrategies[j];
					break;
				}
			}
			Game.Assert(groundBattleSpawnReportAvailableStrategy != null, "there is no available strategy for {0} of ground battle {1} between {2} and {3}!", groundBattleOpponent.ToString(), GUID, AttackerEmpire, DefenderEmpire);
		}
		if (groundBattleOpponent == GroundBattleOpponent.Attacker)
		{
			AttackerStrategy = groundBattleSpawnReportAvailableStrategy.Name;
		}
		else
		{
			DefenderStrategy = groundBattleSpawnReportAvailableStrategy.Name;
		}
	}

	/// <summary>
	/// Lists the enabled strategy names at spawn-report index 0 (the attacker). It returns null
	/// with a warning when no spawn report exists.
	/// </summary>
	private List<string> GetAttackerStrategies()
	{
		if (SpawnReport == null)
		{
			Game.LogWarning("[AI] tried to synchronize attacker strategies of GroundBattle#{0} with a null SpawnReport", GUID);
			return null;
		}
		List<string> attackerStrategyNames = new List<string>();
		GroundBattleSpawnReportAvailableStrategy[] attackerStrategies = SpawnReport.AvailableStrategies[0];
		foreach (GroundBattleSpawnReportAvailableStrategy groundBattleSpawnReportAvailableStrategy in attackerStrategies)
		{
			if (groundBattleSpawnReportAvailableStrategy.IsEnabled)
			{
				attackerStrategyNames.Add(groundBattleSpawnReportAvailableStrategy.Name);
			}
		}
		Game.Assert(attackerStrategyNames.Count > 0, "[AI] tried to synchronize attacker strategies of GroundBattle#{0} with no available strategies", GUID);
		return attackerStrategyNames;
	}

	/// <summary>
	/// Same as GetAttackerStrategies but for index 1, the defender's strategies.
	/// </summary>
	private List<string> GetDefenderStrategies()
	{
		if (SpawnReport == null)
		{
			Game.LogWarning("[AI] tried to synchronize defender strategies of GroundBattle#{0} with a null SpawnReport", GUID);
			return null;
		}
		List<string> defenderStrategyNames = new List<string>();
		GroundBattleSpawnReportAvailableStrategy[] defenderStrategies = SpawnReport.AvailableStrategies[1];
		foreach (GroundBattleSpawnReportAvailableStrategy groundBattleSpawnReportAvailableStrategy in defenderStrategies)
		{
			if (groundBattleSpawnReportAvailableStrategy.IsEnabled)
			{
				defenderStrategyNames.Add(groundBattleSpawnReportAvailableStrategy.Name);
			}
		}
		Game.Assert(defenderStrategyNames.Count > 0, "[AI] tried to synchronize defender strategies of GroundBattle#{0} with no available strategies", GUID);
		return defenderStrategyNames;
	}
}
