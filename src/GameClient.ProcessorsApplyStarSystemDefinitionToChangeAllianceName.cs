/*
 * Partial GameClient holding coroutine processors that apply incoming orders to the client's game
 * state. Each OrderProcessor attribute pairs an order type with a name, and for every method shown
 * here that name is the method's prefix before "Processor". Each processor checks the order's
 * fields and the services or databases it needs. On any failed check it logs an error and stops
 * with yield break, leaving later steps undone. Otherwise it changes entities through the relevant
 * service or agency and may raise events through IEventService. None of the shown processors uses
 * yield return, so the whole body runs within the first MoveNext call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;

// Two order types, OrderRemoveQuestMarkers and OrderRemoveQuestMarkersByTarget, are registered
// under the same name "RemoveQuestMarkers".
[OrderProcessor(typeof(OrderAIClientStateChange), "AIClientStateChange")]
[OrderProcessor(typeof(OrderAchieveVictory), "AchieveVictory")]
[OrderProcessor(typeof(OrderAddDiplomaticPressure), "AddDiplomaticPressure")]
[OrderProcessor(typeof(OrderAddExperienceToFleets), "AddExperienceToFleets")]
[OrderProcessor(typeof(OrderAddLevelsToHeroes), "AddLevelsToHeroes")]
[OrderProcessor(typeof(OrderAddQuestMarkers), "AddQuestMarkers")]
[OrderProcessor(typeof(OrderAddTradableQuantity), "AddTradableQuantity")]
[OrderProcessor(typeof(OrderAnswerForceTruce), "AnswerForceTruce")]
[OrderProcessor(typeof(OrderApplyDescriptor), "ApplyDescriptor")]
[OrderProcessor(typeof(OrderApplyNodeEffect), "ApplyNodeEffect")]
[OrderProcessor(typeof(OrderApplyQuestEffect), "ApplyQuestEffect")]
[OrderProcessor(typeof(OrderApplySimplifiedEncounter), "ApplySimplifiedEncounter")]
[OrderProcessor(typeof(OrderApplyStarSystemDefinition), "ApplyStarSystemDefinition")]
[OrderProcessor(typeof(OrderBeginQuest), "BeginQuest")]
[OrderProcessor(typeof(OrderBuildMinigameTeam), "BuildMinigameTeam")]
[OrderProcessor(typeof(OrderCancelAttackSystemPirateDiplomaticAction), "CancelAttackSystemPirateDiplomaticAction")]
[OrderProcessor(typeof(OrderCancelFleetMission), "CancelFleetMission")]
[OrderProcessor(typeof(OrderCancelHackingOperation), "CancelHackingOperation")]
[OrderProcessor(typeof(OrderCancelHackingProgram), "CancelHackingProgram")]
[OrderProcessor(typeof(OrderChangeAllianceName), "ChangeAllianceName")]
[OrderProcessor(typeof(OrderChangeDiplomaticContractOptionCount), "ChangeDiplomaticContractOptionCount")]
[OrderProcessor(typeof(OrderChangeDiplomaticContractState), "ChangeDiplomaticContractState")]
[OrderProcessor(typeof(OrderChangeDiplomaticContractTermsCollection), "ChangeDiplomaticContractTermsCollection")]
[OrderProcessor(typeof(OrderChangeDiplomaticRelationState), "ChangeDiplomaticRelationState")]
[OrderProcessor(typeof(OrderCleanupQuest), "CleanupQuest")]
[OrderProcessor(typeof(OrderCompleteQuest), "CompleteQuest")]
[OrderProcessor(typeof(OrderCreateAlliance), "CreateAlliance")]
[OrderProcessor(typeof(OrderCreateAndInitEncounter), "CreateAndInitEncounter")]
[OrderProcessor(typeof(OrderCreateCoordinationRequest), "CreateCoordinationRequest")]
[OrderProcessor(typeof(OrderCreateDiplomaticContract), "CreateDiplomaticContract")]
[OrderProcessor(typeof(OrderCreateEncounter), "CreateEncounter")]
[OrderProcessor(typeof(OrderCreateFleetMission), "CreateFleetMission")]
[OrderProcessor(typeof(OrderCreateGroundBattle), "CreateGroundBattle")]
[OrderProcessor(typeof(OrderCreateHackingBeacon), "CreateHackingBeacon")]
[OrderProcessor(typeof(OrderCreateTeam), "CreateTeam")]
[OrderProcessor(typeof(OrderCreateWarInstance), "CreateWarInstance")]
[OrderProcessor(typeof(OrderDestroyEncounter), "DestroyEncounter")]
[OrderProcessor(typeof(OrderDestroyHackingBeacon), "DestroyHackingBeacon")]
[OrderProcessor(typeof(OrderDestroyHackingOperationBackdoor), "DestroyHackingOperationBackdoor")]
[OrderProcessor(typeof(OrderDestroyWarInstance), "DestroyWarInstance")]
[OrderProcessor(typeof(OrderDiplomaticContractAIEvaluation), "DiplomaticContractAIEvaluation")]
[OrderProcessor(typeof(OrderDiscoverCuriosity), "DiscoverCuriosity")]
[OrderProcessor(typeof(OrderEliminateEmpire), "EliminateEmpire")]
[OrderProcessor(typeof(OrderEliminatePirateEmpire), "EliminatePirateEmpire")]
[OrderProcessor(typeof(OrderFakeHackingOperationTurnEnd), "FakeHackingOperationTurnEnd")]
[OrderProcessor(typeof(OrderFinalizeEncounter), "FinalizeEncounter")]
[OrderProcessor(typeof(OrderFinishGroundBattle), "FinishGroundBattle")]
[OrderProcessor(typeof(OrderGroundBattleReport), "GroundBattleReport")]
[OrderProcessor(typeof(OrderGroundBattleSelectAttackerStrategy), "GroundBattleSelectAttackerStrategy")]
[OrderProcessor(typeof(OrderGroundBattleSelectDefenderStrategy), "GroundBattleSelectDefenderStrategy")]
[OrderProcessor(typeof(OrderGroundBattleSetup), "GroundBattleSetup")]
[OrderProcessor(typeof(OrderHealFleets), "HealFleets")]
[OrderProcessor(typeof(OrderInformEmpires), "InformEmpires")]
[OrderProcessor(typeof(OrderJoinAlliance), "JoinAlliance")]
[OrderProcessor(typeof(OrderJoinEncounter), "JoinEncounter")]
[OrderProcessor(typeof(OrderJoinWarInstance), "JoinWarInstance")]
[OrderProcessor(typeof(OrderLeaveAlliance), "LeaveAlliance")]
[OrderProcessor(typeof(OrderMarkEmpireForElimination), "MarkEmpireForElimination")]
[OrderProcessor(typeof(OrderPlaceHackingViewer), "PlaceHackingViewer")]
[OrderProcessor(typeof(OrderProposeForceTruce), "ProposeForceTruce")]
[OrderProcessor(typeof(OrderPutHeroOnMarket), "PutHeroOnMarket")]
[OrderProcessor(typeof(OrderPutResourceOnMarket), "PutResourceOnMarket")]
[OrderProcessor(typeof(OrderPutShipOnMarket), "PutShipOnMarket")]
[OrderProcessor(typeof(OrderRefreshGameNodesVisibility), "RefreshGameNodesVisibility")]
[OrderProcessor(typeof(OrderRegisterLesserName), "RegisterLesserName")]
[OrderProcessor(typeof(OrderRemoveAnomaly), "RemoveAnomaly")]
[OrderProcessor(typeof(OrderRemoveCoordinationRequest), "RemoveCoordinationRequest")]
[OrderProcessor(typeof(OrderRemoveCuriosity), "RemoveCuriosity")]
[OrderProcessor(typeof(OrderRemoveNodeEffect), "RemoveNodeEffect")]
[OrderProcessor(typeof(OrderRemoveQuestEffect), "RemoveQuestEffect")]
[OrderProcessor(typeof(OrderRemoveQuestMarkers), "RemoveQuestMarkers")]
[OrderProcessor(typeof(OrderRemoveQuestMarkersByTarget), "RemoveQuestMarkers")]
[OrderProcessor(typeof(OrderRenounceAlliance), "RenounceAlliance")]
[OrderProcessor(typeof(OrderReplayGroundBattle), "ReplayGroundBattle")]
[OrderProcessor(typeof(OrderReportEncounter), "ReportEncounter")]
[OrderProcessor(typeof(OrderReportValidatedEncounter), "ReportValidatedEncounter")]
[OrderProcessor(typeof(OrderResolveEncounterPlayStatuses), "ResolveEncounterPlayStatuses")]
[OrderProcessor(typeof(OrderRespondToContextualDiplomaticExchange), "RespondToContextualDiplomaticExchange")]
[OrderProcessor(typeof(OrderRetrofitPirateFleet), "RetrofitPirateFleet")]
[OrderProcessor(typeof(OrderRevealAround), "RevealAround")]
[OrderProcessor(typeof(OrderRevealEntities), "RevealEntities")]
[OrderProcessor(typeof(OrderScaleEncounterSpeed), "ScaleEncounterSpeed")]
[OrderProcessor(typeof(OrderSelectHackingOperationOutcome), "SelectHackingOperationOutcome")]
[OrderProcessor(typeof(OrderSendEncounterPhaseReport), "SendEncounterPhaseReport")]
[OrderProcessor(typeof(OrderSetEmpirePlanningEncounter), "SetEmpirePlanningEncounter")]
[OrderProcessor(typeof(OrderSetEncounterContendersMode), "SetEncounterContendersMode")]
[OrderProcessor(typeof(OrderSetEncounterContendersState), "SetEncounterContendersState")]
[OrderProcessor(typeof(OrderSetEncounterPhasesDuration), "SetEncounterPhasesDuration")]
[OrderProcessor(typeof(OrderSetEncounterState), "SetEncounterState")]
[OrderProcessor(typeof(OrderSetFleetMinigameTeam), "SetFleetMinigameTeam")]
[OrderProcessor(typeof(OrderSetInvisibility), "SetInvisibility")]
[OrderProcessor(typeof(OrderSetMarketplaceOwner), "SetMarketplaceOwner")]
[OrderProcessor(typeof(OrderSetMarketplaceTaxRate), "SetMarketplaceTaxRate")]
[OrderProcessor(typeof(OrderSetOwnership), "SetOwnership")]
[OrderProcessor(typeof(OrderSetRootsOwner), "SetRootsOwner")]
[OrderProcessor(typeof(OrderSetSimulationProperty), "SetSimulationProperty")]
[OrderProcessor(typeof(OrderSpawnAnomaly), "SpawnAnomaly")]
[OrderProcessor(typeof(OrderSpawnHackingOperationBackdoor), "SpawnHackingOperationBackdoor")]
[OrderProcessor(typeof(OrderSpawnPirateFleetForAttack), "SpawnPirateFleetForAttack")]
[OrderProcessor(typeof(OrderSpawnPirateFleets), "SpawnPirateFleets")]
[OrderProcessor(typeof(OrderSpawnPirateLair), "SpawnPirateLair")]
[OrderProcessor(typeof(OrderSpawnRemains), "SpawnRemains")]
[OrderProcessor(typeof(OrderStartContextualDiplomaticExchange), "StartContextualDiplomaticExchange")]
[OrderProcessor(typeof(OrderStartHackingOperation), "StartHackingOperation")]
[OrderProcessor(typeof(OrderStartHackingProgram), "StartHackingProgram")]
[OrderProcessor(typeof(OrderStartMarketplaceEvent), "StartMarketplaceEvent")]
[OrderProcessor(typeof(OrderStartMinigame), "StartMinigame")]
[OrderProcessor(typeof(OrderSubmitEncounterGroupSetup), "SubmitEncounterGroupSetup")]
[OrderProcessor(typeof(OrderSwitchFaction), "SwitchFaction")]
[OrderProcessor(typeof(OrderTerminateHackingOperation), "TerminateHackingOperation")]
[OrderProcessor(typeof(OrderTransferLocalManpower), "TransferLocalManpower")]
[OrderProcessor(typeof(OrderTransferWarPoints), "TransferWarPoints")]
[OrderProcessor(typeof(OrderTransferWarExhaust), "TransferWarExhaust")]
[OrderProcessor(typeof(OrderTriggerPopulationEvent), "TriggerPopulationEvent")]
[OrderProcessor(typeof(OrderUpdateAutoImprovements), "UpdateAutoImprovements")]
[OrderProcessor(typeof(OrderUpdateCoordinationRequest), "UpdateCoordinationRequest")]
[OrderProcessor(typeof(OrderUpdateAIDiplomacyTermFeedback), "UpdateAIDiplomacyTermFeedback")]
[OrderProcessor(typeof(OrderUpdateDustInflation), "UpdateDustInflation")]
[OrderProcessor(typeof(OrderUpdateEffectZone), "UpdateEffectZone")]
[OrderProcessor(typeof(OrderUpdateGroundBattleReplayEmpire), "UpdateGroundBattleReplayEmpire")]
[OrderProcessor(typeof(OrderUpdatePiratePhantomGarrison), "UpdatePiratePhantomGarrison")]
[OrderProcessor(typeof(OrderUpdateQuests), "UpdateQuests")]
[OrderProcessor(typeof(OrderUpdateVisibility), "UpdateVisibility")]
[OrderProcessor(typeof(OrderWarnQuestCompetitors), "WarnQuestCompetitors")]
[OrderProcessor(typeof(OrderStandByServerGroundBattle), "StandByServerGroundBattle")]
public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
	// Stamps one StarSystemNodeDefinition onto several star system nodes. NodeGUIDs and GUIDs are
	// parallel arrays, and node NodeGUIDs[i] receives GUIDs[i] in ApplyDefinition.
	private IEnumerator ApplyStarSystemDefinitionProcessor(OrderApplyStarSystemDefinition order)
	{
		// Both arrays must be present and of equal length. Two empty arrays pass this check, but
		// the definition lookups below still run before the loop does nothing.
		if (order.NodeGUIDs == null || order.GUIDs == null || order.NodeGUIDs.Length != order.GUIDs.Length)
		{
			global::Game.LogError("Preprocessor failed because the GUIDs are not valid.");
			yield break;
		}
		if (Cyrotor.StaticString.IsNullOrEmpty(order.DefinitionName))
		{
			global::Game.LogError("Preprocessor failed because the definition name is null or empty.");
			yield break;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			global::Game.LogError("Preprocessor failed because the game entity repository could not be found.");
			yield break;
		}
		IDatabase<StarSystemNodeDefinition> database = Databases.GetDatabase<StarSystemNodeDefinition>(false);
		if (database == null)
		{
			global::Game.LogError("Preprocessor failed because the StarSystemNodeDefinition database could not be found.");
			yield break;
		}
		// The definition is resolved once, before any node is touched, so an unknown name changes
		// nothing.
		if (!database.TryGetValue(order.DefinitionName, out var definition))
		{
			global::Game.LogError("Preprocessor failed because the StarSystemNodeDefinition '{0}' could not be found.", order.DefinitionName);
			yield break;
		}
		// Nodes are handled in array order. If node #2 of three is missing, nodes #0 and #1 have
		// already had the definition applied, and those changes are not undone.
		for (int index = 0; index < order.NodeGUIDs.Length; index++)
		{
			if (!gameEntityRepositoryService.TryGetValue(order.NodeGUIDs[index], out StarSystemNode starSystemNode))
			{
				global::Game.LogError("Preprocessor failed because the star system node #{0} could not be found.", order.NodeGUIDs[index]);
				yield break;
			}
			starSystemNode.ApplyDefinition(definition, order.GUIDs[index]);
		}
	}

	// Starts one quest per entry of EmpireIndexes. Each entry uses the GUID at the same index of
	// QuestGUIDs, so that array needs at least as many entries. The quest definition, instruction
	// list, GUI element name, instance ID and context come from the order and are shared by all
	// entries.
	private IEnumerator BeginQuestProcessor(OrderBeginQuest order)
	{
		// Quests that reached an empire's journal are collected here, so their begin events are
		// raised only after every entry of the order has been processed.
		List<Pair<Empire, Quest>> started = new List<Pair<Empire, Quest>>();
		for (int index = 0; index < order.EmpireIndexes.Length; index++)
		{
			// An invalid quest GUID logs an error and skips only this entry. For example, with
			// EmpireIndexes {0, 3} and QuestGUIDs {A, invalid}, quest A starts for empire 0 and
			// entry 1 only logs.
			if (order.QuestGUIDs[index].IsValid)
			{
				IDatabase<QuestDefinition> database = Databases.GetDatabase<QuestDefinition>(true);
				// An unknown quest definition or a missing quest repository skips the entry
				// without logging.
				if (!database.TryGetValue(order.QuestDefinition, out var questDefinition))
				{
					continue;
				}
				Quest quest;
				IQuestRepositoryService service = Services.GetService<IQuestRepositoryService>();
				if (service == null)
				{
					continue;
				}
				// An already registered quest is reused as is. Its EmpireIndex and TurnWhenStarted
				// keep their old values, and only a new quest takes them from this order.
				if (!service.TryGetValue(order.QuestGUIDs[index], out quest))
				{
					quest = new Quest(order.QuestGUIDs[index], questDefinition, order.GuiElementName, order.QuestInstanceID, order.ContextGUID);
					quest.EmpireIndex = order.EmpireIndexes[index];
					quest.TurnWhenStarted = order.Turn;
					service.Register(quest);
				}
				// Whether the quest is new or reused, it is set to InProgress and its update
				// notification fires before the instructions run.
				quest.State = QuestState.InProgress;
				quest.NotifyQuestUpdated();
				for (int i = 0; i < order.QuestInstructions.Length; i++)
				{
					QuestInstruction questInstruction = order.QuestInstructions[i];
					// An instruction runs only if its EmpireIndexes list contains the quest's own
					// EmpireIndex. For a reused quest that is the stored index, which may differ
					// from this entry's empire. The lambda captures the quest declared in this
					// iteration.
					if (Array.Exists(questInstruction.EmpireIndexes, (int empireIndex) => empireIndex == quest.EmpireIndex))
					{
						questInstruction.Execute(quest);
					}
				}
				// Any exception while fetching the empire or starting the journal entry is logged
				// and the loop moves on. The quest then stays registered and InProgress but is not
				// added to started, so no begin event is raised for it.
				try
				{
					Empire empire = Game.Empires[order.EmpireIndexes[index]];
					DepartmentOfInternalAffairs agency = empire.GetAgency<DepartmentOfInternalAffairs>();
					// An empire without a DepartmentOfInternalAffairs agency gets no journal entry
					// and no begin event, and nothing is logged.
					if (agency != null)
					{
						agency.QuestJournal.Start(quest);
						started.Add(new Pair<Empire, Quest>(empire, quest));
					}
				}
				catch (Exception ex)
				{
					Diagnostics.LogError("Beginning quest {3} failed. (empire: #{0}). Exception: {1}, Callstack: {2}", order.EmpireIndexes[index], ex.Message, ex.StackTrace, order.QuestDefinition);
				}
			}
			else
			{
				Diagnostics.LogError("The quest entity guid should be valid.");
			}
		}
		for (int j = 0; j < started.Count; j++)
		{
			Empire first = started[j].First;
			Quest second = started[j].Second;
			// A quest with no current step is still notified below. The error is only a log entry.
			if (second.GetCurrentStep() == null)
			{
				global::Game.LogError("[Quests] quest {0} has just begun and has no current step !", second.QuestDefinition);
			}
			IEventService service2 = Services.GetService<IEventService>();
			// Events fire only for quests whose IsParticipantActive is true. Narrative-event
			// quests raise EventNarrativeEventBegun, and all other categories raise
			// EventQuestBegun.
			if (service2 != null && second.IsParticipantActive)
			{
				if (second.QuestDefinition.Category == QuestDefinition.CategoryNarrativeEvent)
				{
					service2.Notify(new EventNarrativeEventBegun(first, second));
				}
				else
				{
					service2.Notify(new EventQuestBegun(first, second));
				}
			}
		}
		yield break;
	}

	// Builds a minigame team from a list of empire indexes and optionally announces it to each
	// member empire.
	private IEnumerator BuildMinigameTeamProcessor(OrderBuildMinigameTeam order)
	{
		// Every index is range-checked before anything changes, so one bad entry rejects the whole
		// order. With EmpiresCount 4, the indexes 0 to 3 pass, while 4 or -1 stop the processor.
		for (int index = 0; index < order.Empires.Length; index++)
		{
			if (order.Empires[index] < 0 || order.Empires[index] >= Game.EmpiresCount)
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Invalid EmpireIndex", GetType(), order.GetType());
				yield break;
			}
		}
		if (!order.MinigameGUID.IsValid)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Invalid MinigameGUID", GetType(), order.GetType());
			yield break;
		}
		IMinigamesManagementService service = Services.GetService<IMinigamesManagementService>();
		global::Game.AssertNotNull(service);
		// The team name and the empire array are handed to the minigames service unchanged.
		service.BuildMinigameTeam(order.MinigameGUID, order.TeamName, order.Empires);
		if (order.NotifyGUI)
		{
			IEventService service2 = Services.GetService<IEventService>();
			// One EventMetaplotBegun is raised per listed empire, in the order's listed order.
			for (int i = 0; i < order.Empires.Length; i++)
			{
				service2.Notify(new EventMetaplotBegun(Game.Empires[order.Empires[i]], order.MinigameGUID, order.TeamName));
			}
		}
	}

	// Pays a pirate bounty. ActionEmpireIndex picks whose active pirate mark is used, and
	// EmpireIndex picks the empire that pays.
	private IEnumerator CancelAttackSystemPirateDiplomaticActionProcessor(OrderCancelAttackSystemPirateDiplomaticAction order)
	{
		IPiratesManagementService service = Services.GetService<IPiratesManagementService>();
		global::Game.AssertNotNull(service);
		AttackSystemPirateDiplomaticAction pirateMark = service.GetActivePirateMark(order.ActionEmpireIndex);
		if (pirateMark == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve Pirate mark for Empire#{2}.", GetType(), order.GetType(), order.ActionEmpireIndex);
			yield break;
		}
		global::Game.Assert(order.EmpireIndex >= 0 && order.EmpireIndex < Game.Empires.Length, "Invalid EmpireIndex");
		Empire empire = Game.Empires[order.EmpireIndex];
		global::Game.AssertNotNull(empire);
		DepartmentOfTheTreasury agency = empire.GetAgency<DepartmentOfTheTreasury>();
		global::Game.AssertNotNull(agency);
		// The cost is passed negated, so a Cost of 150 moves -150 EmpireMoney on the paying
		// empire.
		if (!agency.TryTransferResources(empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, -order.Cost))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Failed to transfer {2} {3} on {4}.", GetType(), order.GetType(), -order.Cost, DepartmentOfTheTreasury.Resources.EmpireMoney, empire);
		}
		else
		{
			// The bounty is marked paid only after the money transfer succeeded. On failure the
			// mark is left untouched and only an error is logged.
			pirateMark.ClientPayBounty();
		}
	}

	// Cancels a fleet mission by removing its GUID from the fleet mission repository.
	private IEnumerator CancelFleetMissionProcessor(OrderCancelFleetMission order)
	{
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		if (service == null)
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The game entity repository cannot be found");
			yield break;
		}
		if (!order.MissionGUID.IsValid)
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The guid generation failed");
			yield break;
		}
		// The mission must still exist as a game entity before it is unregistered. The entity
		// itself is discarded and only the lookup result matters.
		if (!service.TryGetValue(order.MissionGUID, out IGameEntity _))
		{
			Diagnostics.LogError(Diagnostics.Flags.Game, "The fleet mission game entity #{0} is not in the repository", order.MissionGUID);
			yield break;
		}
		IFleetMissionRepositoryService service2 = Services.GetService<IFleetMissionRepositoryService>();
		global::Game.AssertNotNull(service2);
		service2.Unregister(order.MissionGUID);
	}

	// Looks up a hacking operation by GUID and asks the hacking service to cancel it. An unknown
	// GUID logs an error and changes nothing.
	private IEnumerator CancelHackingOperationProcessor(OrderCancelHackingOperation order)
	{
		IHackingService service = Services.GetService<IHackingService>();
		global::Game.AssertNotNull(service);
		HackingOperation hackingOperationByGUID = service.GetHackingOperationByGUID(order.OperationGUID);
		if (hackingOperationByGUID == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve HackingOperation#{2}", GetType(), order.GetType(), order.OperationGUID);
			yield break;
		}
		service.CancelHackingOperation(hackingOperationByGUID);
	}

	// Same pattern as the operation cancel, for hacking programs keyed by ProgramGUID.
	private IEnumerator CancelHackingProgramProcessor(OrderCancelHackingProgram order)
	{
		IHackingService service = Services.GetService<IHackingService>();
		global::Game.AssertNotNull(service);
		HackingProgram hackingProgramByGUID = service.GetHackingProgramByGUID(order.ProgramGUID);
		if (hackingProgramByGUID == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve HackingProgram#{2}", GetType(), order.GetType(), order.ProgramGUID);
			yield break;
		}
		service.CancelHackingProgram(hackingProgramByGUID);
	}

	// Renames an alliance to the player-chosen text and tells every remaining major empire about
	// the rename.
	private IEnumerator ChangeAllianceNameProcessor(OrderChangeAllianceName order)
	{
		IAllianceRepositoryService allianceRepositoryService = Services.GetService<IAllianceRepositoryService>();
		// The GUID is validated before the repository lookup, so an invalid GUID never reaches
		// TryGetAlliance.
		if (!order.AllianceGUID.IsValid)
		{
			global::Game.LogError("Order processor failed because the GUID is not valid.");
			yield break;
		}
		Alliance alliance = null;
		if (!allianceRepositoryService.TryGetAlliance(order.AllianceGUID, out alliance))
		{
			global::Game.LogError("Order processor failed because the alliance #{0} is not in the repository.", order.AllianceGUID);
			yield break;
		}
		// The new name is checked after the alliance lookup. An empty or null name stops the
		// processor with the alliance unchanged.
		if (string.IsNullOrEmpty(order.LocalizedName))
		{
			global::Game.LogError("Order processor failed because the localized name is null or empty.");
			yield break;
		}
		// LocalizedName is read before UserLocalizedName is assigned, so the events carry the name
		// the alliance had before this order.
		string localizedName = alliance.LocalizedName;
		alliance.UserLocalizedName = order.LocalizedName;
		IEventService service = Services.GetService<IEventService>();
		AssertNotNull(service);
		// Each non-eliminated major empire receives its own EventAllianceRenamed, whether or not
		// it belongs to the alliance.
		foreach (MajorEmpire item in Game.EnumerableNonEliminatedMajorEmpires)
		{
			service.Notify(new EventAllianceRenamed(item, alliance, localizedName));
		}
	}
}
