/*
 * Runs one server-side ground battle between the empire of an attacking fleet and a defending
 * colonized star system, advancing through a finite state machine whose six states each receive
 * this object. Load resolves the empires and defender system from the GUIDs kept across saves,
 * subscribes to repository, event, star-system and diplomacy notifications, and starts the
 * machine; those handlers push it to the finish state when the battle can no longer go on. Each
 * turn ComputeSpawnReport prepares the forces, each side may pick a strategy once, and
 * ComputeBattleReport resolves bombardment, population conversion and combat rounds, carrying
 * remaining manpower to the next turn in three per-opponent arrays saved with the reports. Results
 * and requests leave as orders posted through server player controllers, and Dispose detaches each
 * subscription Load made.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using System;
using System.Collections.Generic;
using Cyrotor.Utilities;

/// <summary>
/// Version 2 is what this class writes; the serialize methods branch on the stored version, filling
/// in the population and total manpower arrays for data below version 1 and the displayed attacker
/// GUID for data below version 2.
/// </summary>
[SerializationVersion(2u)]
public class ServerGroundBattle : ISerializable, IDisposable
{
	/// <summary>
	/// Set only at the end of Dispose(true); it makes a second Dispose a no-op and stops Update
	/// from driving the state machine once the battle has been torn down.
	/// </summary>
	private bool disposed;
	/// <summary>
	/// Indexed by opponent in enum order, which ComputeBattleReport treats as attacker at 0 and
	/// defender at 1. Fed to each new spawn report and reduced by the losses of each battle report,
	/// so it holds the manpower still committed for the next turn.
	/// </summary>
	private float[] opponentTotalManpower;
	/// <summary>
	/// Fleet part of each opponent's committed manpower; ComputeBattleReport takes losses from it
	/// after the defender's population part has absorbed what it can.
	/// </summary>
	private float[] opponentFleetManpower;
	/// <summary>
	/// Population part of each opponent's committed manpower; only the defender's entry is refilled
	/// by population conversion, and only the defender's losses are drawn from it first.
	/// </summary>
	private float[] opponentPopulationManpower;
	/// <summary>
	/// Created on the first Load and cleared and nulled by Dispose, so State reads null both before
	/// Load and after disposal.
	/// </summary>
	private FiniteStateMachine finiteStateMachine;
	/// <summary>
	/// Holds a state type restored by deserialization through the State setter until Load posts it;
	/// it stays null for a battle built by the full constructor.
	/// </summary>
	private Type initialState;
	private IGameEntityRepositoryService gameEntityRepositoryService;
	private IEventService eventService;
	/// <summary>
	/// Kept so Dispose can detach the handler attached in Load; the other methods fetch the system
	/// again through TryRetrieveDefenderSystem.
	/// </summary>
	private ColonizedStarSystem defenderColonizedStarSystem;

	/// <summary>
	/// Rebuilt by ComputeSpawnReport each turn and saved with the elements; ComputeBattleReport
	/// reads its troop weights, manpower and ghost limits.
	/// </summary>
	public GroundBattleSpawnReport SpawnReport { get; private set; }
	/// <summary>
	/// Rebuilt by ComputeBattleReport each turn and saved; its final manpower and last round's
	/// troop counts seed the next spawn report.
	/// </summary>
	public GroundBattleBattleReport BattleReport { get; private set; }
	public GameEntityGUID GUID {get; private set;}
	public GameEntityGUID AttackerEmpireGUID { get; private set; }
	/// <summary>
	/// The empire the attacking fleet appears to belong to, which can differ from its real empire.
	/// Manpower limits, ally bonuses, attacker populations, diplomacy checks and capture rewards
	/// use this one, while elimination checks and pirate loot use the real attacker.
	/// </summary>
	public GameEntityGUID AttackerDisplayedEmpireGUID { get; private set; }
	public GameEntityGUID AttackerFleetGUID { get; private set; }
	public GameEntityGUID DefenderColonizedStarSystemGUID { get; private set; }
	/// <summary>
	/// The getter reports the running state's type, while the setter only records a state for the
	/// next Load and leaves the running machine alone. SerializeAttributes relies on this pair:
	/// saving writes the live state, loading stores it in initialState.
	/// </summary>
	public Type State
	{
		get
		{
			if(this.finiteStateMachine != null && this.finiteStateMachine.CurrentState != null)
				return this.finiteStateMachine.CurrentState.GetType();
			return null;
		}
		set
		{
			this.initialState = value;
		}
	}
	public Empire AttackerEmpire { get; private set; }
	public Empire AttackerDisplayedEmpire { get; private set; }
	public Empire DefenderEmpire { get; private set; }
	public StarSystemNode DefenderNode { get; private set; }
	public int CurrentTurn { get; private set; }
	public bool IsAttackerStrategySelected { get; private set; }
	public bool IsDefenderStrategySelected { get; private set; }
	/// <summary>
	/// Settable from outside, which bypasses the once-per-turn guard and the selected flag of
	/// SetAttackerStrategy; OnReplayAccepted passes these names on to the new battle's order.
	/// </summary>
	public StaticString AttackerStrategyName { get; set; }
	public StaticString DefenderStrategyName { get; set; }
    /// <summary>
    /// True when the constructor received a replay empire; saved with the attributes so it survives
    /// a reload.
    /// </summary>
    public bool CanBeReplayed { get; set; }
    /// <summary>
    /// False when Load has not resolved the defender node; otherwise it mirrors whether that node
    /// has operations still waiting for an outcome.
    /// </summary>
    public bool IsPausedByHacking
    {
	    get
	    {
		    if (DefenderNode == null)
			    return false;
		    return DefenderNode.HasOperationsWaitingForOutcome;
	    }
    }
	public GroundBattleReplayStatusType AttackerReplayStatus { get; private set; }
	public GroundBattleReplayStatusType DefenderReplayStatus { get; private set; }
	/// <summary>
	/// Must run after construction or deserialization, because Update does nothing while the state
	/// machine is null. If the real attacker or the defender system cannot be found, the battle is
	/// sent to Finish as aborted unless it was restored already finishing.
	/// </summary>
	public void Load()
	{
		this.gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(this.gameEntityRepositoryService);
		this.gameEntityRepositoryService.GameEntityRepositoryChange += this.GameEntityRepositoryService_GameEntityRepositoryChange;
		this.eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(this.eventService);
		this.eventService.EventRaised += this.EventService_EventRaised;
		// realAttackerEmpire receives the real attacker and displayedAttackerEmpire the displayed attacker.
		Empire realAttackerEmpire = null;
		Empire displayedAttackerEmpire = null;
		// A missing real attacker leaves AttackerEmpire null, which sends the battle to the abort
		// branch further down.
		if (this.gameEntityRepositoryService.TryGetValue<Empire>(this.AttackerEmpireGUID, out realAttackerEmpire))
		{
			this.AttackerEmpire = realAttackerEmpire;
		}
		if (this.gameEntityRepositoryService.TryGetValue<Empire>(this.AttackerDisplayedEmpireGUID, out displayedAttackerEmpire))
		{
			this.AttackerDisplayedEmpire = displayedAttackerEmpire;
			// Relation changes are watched on the displayed attacker because that is the empire
			// whose right to attack the defender system is re-checked in the handler.
			DepartmentOfForeignAffairs agency = this.AttackerDisplayedEmpire.GetAgency<DepartmentOfForeignAffairs>();
			if (agency != null)
			{
				agency.DiplomaticRelationStateChange += this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
			}
		}
		// Built once, so a second Load keeps the registered states. Setup is the registered
		// initial state.
		if (this.finiteStateMachine == null)
		{
			this.finiteStateMachine = new FiniteStateMachine();
			this.finiteStateMachine.RegisterInitialState(new ServerGroundBattleState_Setup(this));
			this.finiteStateMachine.RegisterState(new ServerGroundBattleState_WaitForStrategies(this));
			this.finiteStateMachine.RegisterState(new ServerGroundBattleState_Report(this));
			this.finiteStateMachine.RegisterState(new ServerGroundBattleState_WaitForNextTurn(this));
			this.finiteStateMachine.RegisterState(new ServerGroundBattleState_Finish(this));
			this.finiteStateMachine.RegisterState(new ServerGroundBattleState_Finished(this));
		}
		if (this.initialState != null)
		{
			// The strategy-selected flags are not among the saved attributes, so a battle saved
			// while waiting for strategies resumes from Setup rather than waiting with both flags
			// cleared.
			if (this.initialState == typeof(ServerGroundBattleState_WaitForStrategies))
			{
				this.initialState = typeof(ServerGroundBattleState_Setup);
			}
			this.finiteStateMachine.PostStateChange(this.initialState, new object[0]);
		}
		else
		{
			// A new battle has no restored state, so it starts at the registered initial state,
			// Setup.
			this.finiteStateMachine.PostStateChange(this.finiteStateMachine.InitialStateType, new object[0]);
		}
		// The cached system is needed later to detach the state-change handler in Dispose.
		this.defenderColonizedStarSystem = this.TryRetrieveDefenderSystem();
		// Based on the restored state, not the running one: a battle saved in Finish or Finished
		// must not be sent to Finish again with an abort reason. For a new battle initialState is
		// null, so this is false.
		bool isFinishing = this.initialState == typeof(ServerGroundBattleState_Finish) || this.initialState == typeof(ServerGroundBattleState_Finished);
		// A missing real attacker also takes the else branch and is reported with the
		// star-system-gone abort reason.
		if (this.AttackerEmpire != null && this.defenderColonizedStarSystem != null)
		{
			// DefenderEmpire and DefenderNode are taken from the system as it stands at Load, not
			// from saved data.
			this.defenderColonizedStarSystem.OnStarSystemStateChanged += this.DefenderColonizedStarSystem_OnStarSystemStateChanged;
			this.DefenderEmpire = this.defenderColonizedStarSystem.Empire;
			this.DefenderNode = this.defenderColonizedStarSystem.Node;
			// Elimination events raised before this Load never reach the handler, so the
			// attacker's saved elimination is checked here.
			if (this.AttackerEmpire.HasBeenEliminated && !isFinishing)
			{
				this.Finish(GroundBattleState.Aborted_AttackerEliminated);
			}
		}
		else if (!isFinishing)
		{
			this.Finish(GroundBattleState.Aborted_ColonizedStarSystemNotExistingAnymore);
		}
	}

	/// <summary>
	/// Used for deserialization: fields stay at their defaults until the serialize methods fill
	/// them, and Load must follow before the battle is used.
	/// </summary>
	public ServerGroundBattle()
	{
	}
	/// <summary>
	/// Only GUIDs are stored; Load later resolves them to objects. replayEmpire only decides
	/// CanBeReplayed, and the manpower arrays start at zero for every opponent.
	/// </summary>
	public ServerGroundBattle(GameEntityGUID guid, Fleet attackerFleet, ColonizedStarSystem defenderSystem, Empire replayEmpire, StaticString attackerStrategy, StaticString defenderStrategy)
	{
		this.GUID = guid;
		this.CanBeReplayed = replayEmpire != null;
		this.AttackerDisplayedEmpireGUID = attackerFleet.DisplayedEmpire.GUID;
		this.AttackerEmpireGUID = attackerFleet.Empire.GUID;
		this.AttackerFleetGUID = attackerFleet.GUID;
		this.DefenderColonizedStarSystemGUID = defenderSystem.GUID;
		opponentTotalManpower = new float[GroundBattle.OpponentCount];
		opponentFleetManpower = new float[GroundBattle.OpponentCount];
		opponentPopulationManpower = new float[GroundBattle.OpponentCount];
		for (int i = 0; i < GroundBattle.OpponentCount; i++)
		{
			opponentTotalManpower[i] = 0f;
			opponentFleetManpower[i] = 0f;
			opponentPopulationManpower[i] = 0f;
		}
		this.AttackerStrategyName = attackerStrategy;
		this.DefenderStrategyName = defenderStrategy;
	}
	/// <summary>
	/// Each line assigns the serializer's result back to the member, so the same code both writes
	/// and reads. The strategy names, selected flags and resolved empire references are not saved;
	/// Load rebuilds the references from the GUIDs.
	/// </summary>
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
		this.AttackerEmpireGUID = serializer.SerializeAttribute<GameEntityGUID>("AttackerEmpireGUID", this.AttackerEmpireGUID);
		this.AttackerFleetGUID = serializer.SerializeAttribute<GameEntityGUID>("AttackerFleetGUID", this.AttackerFleetGUID);
		this.DefenderColonizedStarSystemGUID = serializer.SerializeAttribute<GameEntityGUID>("DefenderColonizedStarSystemGUID", this.DefenderColonizedStarSystemGUID);
		// Saving writes the live state type; loading routes it through the State setter into
		// initialState.
		this.State = serializer.SerializeAttribute<Type>("InitialState", this.State);
		this.CurrentTurn = serializer.SerializeAttribute<int>("CurrentTurn", this.CurrentTurn);
		uint versionNumber = versionProvider.GetVersionNumber();
		// Data older than version 2 had no separate displayed empire, so the displayed attacker
		// falls back to the real one.
		if(versionNumber >= 2)
		{
			this.AttackerDisplayedEmpireGUID = serializer.SerializeAttribute<GameEntityGUID>("AttackerDisplayedEmpireGUID", this.AttackerDisplayedEmpireGUID);
		}
		else
		{
			this.AttackerDisplayedEmpireGUID = this.AttackerEmpireGUID;
		}
		this.CanBeReplayed = serializer.SerializeAttribute<bool>("CanBeReplayed", this.CanBeReplayed);
	}
	/// <summary>
	/// The fleet manpower array is present in every version; the other two arrays exist only from
	/// version 1.
	/// </summary>
	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.SpawnReport = serializer.SerializeElement<GroundBattleSpawnReport>("SpawnReport", this.SpawnReport);
		this.BattleReport = serializer.SerializeElement<GroundBattleBattleReport>("BattleReport", this.BattleReport);
		this.opponentFleetManpower = serializer.SerializeElement<float>("OpponentFleetManpowers", this.opponentFleetManpower);
		uint versionNumber = versionProvider.GetVersionNumber();
		// Version 0 data gets zeroed arrays sized for all opponents, so ComputeBattleReport can
		// index them for both sides.
		if (versionNumber >= 1u)
		{
			this.opponentPopulationManpower = serializer.SerializeElement<float>("OpponentPopulationManpower", this.opponentPopulationManpower);
			this.opponentTotalManpower = serializer.SerializeElement<float>("OpponentTotalManpower", this.opponentTotalManpower);
		}
		else
		{
			this.opponentPopulationManpower = new float[GroundBattle.OpponentCount];
			this.opponentTotalManpower = new float[GroundBattle.OpponentCount];
			for (int i = 0; i < GroundBattle.OpponentCount; i++)
			{
				this.opponentPopulationManpower[i] = 0f;
				this.opponentTotalManpower[i] = 0f;
			}
		}
	}
	/// <summary>
	/// Builds the forces for the coming turn from the committed manpower arrays and, after the
	/// first turn, from the last battle report's final manpower and last-round troop counts. It
	/// clears both strategy-selected flags so each side chooses once per turn, and stamps
	/// CurrentTurn with the game turn. Requires the defender system to still exist.
	/// </summary>
	public void ComputeSpawnReport()
	{
		ColonizedStarSystem colonizedStarSystem = this.TryRetrieveDefenderSystem();
		Game.AssertNotNull(colonizedStarSystem);
		float[] previousTurnManpowers = null;
		int[][] previousTurnTroopTypeCounts = null;
		// No battle report exists before the first turn, so both previous-turn inputs stay null.
		if (this.BattleReport != null)
		{
			previousTurnManpowers = this.BattleReport.OpponentFinalManPowers;
			previousTurnTroopTypeCounts = new int[GroundBattle.OpponentCount][];
			for (int i = 0; i < GroundBattle.OpponentCount; i++)
			{
				previousTurnTroopTypeCounts[i] = new int[GroundBattle.TroopTypeCount];
				for (int j = 0; j < GroundBattle.TroopTypeCount; j++)
				{
					// RoundsCount is trimmed to the last round actually fought and set to 1 on
					// surrender, so this reads the survivors at the end of the previous turn.
					previousTurnTroopTypeCounts[i][j] = this.BattleReport.Rounds[this.BattleReport.RoundsCount - 1].OpponentTroopTypeFinalCounts[i].Array[j];
				}
			}
		}
		this.SpawnReport = GroundBattleSpawnReport.Instantiate(this.AttackerEmpire, this.AttackerDisplayedEmpire, colonizedStarSystem, this.opponentTotalManpower, this.opponentFleetManpower, this.opponentPopulationManpower, previousTurnManpowers, previousTurnTroopTypeCounts);
		this.IsAttackerStrategySelected = false;
		this.IsDefenderStrategySelected = false;
		IGameService service = Services.GetService<IGameService>();
		Game.Assert(service != null);
		Game game = service.Game as Game;
		Game.Assert(game != null);
		this.CurrentTurn = game.Turn;
	}
	/// <summary>
	/// Resolves one turn of combat into a fresh BattleReport. Strategy descriptors and
	/// manpower-limit inputs are written onto the defender system and refreshed first, since
	/// limits, surrender, round count and damage modifiers are read back from its properties. On
	/// surrender the forces stand unchanged; otherwise manpower is capped, population converted,
	/// troops spawned, bombardment and destruction rolled and rounds fought. Losses then move to
	/// the committed manpower arrays, and war points and pirate loot are added. All rolls come from
	/// one seeded generator, so the order of random calls fixes the outcome.
	/// </summary>
	public void ComputeBattleReport()
	{
		this.BattleReport = new GroundBattleBattleReport();
		IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(service);
		ColonizedStarSystem colonizedStarSystem = this.TryRetrieveDefenderSystem();
		Game.AssertNotNull(colonizedStarSystem);
		IDatabase<GroundBattleStrategyDefinition> database = Databases.GetDatabase<GroundBattleStrategyDefinition>(false);
		Game.AssertNotNull(database);
		GroundBattleStrategyDefinition groundBattleStrategyDefinition;
		// A strategy name missing from the database adds nothing; a found definition must belong
		// to the matching side. ClearDefenderColonizedStarSystem strips strategy descriptors by
		// type afterwards.
		if (database.TryGetValue(this.AttackerStrategyName, out groundBattleStrategyDefinition))
		{
			Game.Assert(groundBattleStrategyDefinition.Opponent == GroundBattleOpponent.Attacker);
			for (int i = 0; i < groundBattleStrategyDefinition.EffectDescriptors.Length; i++)
			{
				colonizedStarSystem.AddDescriptor(groundBattleStrategyDefinition.EffectDescriptors[i], false);
			}
		}
		if (database.TryGetValue(this.DefenderStrategyName, out groundBattleStrategyDefinition))
		{
			Game.Assert(groundBattleStrategyDefinition.Opponent == GroundBattleOpponent.Defender);
			for (int i = 0; i < groundBattleStrategyDefinition.EffectDescriptors.Length; i++)
			{
				colonizedStarSystem.AddDescriptor(groundBattleStrategyDefinition.EffectDescriptors[i], false);
			}
		}
		// The attacker's base limit comes from the displayed empire.
		float empireManpowerLimit = this.AttackerDisplayedEmpire.GetPropertyValue(SimulationProperties.Empire.MaximumManpowerPerGroundBattleTurn);
		float fleetManpowerLimit = 0f;
		// Only visible fleets docked at the defender's node whose real and displayed empires both
		// match this attacker add their extra limit, so a fleet shown under another banner does
		// not count.
		for (int i = 0; i < colonizedStarSystem.Node.DockedEntities.Count; i++)
		{
			Fleet fleet = colonizedStarSystem.Node.DockedEntities[i];
			if(fleet.IsInvisible)
				continue;
			if (fleet.Empire == this.AttackerEmpire && fleet.DisplayedEmpire == this.AttackerDisplayedEmpire)
			{
				fleetManpowerLimit += fleet.GetPropertyValue(SimulationProperties.Fleet.AdditionalGroundBattleManpowerLimit);
			}
		}
		float attackerGhostManpowerLimit = 0f;
		float defenderGhostManpowerLimit = 0f;
		// Other ghost-state systems at the same node position lend limit bonuses through a
		// diplomatic ability. The defender is checked first, so a ghost that could help both sides
		// only adds to the defender.
		foreach (ColonizedStarSystem otherNodeSystem in service.GetValues(colonizedStarSystem.NodePosition))
		{
			if (otherNodeSystem == colonizedStarSystem)
			{
				continue;
			}
			if(otherNodeSystem.State != StarSystemState.Ghost) {
 				continue;
			}
			if (DepartmentOfForeignAffairs.HasDiplomaticAbility(otherNodeSystem.Empire, this.DefenderEmpire, DiplomaticAbilityDefinition.Names.ProvideBonusDeploymentLimit))
			{
				defenderGhostManpowerLimit += otherNodeSystem.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleManpowerLimitBonusForDefendingAllies);
			}
			else if (DepartmentOfForeignAffairs.HasDiplomaticAbility(otherNodeSystem.Empire, this.AttackerDisplayedEmpire, DiplomaticAbilityDefinition.Names.ProvideBonusDeploymentLimit))
			{
				attackerGhostManpowerLimit += otherNodeSystem.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleManpowerLimitBonusForAttackingAllies);
			}
		}
		float attackerOwnership = 0f;
		ColonizedStarSystem attackerLostSystem;
		// If the attacker holds a lost system at this position, its ownership feeds the
		// attacker-ownership property; otherwise that value is zero.
		if (service.TryGetValue(this.AttackerEmpire, colonizedStarSystem.NodePosition, out attackerLostSystem) && attackerLostSystem.State == StarSystemState.Lost)
		{
			attackerOwnership = attackerLostSystem.GetOwnership();
		}
		// The Refresh after these five writes comes before any ground battle property is read
		// below; ClearDefenderColonizedStarSystem sets the same five values back to zero.
		colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromEmpire, empireManpowerLimit);
		colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromFleets, fleetManpowerLimit);
		colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromGhosts, attackerGhostManpowerLimit);
		colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleDefenderManpowerLimitFromGhosts, defenderGhostManpowerLimit);
		colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerOwnership, attackerOwnership);
		colonizedStarSystem.Refresh(true);
		// Any positive surrender value counts as surrender.
		this.BattleReport.DefenderSurrendered = (colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleDefenderSurrender) > 0f);
		DepartmentOfTheInterior agency = this.AttackerDisplayedEmpire.GetAgency<DepartmentOfTheInterior>();
		// Lists the displayed attacker's populations per affinity for the report; the affinity
		// label is the mapping name with "Mapping" removed wherever it appears.
		foreach (KeyValuePair<StaticString, Population> keyValuePair in agency.PopulationsByAffinity)
		{
			Population value = keyValuePair.Value;
			StaticString affinityName = ((value.PopulationDefinition.AffinityMapping.Name).ToString()).Replace("Mapping", string.Empty);
			this.BattleReport.AttackerPopulations.Add(new GroundBattleBattleReportPopulationCount
			{
				Affinity = affinityName,
				Count = value.Count
			});
		}
		int destroyedImprovementCount = 0;
		int destroyedPopulationCount = 0;
		int vulnerablePopulationCount = 0;
		// Invincible populations are left out of both the report list and
		// vulnerablePopulationCount, so the copy in list holds exactly vulnerablePopulationCount
		// units throughout. TransferPopulation takes units from the front of list, so conversions
		// and bombardment kills follow this sorted order.
		List<Population> populationsSortedByCount = Population.GetPopulationsSortedByCount(colonizedStarSystem);
		List<GroundBattleBattleReportPopulationCount> list = new List<GroundBattleBattleReportPopulationCount>();
		for(int i = 0; i < populationsSortedByCount.Count; i++) {
			Population population = populationsSortedByCount[i];
			if (!population.PopulationDefinition.IsInvincible)
			{
				GroundBattleBattleReportPopulationCount groundBattleBattleReportPopulationCount = new GroundBattleBattleReportPopulationCount
				{
					Affinity = ((population.PopulationDefinition.AffinityMapping.Name).ToString()).Replace("Mapping", string.Empty),
					Count = population.Count
				};
				this.BattleReport.DefenderPopulations.Add(groundBattleBattleReportPopulationCount);
				list.Add(groundBattleBattleReportPopulationCount);
				vulnerablePopulationCount += population.Count;
			}
		}
		List<ColonizedStarSystem.ImprovementWithProductionCost> destructibleImprovementsOnSystem = colonizedStarSystem.GetDestructibleImprovementsOnSystem();
		// Opponent and troop type names come from the enums in value order; they index every
		// per-opponent and per-type array and fill the placeholders of the formatted property
		// names.
		string[] opponentNames = System.Enum.GetNames(typeof(GroundBattleOpponent));
		string[] troopTypeNames = System.Enum.GetNames(typeof(GroundBattleTroopType));
		// Position 0 is the attacker and 1 the defender, matching attackerIndex and defenderIndex
		// below and the index order of the manpower arrays.
		Empire[] opponentEmpires = new Empire[]
		{
			this.AttackerEmpire,
			this.DefenderEmpire
		};
		int attackerIndex = 0;
		int defenderIndex = 1;
		// At least one round per turn even when the property is zero, negative or below one; a
		// value of 2.7 truncates to 2 rounds.
		this.BattleReport.RoundsCount = Math.Max(1, (int)colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleRoundCountPerTurn));
		this.BattleReport.OpponentInitManPowers = new float[opponentNames.Length];
		this.BattleReport.OpponentTotalManPowers = new float[opponentNames.Length];
		this.BattleReport.OpponentManPowerLimits = new float[opponentNames.Length];
		this.BattleReport.OpponentManpowerLimitsFromGhosts = new float[opponentNames.Length];
		this.BattleReport.OpponentInitFleetManPowers = new float[opponentNames.Length];
		this.BattleReport.OpponentInitPopulationManPowers = new float[opponentNames.Length];
		this.BattleReport.OpponentTroopTypeInitCounts = new GroundBattleBattleReportUnitCounts[opponentNames.Length];
		this.BattleReport.OpponentTroopTypeBombardmentCasualties = new GroundBattleBattleReportUnitCounts[opponentNames.Length];
		this.BattleReport.OpponentFinalManPowers = new float[opponentNames.Length];
		this.BattleReport.OpponentFinalFleetManPowers = new float[opponentNames.Length];
		this.BattleReport.OpponentFinalPopulationManPowers = new float[opponentNames.Length];
		this.BattleReport.OpponentTotalTroopDamage = new float[opponentNames.Length][];
		this.BattleReport.OpponentTotalTroopBonusDamage = new float[opponentNames.Length][];
		this.BattleReport.OpponentBombardmentDamageDealt = new float[opponentNames.Length];
		// Allocated for the full count; the round loop shortens RoundsCount if a side runs out of
		// manpower.
		this.BattleReport.Rounds = new GroundBattleBattleReportRound[this.BattleReport.RoundsCount];
		for (int i = 0; i < this.BattleReport.RoundsCount; i++)
		{
			this.BattleReport.Rounds[i] = new GroundBattleBattleReportRound();
		}
		Cyrotor.WeakReference<IGameService> serviceWeakRef = Services.GetServiceWeakRef<IGameService>();
		Game game = (Game)serviceWeakRef.Target.Game;
		// The seed adds the galaxy seed, the game turn and the battle GUID cut to its low 32 bits,
		// so recomputing the same battle on the same turn replays the same rolls.
		Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random((int)game.Galaxy.Seed + game.Turn + (int)(ulong)this.GUID);
		// Declared outside the branches because the loss distribution after them needs the
		// temporary amount; both stay zero on surrender.
		float permanentConversionManpower = 0f;
		float temporaryConversionManpower = 0f;
		for (int i = 0; i < opponentNames.Length; i++)
		{
			// Each limit is the base plus the bonus property for that opponent's name, for example
			// 80 plus 20 gives 100.
			this.BattleReport.OpponentTotalManPowers[i] = this.SpawnReport.OpponentTotalManPowers[i];
			this.BattleReport.OpponentManPowerLimits[i] = colonizedStarSystem.GetPropertyValue((StaticString)string.Format(SimulationProperties.StarSystem.GroundBattleOpponentManpowerLimit, opponentNames[i]));
			this.BattleReport.OpponentManPowerLimits[i] += colonizedStarSystem.GetPropertyValue((StaticString)string.Format(SimulationProperties.StarSystem.GroundBattleOpponentManpowerLimitBonus, opponentNames[i]));
			// Population manpower starts from what the previous turn left committed and grows with
			// conversions below.
			this.BattleReport.OpponentInitPopulationManPowers[i] = opponentPopulationManpower[i];
			this.BattleReport.OpponentManpowerLimitsFromGhosts[i] = this.SpawnReport.OpponentManpowerLimitsFromGhosts[i];
			this.BattleReport.OpponentTroopTypeInitCounts[i].Array = new int[troopTypeNames.Length];
			for (int j = 0; j < troopTypeNames.Length; j++)
			{
				this.BattleReport.OpponentTroopTypeInitCounts[i].Array[j] = this.SpawnReport.OpponentTroopTypeInitCounts[i][j];
			}
			this.BattleReport.OpponentTotalTroopDamage[i] = new float[troopTypeNames.Length];
			this.BattleReport.OpponentTotalTroopBonusDamage[i] = new float[troopTypeNames.Length];
		}
		// A surrendering defender fights no round: initial manpower is taken unchanged from the
		// spawn report and kept as final, and a single round records the spawned troop counts as
		// both start and end, with zero damage and no bombardment casualties.
		if (this.BattleReport.DefenderSurrendered)
		{
			for (int i = 0; i < opponentNames.Length; i++)
			{
				this.BattleReport.OpponentInitManPowers[i] = this.SpawnReport.OpponentInitManPowers[i];
				this.BattleReport.OpponentFinalManPowers[i] = this.BattleReport.OpponentInitManPowers[i];
			}
			this.BattleReport.RoundsCount = 1;
			this.BattleReport.Rounds = new GroundBattleBattleReportRound[1];
			this.BattleReport.Rounds[0] = new GroundBattleBattleReportRound();
			this.BattleReport.Rounds[0].OpponentTroopTypeInitCounts = new GroundBattleBattleReportUnitCounts[opponentNames.Length];
			this.BattleReport.Rounds[0].OpponentTroopTypeFinalCounts = new GroundBattleBattleReportUnitCounts[opponentNames.Length];
			this.BattleReport.Rounds[0].OpponentTroopTypeInflictedDamages = new GroundBattleBattleReportUnitToUnitDamages[opponentNames.Length];
			for (int i = 0; i < opponentNames.Length; i++)
			{
				this.BattleReport.OpponentTroopTypeBombardmentCasualties[i].Array = new int[troopTypeNames.Length];
				this.BattleReport.Rounds[0].OpponentTroopTypeInitCounts[i].Array = new int[troopTypeNames.Length];
				this.BattleReport.Rounds[0].OpponentTroopTypeFinalCounts[i].Array = new int[troopTypeNames.Length];
				this.BattleReport.Rounds[0].OpponentTroopTypeInflictedDamages[i].Array = new GroundBattleBattleReportUnitDamages[troopTypeNames.Length];
				for (int j = 0; j < troopTypeNames.Length; j++)
				{
					this.BattleReport.OpponentTroopTypeBombardmentCasualties[i].Array[j] = 0;
					this.BattleReport.Rounds[0].OpponentTroopTypeInitCounts[i].Array[j] = this.BattleReport.OpponentTroopTypeInitCounts[i].Array[j];
					this.BattleReport.Rounds[0].OpponentTroopTypeFinalCounts[i].Array[j] = this.BattleReport.OpponentTroopTypeInitCounts[i].Array[j];
					this.BattleReport.Rounds[0].OpponentTroopTypeInflictedDamages[i].Array[j].Array = new float[troopTypeNames.Length];
					for (int k = 0; k < troopTypeNames.Length; k++)
					{
						this.BattleReport.Rounds[0].OpponentTroopTypeInflictedDamages[i].Array[j].Array[k] = 0f;
					}
				}
			}
			// Overwritten after the branches by the state computed from the report.
			this.BattleReport.IsFinished = true;
		}
		else
		{
			// The manpower sent in is capped by each side's limit: 150 committed against a limit
			// of 100 sends 100.
			for (int i = 0; i < GroundBattle.OpponentCount; i++)
			{
				this.BattleReport.OpponentInitManPowers[i] = Math.Min(this.BattleReport.OpponentTotalManPowers[i], this.BattleReport.OpponentManPowerLimits[i]);
			}
			// Permanent conversion turns vulnerable population units into defender manpower; a
			// count of 5 at rate 2 with 3 vulnerable units converts 3 and adds 6 to the initial,
			// population and committed manpower. Converted units move to
			// PermanentlyConvertedPopulations.
			float permanentConversionRate = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.GroundBattlePopulationToManpowerPermanentConversionRate);
			int permanentConversionCount = (int)colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.GroundBattlePopulationPermanentConversionCount);
			// Conversions can never take more units than the vulnerable (non-invincible)
			// population has. vulnerablePopulationCount tracks what remains after each step.
			permanentConversionCount = Mathf.Min(permanentConversionCount, vulnerablePopulationCount);
			permanentConversionManpower = (float)permanentConversionCount * permanentConversionRate;
			this.BattleReport.OpponentInitManPowers[defenderIndex] += permanentConversionManpower;
			this.BattleReport.OpponentInitPopulationManPowers[defenderIndex] += permanentConversionManpower;
			this.opponentTotalManpower[defenderIndex] += permanentConversionManpower;
			this.TransferPopulation(ref list, ref this.BattleReport.PermanentlyConvertedPopulations, permanentConversionCount);
			vulnerablePopulationCount -= permanentConversionCount;
			// Temporary conversion draws only on units left after permanent conversion; its
			// manpower is handed back after the battle if the defender keeps enough, otherwise
			// these units become permanent.
			float temporaryConversionRate = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.GroundBattlePopulationToManpowerTemporaryConversionRate);
			int temporaryConversionCount = (int)colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.GroundBattlePopulationTemporaryConversionCount);
			temporaryConversionCount = Mathf.Min(temporaryConversionCount, vulnerablePopulationCount);
			temporaryConversionManpower = (float)temporaryConversionCount * temporaryConversionRate;
			this.BattleReport.OpponentInitManPowers[defenderIndex] += temporaryConversionManpower;
			this.BattleReport.OpponentInitPopulationManPowers[defenderIndex] += temporaryConversionManpower;
			this.opponentTotalManpower[defenderIndex] += temporaryConversionManpower;
			this.TransferPopulation(ref list, ref this.BattleReport.TemporaryConvertedPopulations, temporaryConversionCount);
			vulnerablePopulationCount -= temporaryConversionCount;
			// Each troop type gets its weighted share of the side's initial manpower divided by
			// its cost, rounded down: 100 manpower, weight 3 of a total 4 and cost 10 give
			// floor(7.5) = 7 troops. Manpower below one troop's cost spawns nothing.
			for (int i = 0; i < GroundBattle.OpponentCount; i++)
			{
				for (int j = 0; j < troopTypeNames.Length; j++)
				{
					string spawnTroopTypeKey = troopTypeNames[j];
					float spawnWeightShare = this.SpawnReport.OpponentTroopTypeWeights[i][j] / this.SpawnReport.OpponentTroopTypeTotalWeight[i];
					float spawnTroopTypeManpower = this.BattleReport.OpponentInitManPowers[i] * spawnWeightShare;
					float spawnTroopManpowerCost = this.GetEmpireTroopTypePropertyValue(opponentEmpires[i], SimulationProperties.Empire.TroopTypeManpowerCost, spawnTroopTypeKey);
					this.BattleReport.OpponentTroopTypeInitCounts[i].Array[j] = Mathf.FloorToInt(spawnTroopTypeManpower / spawnTroopManpowerCost);
				}
			}
			// For each side, damage is rolled between that side's bombardment min and max
			// properties and split over its troop types by spawn weight. Kills per type are
			// floor(share / (max health × multiplier)), capped at the troop count: 50 damage with
			// share 0.5 against health 10 and multiplier 1 kills 2.
			this.BattleReport.OpponentBombardmentDamageDealt = new float[opponentNames.Length];
			for (int i = 0; i < opponentNames.Length; i++)
			{
				string bombardedOpponentKey = opponentNames[i];
				Empire empire = opponentEmpires[i];
				// With two opponents this is the other side, so the damage is recorded as dealt by
				// the bombarding opponent.
				int opponentIndex = opponentNames.Length - 1 - i;
				float bombardedMaxHealthMultiplier = this.GetColonizedStarSystemOpponentPropertyValue(colonizedStarSystem, SimulationProperties.StarSystem.GroundBattleOpponentTroopsMaxHealthMultiplier, bombardedOpponentKey);
				this.BattleReport.OpponentTroopTypeBombardmentCasualties[i].Array = new int[troopTypeNames.Length];
				float min = this.GetColonizedStarSystemOpponentPropertyValue(colonizedStarSystem, SimulationProperties.StarSystem.GroundBattleBombardmentOpponentDamagesMin, bombardedOpponentKey);
				float max = this.GetColonizedStarSystemOpponentPropertyValue(colonizedStarSystem, SimulationProperties.StarSystem.GroundBattleBombardmentOpponentDamagesMax, bombardedOpponentKey);
				float bombardmentDamage = this.RandomRange(min, max, random);
				this.BattleReport.OpponentBombardmentDamageDealt[opponentIndex] = bombardmentDamage;
				for (int k = 0; k < troopTypeNames.Length; k++)
				{
					string bombardedTroopTypeKey = troopTypeNames[k];
					float bombardedWeightShare = this.SpawnReport.OpponentTroopTypeWeights[i][k] / this.SpawnReport.OpponentTroopTypeTotalWeight[i];
					float bombardmentTroopTypeDamage = bombardmentDamage * bombardedWeightShare;
					float bombardedTroopMaxHealth = this.GetEmpireTroopTypePropertyValue(empire, SimulationProperties.Empire.TroopTypeMaxHealth, bombardedTroopTypeKey);
					bombardedTroopMaxHealth *= bombardedMaxHealthMultiplier;
					int bombardmentKilledCount = Mathf.FloorToInt(bombardmentTroopTypeDamage / bombardedTroopMaxHealth);
					int bombardedTroopCount = this.BattleReport.OpponentTroopTypeInitCounts[i].Array[k];
					this.BattleReport.OpponentTroopTypeBombardmentCasualties[i].Array[k] = Mathf.Min(bombardmentKilledCount, bombardedTroopCount);
				}
			}
			// The balance is the attacker's weighted initial manpower times each type's count
			// bonus, minus the defender's initial manpower after conversion: 100 attacker manpower
			// at bonus 1 against 60 defenders gives 40.
			float defenderManpower = this.BattleReport.OpponentInitManPowers[defenderIndex];
			float improvementDestructionBalance = -defenderManpower;
			for (int k = 0; k < troopTypeNames.Length; k++)
			{
				string improvementCountTroopTypeKey = troopTypeNames[k];
				float improvementDestructionCountBonus = this.GetEmpireTroopTypePropertyValue(opponentEmpires[attackerIndex], SimulationProperties.Empire.TroopTypeImprovementDestructionCountBonus, improvementCountTroopTypeKey);
				float improvementWeightShare = this.SpawnReport.OpponentTroopTypeWeights[attackerIndex][k] / this.SpawnReport.OpponentTroopTypeTotalWeight[attackerIndex];
				float improvementTroopTypeManpower = this.BattleReport.OpponentInitManPowers[attackerIndex] * improvementWeightShare;
				improvementDestructionBalance += improvementTroopTypeManpower * improvementDestructionCountBonus;
			}
			// Sum of both sides' limits, used to scale the balance in both attempt counts.
			float totalManpowerLimit = 0f;
			for (int l = 0; l < GroundBattle.OpponentCount; l++)
			{
				totalManpowerLimit += this.BattleReport.OpponentManPowerLimits[l];
			}
			float improvementDestructionProbability = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleBombardmentImprovementDestructionProbability);
			float improvementDestructionCountMultiplier = this.AttackerDisplayedEmpire.GetPropertyValue(SimulationProperties.Empire.ImprovementDestructionCountMultiplier);
			// Attempt count = round(base + multiplier * balance / sum of both limits). Example:
			// base 0.2, multiplier 1, balance 40, limits 100 gives round(0.6) = 1. improvementDestructionProbability is then
			// reused as the per-attempt success probability.
			int improvementDestructionAttemptCount = (int)Math.Round((double)(improvementDestructionProbability + improvementDestructionCountMultiplier * improvementDestructionBalance / totalManpowerLimit));
			// The chance is then raised by each type's bonus for every attacker troop beyond the
			// attempt count: 7 troops, 1 attempt and a bonus of 0.05 add 0.3.
			for (int k = 0; k < troopTypeNames.Length; k++)
			{
				string improvementProbabilityTroopTypeKey = troopTypeNames[k];
				float improvementDestructionProbabilityBonus = this.GetEmpireTroopTypePropertyValue(opponentEmpires[attackerIndex], SimulationProperties.Empire.TroopTypeImprovementDestructionProbabilityBonus, improvementProbabilityTroopTypeKey);
				int improvementTroopCount = this.BattleReport.OpponentTroopTypeInitCounts[attackerIndex].Array[k];
				improvementDestructionProbability += (float)Math.Max(0, improvementTroopCount - improvementDestructionAttemptCount) * improvementDestructionProbabilityBonus;
			}
			// Each attempt rolls between 0 and 1 and succeeds at or below the chance; a success
			// removes a random improvement from the candidate list, so none is destroyed twice,
			// and the loop stops once no candidates remain.
			for (int i = 0; i < improvementDestructionAttemptCount; i++)
			{
				if (destructibleImprovementsOnSystem.Count > 0)
				{
					float improvementRoll = this.RandomRange(0f, 1f, random);
					if (improvementRoll <= improvementDestructionProbability)
					{
						int index = random.Next(0, destructibleImprovementsOnSystem.Count);
						ColonizedStarSystem.ImprovementWithProductionCost improvementWithProductionCost = destructibleImprovementsOnSystem[index];
						destructibleImprovementsOnSystem.Remove(improvementWithProductionCost);
						this.BattleReport.BombardmentDestroyedImprovementsGUID.Add(improvementWithProductionCost.Improvement.GUID);
						this.BattleReport.BombardmentDestroyedImprovementsName.Add(improvementWithProductionCost.ImprovementDefinitionName);
						destroyedImprovementCount++;
					}
				}
				else
				{
					break;
				}
			}
			// Same balance as for improvements, using the population count bonuses.
			float populationDestructionBalance = -defenderManpower;
			for (int k = 0; k < troopTypeNames.Length; k++)
			{
				string populationCountTroopTypeKey = troopTypeNames[k];
				float populationDestructionCountBonus = this.GetEmpireTroopTypePropertyValue(opponentEmpires[attackerIndex], SimulationProperties.Empire.TroopTypePopulationDestructionCountBonus, populationCountTroopTypeKey);
				float populationWeightShare = this.SpawnReport.OpponentTroopTypeWeights[attackerIndex][k] / this.SpawnReport.OpponentTroopTypeTotalWeight[attackerIndex];
				float populationTroopTypeManpower = this.BattleReport.OpponentInitManPowers[attackerIndex] * populationWeightShare;
				populationDestructionBalance += populationTroopTypeManpower * populationDestructionCountBonus;
			}
			float populationDestructionProbability = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.GroundBattleBombardmentPopulationDestructionProbability);
			float populationDestructionCountMultiplier = this.AttackerDisplayedEmpire.GetPropertyValue(SimulationProperties.Empire.PopulationDestructionCountMultiplier);
			// Same formula as for improvements, using the population multipliers. populationDestructionProbability then
			// becomes the per-attempt kill probability.
			int populationDestructionAttemptCount = (int)Math.Round((double)(populationDestructionProbability + populationDestructionCountMultiplier * populationDestructionBalance / totalManpowerLimit));
			// Raises the per-attempt chance by each type's bonus for every attacker troop beyond
			// the attempt count, as for improvements.
			for (int k = 0; k < troopTypeNames.Length; k++)
			{
				string populationProbabilityTroopTypeKey = troopTypeNames[k];
				float populationDestructionProbabilityBonus = this.GetEmpireTroopTypePropertyValue(opponentEmpires[attackerIndex], SimulationProperties.Empire.TroopTypePopulationDestructionProbabilityBonus, populationProbabilityTroopTypeKey);
				int populationTroopCount = this.BattleReport.OpponentTroopTypeInitCounts[attackerIndex].Array[k];
				populationDestructionProbability += (float)Math.Max(0, populationTroopCount - populationDestructionAttemptCount) * populationDestructionProbabilityBonus;
			}
			// Each success moves one unit from the front of list into
			// BombardmentDestroyedPopulations; the loop stops once no vulnerable unit is left, so
			// conversions and kills together never exceed the vulnerable population.
			for (int i = 0; i < populationDestructionAttemptCount; i++)
			{
				if (vulnerablePopulationCount > 0)
				{
					float populationRoll = this.RandomRange(0f, 1f, random);
					if (populationRoll <= populationDestructionProbability)
					{
						this.TransferPopulation(ref list, ref this.BattleReport.BombardmentDestroyedPopulations, 1);
						destroyedPopulationCount++;
						vulnerablePopulationCount--;
					}
				}
				else
				{
					break;
				}
			}
			// Destruction counts are written to the system and refreshed, and
			// ClearDefenderColonizedStarSystem sets them back to zero.
			colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleDestroyedImprovementCount, (float)destroyedImprovementCount);
			colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleDestroyedPopulationCount, (float)destroyedPopulationCount);
			colonizedStarSystem.Refresh(true);
			// Round 0 starts from the spawned counts minus bombardment casualties, which cannot go
			// below zero because casualties were capped at the counts.
			this.BattleReport.Rounds[0].OpponentTroopTypeInitCounts = new GroundBattleBattleReportUnitCounts[opponentNames.Length];
			for (int i = 0; i < opponentNames.Length; i++)
			{
				this.BattleReport.Rounds[0].OpponentTroopTypeInitCounts[i].Array = new int[troopTypeNames.Length];
				for (int j = 0; j < troopTypeNames.Length; j++)
				{
					this.BattleReport.Rounds[0].OpponentTroopTypeInitCounts[i].Array[j] = this.BattleReport.OpponentTroopTypeInitCounts[i].Array[j] - this.BattleReport.OpponentTroopTypeBombardmentCasualties[i].Array[j];
				}
			}
			// In each round every side damages every other side. A troop type's damage is one roll
			// between its min and max times the side's multiplier and troop count, split over the
			// target's types by spawn weight and scaled by the type-against-type multiplier: roll
			// 4, multiplier 1 and 5 troops give 20; a share of 0.25 gives 5 base, and a multiplier
			// of 1.5 records 7.5, adding 5 to total and 2.5 to bonus damage.
			for (int m = 0; m < this.BattleReport.RoundsCount; m++)
			{
				this.BattleReport.Rounds[m].OpponentTroopTypeInflictedDamages = new GroundBattleBattleReportUnitToUnitDamages[opponentNames.Length];
				// receivedDamages[target][troopType] accumulates the damage each side receives during this
				// round from every other side.
				float[][] receivedDamages = new float[opponentNames.Length][];
				for (int i = 0; i < opponentNames.Length; i++)
				{
					Empire attackingEmpire = opponentEmpires[i];
					float damageMultiplier = colonizedStarSystem.GetPropertyValue((StaticString)string.Format(SimulationProperties.StarSystem.GroundBattleOpponentTroopsDamageMultiplier, opponentNames[i]));
					this.BattleReport.Rounds[m].OpponentTroopTypeInflictedDamages[i].Array = new GroundBattleBattleReportUnitDamages[troopTypeNames.Length];
					for (int n = 0; n < opponentNames.Length; n++)
					{
						if (n != i)
						{
							if (receivedDamages[n] == null)
							{
								receivedDamages[n] = new float[troopTypeNames.Length];
							}
							for (int k = 0; k < troopTypeNames.Length; k++)
							{
								// Allocated before the troop check, so a type with no troops still
								// reports a row of zero damage.
								this.BattleReport.Rounds[m].OpponentTroopTypeInflictedDamages[i].Array[k].Array = new float[troopTypeNames.Length];
								string attackerTroopTypeKey = troopTypeNames[k];
								int attackerTroopCount = this.BattleReport.Rounds[m].OpponentTroopTypeInitCounts[i].Array[k];
								// Empty troop types deal no damage and consume no random roll.
								if (attackerTroopCount <= 0)
								{
									continue;
								}
								float minDamage = this.GetEmpireTroopTypePropertyValue(attackingEmpire, SimulationProperties.Empire.TroopTypeMinDamages, attackerTroopTypeKey);
								float maxDamage = this.GetEmpireTroopTypePropertyValue(attackingEmpire, SimulationProperties.Empire.TroopTypeMaxDamages, attackerTroopTypeKey);
								float combatTroopTypeDamage = this.RandomRange(minDamage, maxDamage, random) * damageMultiplier;
								combatTroopTypeDamage *= attackerTroopCount;
								for (int targetTroopTypeIndex = 0; targetTroopTypeIndex < troopTypeNames.Length; targetTroopTypeIndex++)
								{
									string targetTroopTypeKey = troopTypeNames[targetTroopTypeIndex];
									// The split follows spawn weights, not current survivors, so
									// damage aimed at a type already wiped out is absorbed without
									// effect.
									float targetWeightShare = this.SpawnReport.OpponentTroopTypeWeights[n][targetTroopTypeIndex] / this.SpawnReport.OpponentTroopTypeTotalWeight[n];
									if (targetWeightShare <= float.Epsilon)
									{
										continue;
									}
									float baseDamage = combatTroopTypeDamage * targetWeightShare;
									float multipliedDamage = baseDamage * this.GetEmpireTroopTypePropertyValue(attackingEmpire, SimulationProperties.Empire.TroopTypeDamagesMultiplierAgainstTroopType, attackerTroopTypeKey, targetTroopTypeKey);
									this.BattleReport.Rounds[m].OpponentTroopTypeInflictedDamages[i].Array[k].Array[targetTroopTypeIndex] = multipliedDamage;
									receivedDamages[n][targetTroopTypeIndex] += multipliedDamage;
									this.BattleReport.OpponentTotalTroopDamage[i][k] += baseDamage;
									this.BattleReport.OpponentTotalTroopBonusDamage[i][k] += multipliedDamage - baseDamage;
								}
							}
						}
					}
				}
				this.BattleReport.Rounds[m].OpponentTroopTypeFinalCounts = new GroundBattleBattleReportUnitCounts[opponentNames.Length];
				if (m < this.BattleReport.RoundsCount - 1)
				{
					this.BattleReport.Rounds[m + 1].OpponentTroopTypeInitCounts = new GroundBattleBattleReportUnitCounts[opponentNames.Length];
				}
				for (int i = 0; i < opponentNames.Length; i++)
				{
					string opponentKey = opponentNames[i];
					Empire receivingEmpire = opponentEmpires[i];
					float maxHealthMultiplier = this.GetColonizedStarSystemOpponentPropertyValue(colonizedStarSystem, SimulationProperties.StarSystem.GroundBattleOpponentTroopsMaxHealthMultiplier, opponentKey);
					// Reset every round, so after the loop it holds the surviving manpower of the
					// last round fought.
					this.BattleReport.OpponentFinalManPowers[i] = 0f;
					this.BattleReport.Rounds[m].OpponentTroopTypeFinalCounts[i].Array = new int[troopTypeNames.Length];
					if (m < this.BattleReport.RoundsCount - 1)
					{
						this.BattleReport.Rounds[m + 1].OpponentTroopTypeInitCounts[i].Array = new int[troopTypeNames.Length];
					}
					for (int k = 0; k < troopTypeNames.Length; k++)
					{
						string troopTypeKey = troopTypeNames[k];
						// Kills are floor(damage / (max health × multiplier)) and survivors cannot
						// go below zero: 25 damage against health 10 kills 2 of 7, leaving 5 worth
						// 50 at cost 10. Damage short of a whole troop's health is not carried
						// into the next round.
						if (receivedDamages[i][k] > 0f)
						{
							float troopMaxHealth = this.GetEmpireTroopTypePropertyValue(receivingEmpire, SimulationProperties.Empire.TroopTypeMaxHealth, troopTypeKey);
							troopMaxHealth *= maxHealthMultiplier;
							int killedCount = Mathf.FloorToInt(receivedDamages[i][k] / troopMaxHealth);
							this.BattleReport.Rounds[m].OpponentTroopTypeFinalCounts[i].Array[k] = Mathf.Max(0, this.BattleReport.Rounds[m].OpponentTroopTypeInitCounts[i].Array[k] - killedCount);
							float survivorManpowerCost = this.GetEmpireTroopTypePropertyValue(receivingEmpire, SimulationProperties.Empire.TroopTypeManpowerCost, troopTypeKey);
							this.BattleReport.OpponentFinalManPowers[i] += (float)this.BattleReport.Rounds[m].OpponentTroopTypeFinalCounts[i].Array[k] * survivorManpowerCost;
						}
						else
						{
							// An undamaged type keeps all its troops and their full manpower
							// value.
							float untouchedTroopManpowerCost = this.GetEmpireTroopTypePropertyValue(receivingEmpire, SimulationProperties.Empire.TroopTypeManpowerCost, troopTypeKey);
							this.BattleReport.Rounds[m].OpponentTroopTypeFinalCounts[i].Array[k] = this.BattleReport.Rounds[m].OpponentTroopTypeInitCounts[i].Array[k];
							this.BattleReport.OpponentFinalManPowers[i] += (float)this.BattleReport.Rounds[m].OpponentTroopTypeInitCounts[i].Array[k] * untouchedTroopManpowerCost;
						}
						if (m < this.BattleReport.RoundsCount - 1)
						{
							// Survivors of this round are the next round's starting forces.
							this.BattleReport.Rounds[m + 1].OpponentTroopTypeInitCounts[i].Array[k] = this.BattleReport.Rounds[m].OpponentTroopTypeFinalCounts[i].Array[k];
						}
					}
				}
				// A side with no manpower left ends the fighting, and RoundsCount is shortened so
				// the report and the next spawn report only see rounds that took place.
				if (this.BattleReport.DefenderSurrendered || this.BattleReport.OpponentFinalManPowers[0] <= 0f || this.BattleReport.OpponentFinalManPowers[1] <= 0f)
				{
					this.BattleReport.RoundsCount = m + 1;
					break;
				}
			}
		}
		// Moves each side's losses into the committed manpower. The defender first hands back
		// temporary conversion manpower if its final manpower covers it; otherwise those units
		// become permanent. Remaining loss is taken from population manpower, then from fleet
		// manpower. Example: a defender with 100 initial and 30 population manpower, 10 of it
		// temporary, ending at 40 drops to 30 final, a loss of 70: 30 comes from population, 40
		// from the fleet.
		for (int i = 0; i < opponentNames.Length; i++)
		{
			float initManpower = this.BattleReport.OpponentInitManPowers[i];
			float finalManpower = this.BattleReport.OpponentFinalManPowers[i];
			float manpowerLoss = initManpower - finalManpower;
			if (i == defenderIndex)
			{
				if (finalManpower >= temporaryConversionManpower)
				{
					this.BattleReport.OpponentFinalManPowers[i] -= temporaryConversionManpower;
					manpowerLoss += temporaryConversionManpower;
				}
				else
				{
					this.BattleReport.PermanentlyConvertedPopulations.AddRange(this.BattleReport.TemporaryConvertedPopulations);
					this.BattleReport.TemporaryConvertedPopulations.Clear();
				}
				float populationManpowerLoss = Math.Min(this.BattleReport.OpponentInitPopulationManPowers[defenderIndex], manpowerLoss);
				this.BattleReport.OpponentFinalPopulationManPowers[defenderIndex] = this.BattleReport.OpponentInitPopulationManPowers[defenderIndex] - populationManpowerLoss;
				manpowerLoss -= populationManpowerLoss;
			}
			// Only the defender's final population value is written, so the attacker's population
			// entry here becomes zero.
			this.opponentPopulationManpower[i] = this.BattleReport.OpponentFinalPopulationManPowers[i];
			this.BattleReport.OpponentInitFleetManPowers[i] = this.opponentFleetManpower[i];
			// Fleet losses cannot exceed the fleet manpower committed at the start of the turn.
			float fleetManpowerLoss = Math.Min(this.BattleReport.OpponentInitFleetManPowers[i], manpowerLoss);
			this.BattleReport.OpponentFinalFleetManPowers[i] = this.BattleReport.OpponentInitFleetManPowers[i] - fleetManpowerLoss;
			this.opponentFleetManpower[i] = this.BattleReport.OpponentFinalFleetManPowers[i];
			// The committed total drops by the turn's loss, including any temporary manpower
			// handed back.
			this.opponentTotalManpower[i] -= this.BattleReport.OpponentInitManPowers[i] - this.BattleReport.OpponentFinalManPowers[i];
			this.BattleReport.OpponentTotalManPowers[i] = this.opponentTotalManpower[i];
		}
		// Recomputed from the report for both branches, so the surrender branch's IsFinished flag
		// is replaced here too.
		GroundBattleState stateFromReport = this.BattleReport.GetStateFromReport();
		this.BattleReport.IsFinished = (stateFromReport != GroundBattleState.Ongoing);
		IDatabase<WarPointsRewardDefinition> warPointsRewardDatabase = Databases.GetDatabase<WarPointsRewardDefinition>(false);
		WarPointsRewardDefinition roundWonRewardDefinition = null;
		// Without the round-won definition the method stops here: the report is complete but
		// carries no war points, capture reward or pirate loot.
		if (!warPointsRewardDatabase.TryGetValue(ServerGroundBattle.RoundWonWarPointsRewardDefinitionName, out roundWonRewardDefinition))
		{
			Game.LogError("Could not retrieve WarPointsRewardDefinition '{0}'", new object[]
			{
				ServerGroundBattle.RoundWonWarPointsRewardDefinitionName
			});
			return;
		}
		// Minor, major and decisive victories pay the round-won reward at status 1, 2 and 3; any
		// other result adds nothing. Each side is rated on its own.
		switch (this.BattleReport.GetOpponentResult(GroundBattleOpponent.Attacker))
		{
		case GroundBattleResult.MinorVictory:
			this.BattleReport.AttackerWarPointReward += roundWonRewardDefinition.ComputeValue(new object[]
			{
				"RoundVictoryStatus",
				1
			});
			break;
		case GroundBattleResult.MajorVictory:
			this.BattleReport.AttackerWarPointReward += roundWonRewardDefinition.ComputeValue(new object[]
			{
				"RoundVictoryStatus",
				2
			});
			break;
		case GroundBattleResult.DecisiveVictory:
			this.BattleReport.AttackerWarPointReward += roundWonRewardDefinition.ComputeValue(new object[]
			{
				"RoundVictoryStatus",
				3
			});
			break;
		}
		switch (this.BattleReport.GetOpponentResult(GroundBattleOpponent.Defender))
		{
		case GroundBattleResult.MinorVictory:
			this.BattleReport.DefenderWarPointReward += roundWonRewardDefinition.ComputeValue(new object[]
			{
				"RoundVictoryStatus",
				1
			});
			break;
		case GroundBattleResult.MajorVictory:
			this.BattleReport.DefenderWarPointReward += roundWonRewardDefinition.ComputeValue(new object[]
			{
				"RoundVictoryStatus",
				2
			});
			break;
		case GroundBattleResult.DecisiveVictory:
			this.BattleReport.DefenderWarPointReward += roundWonRewardDefinition.ComputeValue(new object[]
			{
				"RoundVictoryStatus",
				3
			});
			break;
		}
		// Capturing a system pays a capture reward only between two major empires, using the
		// home-system definition when the system is its owner's home; negative values are clamped
		// to zero.
		if (stateFromReport == GroundBattleState.AttackerVictory)
		{
			if (this.AttackerDisplayedEmpire is MajorEmpire && this.DefenderEmpire is MajorEmpire)
			{
				StaticString name = (colonizedStarSystem.IsHomeSystemOfCurrentOwner ? ServerGroundBattle.HomeSystemCapturedWarPointsRewardDefinitionName : ServerGroundBattle.SystemCapturedWarPointsRewardDefinitionName);
				WarPointsRewardDefinition captureRewardDefinition = null;
				if (warPointsRewardDatabase.TryGetValue(name, out captureRewardDefinition))
				{
					this.BattleReport.AttackerWarPointReward += Math.Max(0f, captureRewardDefinition.ComputeValue(new object[]
					{
						"ColonizedStarSystem",
						colonizedStarSystem.SimulationObject
					}));
				}
			}
			// A captured pirate lair also rolls loot for the real attacker when the current power
			// level has a droplist.
			if (colonizedStarSystem is PirateLair)
			{
				IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
				Game.AssertNotNull(piratesManagementService);
				Game.AssertNotNull(piratesManagementService.PowerLevel);
				if (piratesManagementService.PowerLevel.Droplist != null)
				{
					Dictionary<StaticString, float> loot = piratesManagementService.PowerLevel.Droplist.GetLoot((PirateLair)colonizedStarSystem, this.AttackerEmpire);
					this.BattleReport.AttackerLoot = loot;
				}
			}
		}
	}
	/// <summary>
	/// Sets every base value ComputeBattleReport wrote back to zero and strips both strategy
	/// descriptor types; nothing happens if the system no longer exists.
	/// </summary>
	public void ClearDefenderColonizedStarSystem()
	{
		ColonizedStarSystem colonizedStarSystem = this.TryRetrieveDefenderSystem();
		if (colonizedStarSystem != null)
		{
			colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleDestroyedImprovementCount, 0f);
			colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleDestroyedPopulationCount, 0f);
			colonizedStarSystem.RemoveDescriptorByType(GroundBattle.AttackerStrategyDescriptorType);
			colonizedStarSystem.RemoveDescriptorByType(GroundBattle.DefenderStrategyDescriptorType);
			colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromEmpire, 0f);
			colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromFleets, 0f);
			colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerManpowerLimitFromGhosts, 0f);
			colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleDefenderManpowerLimitFromGhosts, 0f);
			colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.GroundBattleAttackerOwnership, 0f);
			colonizedStarSystem.Refresh(false);
		}
	}
	/// <summary>
	/// Logs the GUID and delegates to Dispose(true), which returns early on a second call.
	/// </summary>
	public void Dispose()
	{
		Game.Log("Disposing #{0} ServerGroundBattle", new object[]
		{
			this.GUID
		});
		this.Dispose(true);
	}
	/// <summary>
	/// Needs the state machine, so it must not be called after Dispose has nulled it; a battle
	/// counts as finished only in the Finished state, not while in Finish.
	/// </summary>
	public bool IsFinished()
	{
		return this.finiteStateMachine.CurrentState != null && this.finiteStateMachine.CurrentState.GetType() == typeof(ServerGroundBattleState_Finished);
	}
	/// <summary>
	/// Goes through Finish, so a battle already in Finish or Finished keeps its own outcome.
	/// </summary>
	public void StandBy()
	{
		this.Finish(GroundBattleState.Standy);
	}
	/// <summary>
	/// Unregisters before disposing; returns true only when the battle was finished and removed.
	/// </summary>
	public bool RemoveIfFinished()
	{
		if(!this.IsFinished())
			return false;
		IServerGroundBattleRepositoryService service = Services.GetService<IServerGroundBattleRepositoryService>();
		Game.AssertNotNull(service);
		service.Unregister(this);
		Dispose();
		return true;
	}
	/// <summary>
	/// Orders go through the player controller registered as "server". With catchError the ticket
	/// callback logs any result other than Processed; without it no result is observed.
	/// </summary>
	public void PostOrder(Cyrotor.Unity.Game.Orders.Order order, bool catchError = true)
	{
		var repoControl = (IPlayerControllerRepositoryControl)Services.GetService<IPlayerControllerRepositoryService>();
		PlayerController playerController = repoControl.GetPlayerControllerById("server");
		if(!catchError)
		{
			playerController.PostOrder(order);
		}
		else
		{
			Ticket ticket;
			playerController.PostOrder(order, out ticket, this.OnOrderTicketRaised);
		}
	}
	/// <summary>
	/// Sends the current battle report, so it is meant to follow ComputeBattleReport.
	/// </summary>
	public void PostReportOrder()
	{
		OrderGroundBattleReport order = new OrderGroundBattleReport(this.GUID, this.BattleReport);
		this.PostOrder(order, true);
	}
	/// <summary>
	/// Sends the current spawn report, so it is meant to follow ComputeSpawnReport.
	/// </summary>
	public void PostSetupOrder()
	{
		OrderGroundBattleSetup order = new OrderGroundBattleSetup(this.GUID, this.SpawnReport);
		this.PostOrder(order, true);
	}
    public void PostUpdateReplayOrder()
    {
	    OrderUpdateGroundBattleReplayEmpire order = new OrderUpdateGroundBattleReplayEmpire(this.GUID);
	    this.PostOrder(order, true);
    }
	/// <summary>
	/// Passes the parameters on to the target state; OnReplayRefused uses this to skip the guard in
	/// Finish.
	/// </summary>
	public void PostStateChange(Type type, params object[] parameters)
	{
		this.finiteStateMachine.PostStateChange(type, parameters);
	}
	/// <summary>
	/// Accepts the first non-empty choice per turn from a battle that is not finished; later calls
	/// fail until ComputeSpawnReport clears the flag. An empty name is logged and rejected even
	/// after a valid choice.
	/// </summary>
	public bool SetAttackerStrategy(StaticString attackerStrategyName)
	{
		if (StaticString.IsNullOrEmpty(attackerStrategyName))
		{
			Game.LogError("Trying to set the AttackerStrategy of ServerGroundBattle#{0} to an invalid value.", new object[]
			{
				this.GUID
			});
			return false;
		}
		if (this.IsFinished())
		{
			return false;
		}
		if (this.IsAttackerStrategySelected)
		{
			return false;
		}
		this.IsAttackerStrategySelected = true;
		this.AttackerStrategyName = attackerStrategyName;
		return true;
	}
	/// <summary>
	/// Same rules as SetAttackerStrategy, for the defender's flag and name.
	/// </summary>
	public bool SetDefenderStrategy(StaticString defenderStrategyName)
	{
		if (StaticString.IsNullOrEmpty(defenderStrategyName))
		{
			Game.LogError("Trying to set the DefenderStrategy of ServerGroundBattle#{0} to an invalid value.", new object[]
			{
				this.GUID
			});
			return false;
		}
		if (this.IsFinished())
		{
			return false;
		}
		if (this.IsDefenderStrategySelected)
		{
			return false;
		}
		this.IsDefenderStrategySelected = true;
		this.DefenderStrategyName = defenderStrategyName;
		return true;
	}
	/// <summary>
	/// Does nothing before Load has built the state machine or after Dispose.
	/// </summary>
	public void Update()
	{
		if (this.disposed)
		{
			return;
		}
		if (this.finiteStateMachine != null)
		{
			this.finiteStateMachine.Update();
		}
	}
	/// <summary>
	/// Only pirate defenders are handled here: the invasion effect descriptor names of both chosen
	/// strategies are split by the side each effect targets and sent with a capture order through
	/// the defender's server controller. A strategy missing from the database is logged and skipped
	/// while the other is still used.
	/// </summary>
	public void OnAttackerVictory()
	{
		ColonizedStarSystem colonizedStarSystem = this.TryRetrieveDefenderSystem();
		if (colonizedStarSystem != null)
		{
			if (this.DefenderEmpire is PirateEmpire)
			{
				List<StaticString> attackerSystemDescriptors = new List<StaticString>();
				List<StaticString> defenderSystemDescriptors = new List<StaticString>();
				IDatabase<GroundBattleStrategyDefinition> database = Databases.GetDatabase<GroundBattleStrategyDefinition>(false);
				Game.AssertNotNull(database);
				StaticString[] strategyNames = new StaticString[]
				{
					this.AttackerStrategyName,
					this.DefenderStrategyName
				};
				for (int i = 0; i < strategyNames.Length; i++)
				{
					GroundBattleStrategyDefinition groundBattleStrategyDefinition;
					if (!database.TryGetValue(strategyNames[i], out groundBattleStrategyDefinition))
					{
						Game.LogError("Could not retrieve GroundBattleStrategyDefinition '{0}'", new object[]
						{
							strategyNames[i]
						});
					}
					else
					{
						for (int j = 0; j < groundBattleStrategyDefinition.InvasionEffects.Length; j++)
						{
							GroundBattleStrategyDefinition.InvasionEffect invasionEffect = groundBattleStrategyDefinition.InvasionEffects[j];
							for (int k = 0; k < invasionEffect.EffectDescriptors.Length; k++)
							{
								if (invasionEffect.Opponent == GroundBattleOpponent.Attacker)
								{
									attackerSystemDescriptors.Add(invasionEffect.EffectDescriptors[k].Name);
								}
								else
								{
									defenderSystemDescriptors.Add(invasionEffect.EffectDescriptors[k].Name);
								}
							}
						}
					}
				}
				Order order = new OrderCaptureStarSystemWithGroundBattle(this.DefenderEmpire.Index, colonizedStarSystem, this.AttackerEmpire, this.AttackerDisplayedEmpire, attackerSystemDescriptors.ToArray(), defenderSystemDescriptors.ToArray());
				this.DefenderEmpire.PlayerControllers.Server.PostOrder(order);
			}
		}
		else
		{
			Game.LogError("Ground Battle #{0}: failed to retrieve defender star system #{1}", new object[]
			{
				this.GUID,
				this.DefenderColonizedStarSystemGUID
			});
		}
	}
	public void OnDefenderVictory()
	{
	}
	/// <summary>
	/// Starts a fresh battle under a new GUID with the same defender system, attacking fleet and
	/// strategies, posted through the real attacker's server controller, then unregisters and
	/// disposes this one. The order is built first because Dispose nulls AttackerEmpire.
	/// </summary>
	public void OnReplayAccepted()
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		GameEntityGUID guid = service.GenerateGUID();
		OrderCreateGroundBattle order = new OrderCreateGroundBattle(guid, this.TryRetrieveDefenderSystem(), this.AttackerFleetGUID, this.AttackerStrategyName, this.DefenderStrategyName);
		this.AttackerEmpire.PlayerControllers.Server.PostOrder(order);

		IServerGroundBattleRepositoryService serverGroundBattleRepositoryService = Services.GetService<IServerGroundBattleRepositoryService>();
		Game.AssertNotNull(serverGroundBattleRepositoryService);
		serverGroundBattleRepositoryService.Unregister(this);
		this.Dispose();
	}
    /// <summary>
    /// A finished report ends the battle with the outcome read from the report; otherwise the
    /// battle waits for the next turn. Both go straight to PostStateChange, without Finish's guard.
    /// </summary>
    public void OnReplayRefused()
    {
	    if (this.BattleReport != null && this.BattleReport.IsFinished)
	    {
		    var status = this.BattleReport.GetStateFromReport();
		    this.PostStateChange(typeof(ServerGroundBattleState_Finish), status);
	    }
	    else
	    {
		    this.PostStateChange(typeof(ServerGroundBattleState_WaitForNextTurn));
	    }
    }
	/// <summary>
	/// Looks the system up on each call with a freshly fetched service, so it works before Load and
	/// after Dispose; returns null once the system has been removed.
	/// </summary>
	public ColonizedStarSystem TryRetrieveDefenderSystem()
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		ColonizedStarSystem result = null;
		if (gameEntityRepositoryService.TryGetValue<ColonizedStarSystem>(this.DefenderColonizedStarSystemGUID, out result))
		{
			return result;
		}
		return null;
	}
	/// <summary>
	/// Posts nothing while the machine is already in Finish or Finished, so a battle in either
	/// state keeps its outcome; with no current state it posts.
	/// </summary>
	private void Finish(GroundBattleState state)
	{
		if (this.finiteStateMachine.CurrentState == null || (this.finiteStateMachine.CurrentState.GetType() != typeof(ServerGroundBattleState_Finish) && this.finiteStateMachine.CurrentState.GetType() != typeof(ServerGroundBattleState_Finished)))
		{
			this.finiteStateMachine.PostStateChange(typeof(ServerGroundBattleState_Finish), new object[]
			{
				state
			});
		}
	}
	/// <summary>
	/// Does its work once; a call with disposing false changes nothing and leaves the battle
	/// undisposed. Handlers are detached before the references they were attached through are
	/// nulled.
	/// </summary>
	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			if (this.gameEntityRepositoryService != null)
			{
				this.gameEntityRepositoryService.GameEntityRepositoryChange -= this.GameEntityRepositoryService_GameEntityRepositoryChange;
				this.gameEntityRepositoryService = null;
			}
			if (this.eventService != null)
			{
				this.eventService.EventRaised -= this.EventService_EventRaised;
				this.eventService = null;
			}
			if (this.defenderColonizedStarSystem != null)
			{
				this.defenderColonizedStarSystem.OnStarSystemStateChanged -= this.DefenderColonizedStarSystem_OnStarSystemStateChanged;
				this.defenderColonizedStarSystem = null;
			}
			// Must run before AttackerDisplayedEmpire is nulled just below, since the agency is
			// reached through it.
			if(this.AttackerDisplayedEmpire != null)
			{
				DepartmentOfForeignAffairs agency = this.AttackerDisplayedEmpire.GetAgency<DepartmentOfForeignAffairs>();
				if(agency != null) {
					agency.DiplomaticRelationStateChange -= this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
				}
			}
			this.AttackerEmpire = null;
			this.AttackerDisplayedEmpire = null;
			this.DefenderEmpire = null;
			this.DefenderNode = null;
			if (this.finiteStateMachine != null)
			{
				this.finiteStateMachine.Clear();
				this.finiteStateMachine = null;
			}
			this.disposed = true;
		}
	}

	/// <summary>
	/// The property name is a format template whose placeholder takes an opponent name such as
	/// "Attacker".
	/// </summary>
	private float GetColonizedStarSystemOpponentPropertyValue(ColonizedStarSystem colonizedStarSystem, StaticString propertyName, string opponentName)
	{
		return colonizedStarSystem.GetPropertyValue((StaticString)string.Format(propertyName, opponentName));
	}
	/// <summary>
	/// Same template scheme, with one troop type name in the placeholder.
	/// </summary>
	private float GetEmpireTroopTypePropertyValue(Empire opponentEmpire, StaticString propertyName, string troopTypeName)
	{
		return opponentEmpire.GetPropertyValue((StaticString)string.Format(propertyName, troopTypeName));
	}
	/// <summary>
	/// Two placeholders: the attacking troop type first, then the target troop type.
	/// </summary>
	private float GetEmpireTroopTypePropertyValue(Empire opponentEmpire, StaticString propertyName, string troopType1Name, string troopType2Name)
	{
		return opponentEmpire.GetPropertyValue((StaticString)string.Format(propertyName, troopType1Name, troopType2Name));
	}
	/// <summary>
	/// Only logs; the battle keeps running after an order that was not processed.
	/// </summary>
	private void OnOrderTicketRaised(object sender, TicketRaisedEventArgs e)
	{
		if (e.Result != PostOrderResponse.Processed)
		{
			Game.LogError("An error has been raised by the ground battle. The process is aborted. {0}", new object[]
			{
				e.Result
			});
		}
	}
	/// <summary>
	/// Removal of the defender system from the repository aborts the battle.
	/// </summary>
	private void GameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
	{
		if (e.Action == GameEntityRepositoryChangeAction.Remove && e.GameEntityGuid == this.DefenderColonizedStarSystemGUID)
		{
			this.Finish(GroundBattleState.Aborted_ColonizedStarSystemNotExistingAnymore);
		}
	}
	/// <summary>
	/// Only the Lost state aborts; other state changes are ignored.
	/// </summary>
	private void DefenderColonizedStarSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
	{
		if (e.State == StarSystemState.Lost)
		{
			this.Finish(GroundBattleState.Aborted_ColonizedStarSystemNotExistingAnymore);
		}
	}
	/// <summary>
	/// Matches the real attacker's GUID, so eliminating only the displayed empire does not end the
	/// battle.
	/// </summary>
	private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
	{
		if (e.RaisedEvent is EventEmpireEliminated)
		{
			EventEmpireEliminated eventEmpireEliminated = e.RaisedEvent as EventEmpireEliminated;
			Empire empire = eventEmpireEliminated.EliminatedEmpire as Empire;
			if (empire.GUID == this.AttackerEmpireGUID)
			{
				this.Finish(GroundBattleState.Aborted_AttackerEliminated);
			}
		}
	}

	/// <summary>
	/// Any relation change of the displayed attacker re-checks whether it may still attack the
	/// defender system, whichever relation changed; if not, the battle aborts.
	/// </summary>
	private void DepartmentOfForeignAffairs_DiplomaticRelationStateChange(object sender, DiplomaticRelationStateChangeEventArgs e)
	{
		if(this.AttackerDisplayedEmpire != null && this.DefenderEmpire != null)
		{
			DepartmentOfForeignAffairs doa = this.AttackerDisplayedEmpire.GetAgency<DepartmentOfForeignAffairs>();
			ColonizedStarSystem ownerA = this.TryRetrieveDefenderSystem();
			if(doa != null && ownerA != null && !doa.CanAttack(ownerA, null, null))
			{
				this.Finish(GroundBattleState.Aborted_DiplomaticRelationChange);
			}
		}
	}

	/// <summary>
	/// Linear map of the generator's double onto the range: min 2, max 6 and a draw of 0.25 give 3.
	/// Each call consumes one value, which is why call order decides the results for a given seed.
	/// </summary>
	private float RandomRange(float min, float max, Cyrotor.Utilities.Random random)
	{
		return (float)((double)min + random.NextDouble() * (double)(max - min));
	}
	/// <summary>
	/// Moves populationCount units one at a time from the first input entry to the output, merging
	/// by affinity and dropping emptied entries. Input [A:2, B:3] with count 3 leaves [B:2] and
	/// outputs [A:2, B:1]. The input must hold at least populationCount units; callers cap counts
	/// by vulnerablePopulationCount, which equals the units in the list.
	/// </summary>
	private void TransferPopulation(ref List<GroundBattleBattleReportPopulationCount> inputPopulations, ref List<GroundBattleBattleReportPopulationCount> outputPopulations, int populationCount)
	{
		for (int i = 0; i < populationCount; i++)
		{
			GroundBattleBattleReportPopulationCount groundBattleBattleReportPopulationCount = inputPopulations[0];
			StaticString staticString = groundBattleBattleReportPopulationCount.Affinity;
			bool isNewAffinity = true;
			for (int j = 0; j < outputPopulations.Count; j++)
			{
				GroundBattleBattleReportPopulationCount groundBattleBattleReportPopulationCount2 = outputPopulations[j];
				if (groundBattleBattleReportPopulationCount2.Affinity == staticString)
				{
					groundBattleBattleReportPopulationCount2.Count++;
					// Written back by index so the changed count is kept even when entries are
					// value types.
					outputPopulations[j] = groundBattleBattleReportPopulationCount2;
					isNewAffinity = false;
					break;
				}
			}
			if (isNewAffinity)
			{
				outputPopulations.Add(new GroundBattleBattleReportPopulationCount
				{
					Affinity = staticString,
					Count = 1
				});
			}
			groundBattleBattleReportPopulationCount.Count--;
			if (groundBattleBattleReportPopulationCount.Count <= 0)
			{
				inputPopulations.RemoveAt(0);
			}
			else
			{
				inputPopulations[0] = groundBattleBattleReportPopulationCount;
			}
		}
	}
	/// <summary>
	/// Names of war point reward definitions looked up in ComputeBattleReport.
	/// </summary>
	private static readonly StaticString SystemCapturedWarPointsRewardDefinitionName = "SystemCapturedWithGroundBattle";
	private static readonly StaticString HomeSystemCapturedWarPointsRewardDefinitionName = "HomeSystemCapturedWithGroundBattle";
	private static readonly StaticString RoundWonWarPointsRewardDefinitionName = "GroundBattleRoundWon";
}
