/*
 * Checks orders and fills in server-side values before they are processed. Each preprocessor takes
 * one order and checks its entities, indices or state, usually through services obtained from
 * Services. On failure it logs a warning or error and returns false. On success it may write
 * server-generated values into the order, such as GUIDs, the current turn, a seed or a replay
 * empire, and returns true. A few preprocessors also change game state directly: one creates and
 * registers a ground battle, one unregisters and disposes an encounter, and one marks an empire as
 * eliminated and notifies all empires.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;

// Each attribute pairs an order type with a name string. The preprocessor methods below are named
// after these strings with a Preprocessor suffix, for example CreateGroundBattle and
// CreateGroundBattlePreprocessor.
[OrderProcessor(typeof(OrderSwitchFaction), "SwitchFaction")]
[OrderProcessor(typeof(OrderMarkEmpireForElimination), "MarkEmpireForElimination")]
[OrderProcessor(typeof(OrderEliminateEmpire), "EliminateEmpire")]
[OrderProcessor(typeof(OrderEliminatePirateEmpire), "EliminatePirateEmpire")]
[OrderProcessor(typeof(OrderCreateAlliance), "CreateAlliance")]
[OrderProcessor(typeof(OrderCreateTeam), "CreateTeam")]
[OrderProcessor(typeof(OrderDiscoverCuriosity), "DiscoverCuriosity")]
[OrderProcessor(typeof(OrderRemoveCuriosity), "RemoveCuriosity")]
[OrderProcessor(typeof(OrderHealFleets), "HealFleets")]
[OrderProcessor(typeof(OrderCreateCoordinationRequest), "CreateCoordinationRequest")]
[OrderProcessor(typeof(OrderRemoveCoordinationRequest), "RemoveCoordinationRequest")]
[OrderProcessor(typeof(OrderUpdateCoordinationRequest), "UpdateCoordinationRequest")]
[OrderProcessor(typeof(OrderCompleteQuest), "CompleteQuest")]
[OrderProcessor(typeof(OrderApplyQuestEffect), "ApplyQuestEffect")]
[OrderProcessor(typeof(OrderRemoveQuestEffect), "RemoveQuestEffect")]
[OrderProcessor(typeof(OrderCheckIfMinorQuestAvailable), "CheckIfMinorQuestAvailable")]
[OrderProcessor(typeof(OrderWarnQuestCompetitors), "WarnQuestCompetitors")]
[OrderProcessor(typeof(OrderApplyDescriptor), "ApplyDescriptor")]
[OrderProcessor(typeof(OrderAddQuestMarkers), "AddQuestMarkers")]
[OrderProcessor(typeof(OrderRemoveQuestMarkers), "RemoveQuestMarkers")]
[OrderProcessor(typeof(OrderForceQuestCompletion), "ForceQuestCompletion")]
[OrderProcessor(typeof(OrderApplyStarSystemDefinition), "ApplyStarSystemDefinition")]
[OrderProcessor(typeof(OrderCreateFleetMission), "CreateFleetMission")]
[OrderProcessor(typeof(OrderUpdateVisibility), "UpdateVisibility")]
[OrderProcessor(typeof(OrderRevealEntities), "RevealEntities")]
[OrderProcessor(typeof(OrderSetMarketplaceTaxRate), "SetMarketplaceTaxRate")]
[OrderProcessor(typeof(OrderTriggerPopulationEvent), "TriggerPopulationEvent")]
[OrderProcessor(typeof(OrderAddLevelsToHeroes), "AddLevelsToHeroes")]
[OrderProcessor(typeof(OrderCancelFleetMission), "CancelFleetMission")]
[OrderProcessor(typeof(OrderInformEmpires), "InformEmpires")]
[OrderProcessor(typeof(OrderChangeDiplomaticRelationState), "ChangeDiplomaticRelationState")]
[OrderProcessor(typeof(OrderChangeDiplomaticContractState), "ChangeDiplomaticContractState")]
[OrderProcessor(typeof(OrderCreateDiplomaticContract), "CreateDiplomaticContract")]
[OrderProcessor(typeof(OrderChangeDiplomaticContractTermsCollection), "ChangeDiplomaticContractTermsCollection")]
[OrderProcessor(typeof(OrderChangeDiplomaticContractOptionCount), "ChangeDiplomaticContractOptionCount")]
[OrderProcessor(typeof(OrderStartContextualDiplomaticExchange), "StartContextualDiplomaticExchange")]
[OrderProcessor(typeof(OrderRespondToContextualDiplomaticExchange), "RespondToContextualDiplomaticExchange")]
[OrderProcessor(typeof(OrderDiplomaticContractAIEvaluation), "DiplomaticContractAIEvaluation")]
[OrderProcessor(typeof(OrderStartHackingOperation), "StartHackingOperation")]
[OrderProcessor(typeof(OrderSelectHackingOperationOutcome), "SelectHackingOperationOutcome")]
[OrderProcessor(typeof(OrderTerminateHackingOperation), "TerminateHackingOperation")]
[OrderProcessor(typeof(OrderCancelHackingOperation), "CancelHackingOperation")]
[OrderProcessor(typeof(OrderCancelHackingProgram), "CancelHackingProgram")]
[OrderProcessor(typeof(OrderSpawnHackingOperationBackdoor), "SpawnHackingOperationBackdoor")]
[OrderProcessor(typeof(OrderDestroyHackingOperationBackdoor), "DestroyHackingOperationBackdoor")]
[OrderProcessor(typeof(OrderTransferWarPoints), "TransferWarPoints")]
[OrderProcessor(typeof(OrderTransferWarExhaust), "TransferWarExhaust")]
[OrderProcessor(typeof(OrderSetSimulationProperty), "SetSimulationProperty")]
[OrderProcessor(typeof(OrderUpdateEffectZone), "UpdateEffectZone")]
[OrderProcessor(typeof(OrderCreateEncounter), "CreateEncounter")]
[OrderProcessor(typeof(OrderJoinEncounter), "JoinEncounter")]
[OrderProcessor(typeof(OrderDestroyEncounter), "DestroyEncounter")]
[OrderProcessor(typeof(OrderCreateAndInitEncounter), "CreateAndInitEncounter")]
[OrderProcessor(typeof(OrderSetEmpirePlanningEncounter), "SetEmpirePlanningEncounter")]
[OrderProcessor(typeof(OrderScaleEncounterSpeed), "ScaleEncounterSpeed")]
[OrderProcessor(typeof(OrderSetEncounterState), "SetEncounterState")]
[OrderProcessor(typeof(OrderSubmitEncounterGroupSetup), "SubmitEncounterGroupSetup")]
[OrderProcessor(typeof(OrderSetEncounterContendersMode), "SetEncounterContendersMode")]
[OrderProcessor(typeof(OrderSetEncounterContendersState), "SetEncounterContendersState")]
[OrderProcessor(typeof(OrderSetEncounterPhasesDuration), "SetEncounterPhasesDuration")]
[OrderProcessor(typeof(OrderResolveEncounterPlayStatuses), "ResolveEncounterPlayStatuses")]
[OrderProcessor(typeof(OrderSendEncounterPhaseReport), "SendEncounterPhaseReport")]
[OrderProcessor(typeof(OrderReportEncounter), "ReportEncounter")]
[OrderProcessor(typeof(OrderReportValidatedEncounter), "ReportValidatedEncounter")]
[OrderProcessor(typeof(OrderFinalizeEncounter), "FinalizeEncounter")]
[OrderProcessor(typeof(OrderRetrofitPirateFleet), "RetrofitPirateFleet")]
[OrderProcessor(typeof(OrderSpawnPirateFleets), "SpawnPirateFleets")]
[OrderProcessor(typeof(OrderSpawnPirateFleetForAttack), "SpawnPirateFleetForAttack")]
[OrderProcessor(typeof(OrderSpawnPirateLair), "SpawnPirateLair")]
[OrderProcessor(typeof(OrderSpawnAnomaly), "SpawnAnomaly")]
[OrderProcessor(typeof(OrderRemoveAnomaly), "RemoveAnomaly")]
[OrderProcessor(typeof(OrderCreateHackingBeacon), "CreateHackingBeacon")]
[OrderProcessor(typeof(OrderDestroyHackingBeacon), "DestroyHackingBeacon")]
[OrderProcessor(typeof(OrderPlaceHackingViewer), "PlaceHackingViewer")]
[OrderProcessor(typeof(OrderAnswerForceTruce), "AnswerForceTruce")]
[OrderProcessor(typeof(OrderGroundBattleSetup), "GroundBattleSetup")]
[OrderProcessor(typeof(OrderGroundBattleSelectAttackerStrategy), "GroundBattleSelectAttackerStrategy")]
[OrderProcessor(typeof(OrderGroundBattleSelectDefenderStrategy), "GroundBattleSelectDefenderStrategy")]
[OrderProcessor(typeof(OrderFinishGroundBattle), "FinishGroundBattle")]
[OrderProcessor(typeof(OrderStandByServerGroundBattle), "StandByServerGroundBattle")]
[OrderProcessor(typeof(OrderGroundBattleReport), "GroundBattleReport")]
[OrderProcessor(typeof(OrderReplayGroundBattle), "ReplayGroundBattle")]
[OrderProcessor(typeof(OrderCreateWarInstance), "CreateWarInstance")]
[OrderProcessor(typeof(OrderJoinWarInstance), "JoinWarInstance")]
[OrderProcessor(typeof(OrderDestroyWarInstance), "DestroyWarInstance")]
[OrderProcessor(typeof(OrderAddDiplomaticPressure), "AddDiplomaticPressure")]
[OrderProcessor(typeof(OrderAddExperienceToFleets), "AddExperienceToFleets")]
[OrderProcessor(typeof(OrderProposeForceTruce), "ProposeForceTruce")]
[OrderProcessor(typeof(OrderPutShipOnMarket), "PutShipOnMarket")]
[OrderProcessor(typeof(OrderPutResourceOnMarket), "PutResourceOnMarket")]
[OrderProcessor(typeof(OrderPutHeroOnMarket), "PutHeroOnMarket")]
[OrderProcessor(typeof(OrderStartMarketplaceEvent), "StartMarketplaceEvent")]
[OrderProcessor(typeof(OrderAddTradableQuantity), "AddTradableQuantity")]
[OrderProcessor(typeof(OrderTriggerEmpireRebellion), "TriggerEmpireRebellion")]
[OrderProcessor(typeof(OrderApplyNodeEffect), "ApplyNodeEffect")]
[OrderProcessor(typeof(OrderRemoveNodeEffect), "RemoveNodeEffect")]
[OrderProcessor(typeof(OrderSetOwnership), "SetOwnership")]
[OrderProcessor(typeof(OrderSetRootsOwner), "SetRootsOwner")]
[OrderProcessor(typeof(OrderSetInvisibility), "SetInvisibility")]
[OrderProcessor(typeof(OrderAchieveVictory), "AchieveVictory")]
[OrderProcessor(typeof(OrderRemoveQuestMarkersByTarget), "RemoveQuestMarkers")]
[OrderProcessor(typeof(OrderCreateGroundBattle), "CreateGroundBattle")]
[OrderProcessor(typeof(OrderFakeHackingOperationTurnEnd), "FakeHackingOperationTurnEnd")]
[OrderProcessor(typeof(OrderUpdateGroundBattleReplayEmpire), "UpdateGroundBattleReplayEmpire")]
[OrderProcessor(typeof(OrderUpdateDustInflation), "UpdateDustInflation")]
[OrderProcessor(typeof(OrderAIClientStateChange), "AIClientStateChange")]
[OrderProcessor(typeof(OrderUpdateAIDiplomacyTermFeedback), "UpdateAIDiplomacyTermFeedback")]
[OrderProcessor(typeof(OrderStartHackingProgram), "StartHackingProgram")]
[OrderProcessor(typeof(OrderCancelAttackSystemPirateDiplomaticAction), "CancelAttackSystemPirateDiplomaticAction")]
[OrderProcessor(typeof(OrderTransferLocalManpower), "TransferLocalManpower")]
[OrderProcessor(typeof(OrderChangeAllianceName), "ChangeAllianceName")]
[OrderProcessor(typeof(OrderUpdatePiratePhantomGarrison), "UpdatePiratePhantomGarrison")]
[OrderProcessor(typeof(OrderUpdateAutoImprovements), "UpdateAutoImprovements")]
[OrderProcessor(typeof(OrderJoinAlliance), "JoinAlliance")]
[OrderProcessor(typeof(OrderLeaveAlliance), "LeaveAlliance")]
[OrderProcessor(typeof(OrderRenounceAlliance), "RenounceAlliance")]
[OrderProcessor(typeof(OrderBuildMinigameTeam), "BuildMinigameTeam")]
[OrderProcessor(typeof(OrderStartMinigame), "StartMinigame")]
[OrderProcessor(typeof(OrderSetFleetMinigameTeam), "SetFleetMinigameTeam")]
[OrderProcessor(typeof(OrderRegisterLesserName), "RegisterLesserName")]
[OrderProcessor(typeof(OrderReplayEncounter), "ReplayEncounter")]
[OrderProcessor(typeof(OrderSpawnRemains), "SpawnRemains")]
public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, IEnumerable, IGameInterface, IDisposable
{
    // Resolves the attacker fleet and the defender star system from the order's GUIDs, chooses an
    // optional replay empire, and refuses to start a second battle at the same system. If all
    // checks pass, it builds a ServerGroundBattle, loads it and registers it with the ground
    // battle repository. The battle therefore exists before the order is processed any further.
    private bool CreateGroundBattlePreprocessor(OrderCreateGroundBattle order)
    {
        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(service);

        Fleet attackerFleet;
        // The fleet must already be registered as a Fleet entity. A missing GUID, or a GUID of
        // another entity type, makes the lookup fail and rejects the order.
        if (!service.TryGetValue<Fleet>(order.AttackerFleetGUID, out attackerFleet))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve game entity #{2}", new object[]
            {
                base.GetType(),
				order.GetType(),
				order.AttackerFleetGUID
            });
            return false;
        }

        ColonizedStarSystem defenderSystem;
        // The defender must resolve as a ColonizedStarSystem, so a GUID for an uncolonized system
        // or for any other entity is rejected here.
        if (!service.TryGetValue<ColonizedStarSystem>(order.DefenderColonizedStarSystemGUID, out defenderSystem))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve game entity #{2}", new object[]
            {
                base.GetType(),
				order.GetType(),
				order.DefenderColonizedStarSystemGUID
            });
            return false;
        }

        Empire replayEmpire = null;
        // A replay empire is chosen only on the first pass (HasBeenReplayed is false), and only
        // when the defender's node has a rollback time bubble owned by the defender or by the
        // attacker's empire. If a third empire owns the bubble, replayEmpire stays null and
        // ReplayEmpireGUID is left unchanged.
        if (!order.HasBeenReplayed && defenderSystem.Node.RollbackTimeBubble != null &&
            (defenderSystem.Node.RollbackTimeBubble.Empire == defenderSystem.Empire || defenderSystem.Node.RollbackTimeBubble.Empire == attackerFleet.Empire))
        {
            // The GUID is written into the order so that later handling of this order can find the
            // same replay empire.
            order.ReplayEmpireGUID = defenderSystem.Node.RollbackTimeBubble.Empire.GUID;
            replayEmpire = defenderSystem.Node.RollbackTimeBubble.Empire;
        }

        IServerGroundBattleRepositoryService groundBattleRepositoryService = Services.GetService<IServerGroundBattleRepositoryService>();
        Game.AssertNotNull(groundBattleRepositoryService);
        // Only one ground battle is allowed per star system. This check comes after
        // ReplayEmpireGUID may have been written, so a rejected order can still carry that value.
        if (groundBattleRepositoryService.GetServerGroundBattleBySystemGUID(order.DefenderColonizedStarSystemGUID) != null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: A ground battle is already in progress at #{2}", new object[]
            {
                base.GetType(),
				order.GetType(),
				defenderSystem.LocalizedName
            });
            return false;
        }

        // The strategies come straight from the order. Load is called before Register, so the
        // repository never holds a battle that has not been loaded.
        ServerGroundBattle item = new ServerGroundBattle(order.GroundBattleGUID, attackerFleet, defenderSystem, replayEmpire, order.AttackerStrategy, order.DefenderStrategy);
        item.Load();
        groundBattleRepositoryService.Register(item);
        return true;
    }

    // Checks the empire index, the position and whether a beacon may be placed there. It then
    // stamps the order with the current turn, a newly generated GUID and the processing power the
    // hacking service assigns to the beacon, and rejects the order if that power is negative.
    private bool CreateHackingBeaconPreprocessor(OrderCreateHackingBeacon order)
    {
        IGameService service = Services.GetService<IGameService>();
        Game game = service.Game as Game;
        Game.AssertNotNull(game);

        // Valid indices run from zero to EmpiresCount minus one. With four empires, indices 0 to 3
        // pass and 4 is rejected.
        if(order.EmpireIndex < 0 || order.EmpireIndex >= game.EmpiresCount)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: the empire index #{2} is invalid", new object[]
            {
                base.GetType(),
				order.GetType(),
				order.EmpireIndex
            });
            return false;
        }

        Empire empire = game.Empires[order.EmpireIndex];
        // The position is checked before it is passed to the positioning service to look up a game
        // node.
        if(!order.Position.IsValid)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: the node position is invalid", new object[]
            {
                base.GetType(),
				order.GetType(),
				order.Position
            });
            return false;
        }

        IPositioningService positioningService = Services.GetService<IPositioningService>();
        Game.AssertNotNull(positioningService);

        GameNode gameNode = positioningService.GetGameNode(order.Position);
        IHackingService hackingService = Services.GetService<IHackingService>();
        Game.AssertNotNull(hackingService);

        // The hacking service decides whether this empire may place a beacon on the resolved node.
        // The third argument is passed as null.
        if(!hackingService.CanBeaconBePlacedOnNode(empire, gameNode, null))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: cannot place beacon on node!", new object[]
            {
                base.GetType(),
				order.GetType()
            });
            return false;
        }

        IGameEntityRepositoryService entityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(entityRepositoryService);

        IEndTurnService endTurnService = Services.GetService<IEndTurnService>();
        Game.AssertNotNull(endTurnService);
        // The creation turn and the GUID are written before the power check. If that check fails,
        // the order already holds a generated GUID even though it is rejected.
        order.CreationTurn = endTurnService.Turn;
        order.GUID = entityRepositoryService.GenerateGUID();
        order.ProcessingPowerAllocation = hackingService.ComputeBeaconProcessingPowerAllocation(empire);

        // Only negative allocations are rejected; an allocation of exactly zero passes.
        if(order.ProcessingPowerAllocation < 0f)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: processing power allocation must be positive! (value: {2})", new object[]
            {
                base.GetType(),
				order.GetType(),
				order.ProcessingPowerAllocation
            });
            return false;
        }

        return true;
    }

    // Checks that an alliance can be created and that the listed empires fit within its maximum
    // size. It then assigns a new GUID and the name of an alliance GUI element to the order. Every
    // failure is logged as an error and returns false.
    private bool CreateTeamPreprocessor(OrderCreateTeam order)
    {
		IAllianceRepositoryService allianceService = Services.GetService<IAllianceRepositoryService>();
        IGameEntityRepositoryService entityRepositoryService = Services.GetService<IGameEntityRepositoryService>();

        if(!allianceService.CanCreateAlliance)
        {
            Game.LogError("Order preprocessor failed because the alliance could not be created.");
            return false;
        }

        // The bound is inclusive. With a maximum of 4 empires per alliance, four indices pass and
        // five are rejected.
        if(order.EmpireIndices.Length > allianceService.MaxEmpiresPerAlliance)
        {
            Game.LogError("Order preprocessor failed because the number of empires overcomes the alliance max size.");
            return false;
        }

        // The GUID is checked before it is stored, so order.GUID is only set to a valid value.
        GameEntityGUID gameEntityGUID = entityRepositoryService.GenerateGUID();
        if(!gameEntityGUID.IsValid)
        {
            Game.LogError("Order preprocessor failed because it could not generate a valid GUID.");
            return false;
        }

        order.GUID = gameEntityGUID;
        // The GUI element name is stored only when it is neither null nor empty; otherwise the
        // order is rejected and keeps no name.
        StaticString allianceGuiElement = allianceService.GetAllianceGuiElement();
        if(StaticString.IsNullOrEmpty(allianceGuiElement))
        {
            LogError("Could not generate a name for alliance.");
            return false;
        }
        order.AllianceGuiElementName = allianceGuiElement;
        return true;
    }

    // Requires at least one attacker and at least one defender descriptor, then generates the war
    // instance GUID and stores it in the order. An invalid generated GUID rejects the order,
    // although it has already been written into the order.
    private bool CreateWarInstancePreprocessor(OrderCreateWarInstance order)
    {
        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();

        if (order.AttackerEmpireDescriptors.Count == 0)
        {
            Game.LogError("Order preprocessor failed because there is no attacker.");
            return false;
        }

        if (order.DefenderEmpireDescriptors.Count == 0)
        {
            Game.LogError("Order preprocessor failed because there is no defender.");
            return false;
        }

        order.GUID = service.GenerateGUID();
        if (!order.GUID.IsValid)
        {
            Game.LogError("Order preprocessor failed because it could not generate a valid GUID.");
            return false;
        }

        return true;
    }

	// Removes an encounter from the encounter repository that this server class implements. It
	// validates the GUID, looks the encounter up through the class's own TryGetValue, and then
	// unregisters and disposes it. Both failures are logged under the AI diagnostics flag.
	private bool DestroyEncounterPreprocessor(OrderDestroyEncounter order)
	{
		if (!order.EncounterGUID.IsValid)
		{
			Diagnostics.LogError(Diagnostics.Flags.AI, "The encounter GUID is not valid");
			return false;
		}
		ServerEncounter serverEncounter = null;
		if (!TryGetValue(order.EncounterGUID, out serverEncounter))
		{
			Diagnostics.LogError(Diagnostics.Flags.AI, "The server encounter with GUID {0} is not registered", new object[]
			{
				order.EncounterGUID
			});
			return false;
		}

		// The encounter is unregistered first and disposed afterwards, so the repository does not
		// keep a disposed encounter.
		Unregister(serverEncounter);
		serverEncounter.Dispose();
		return true;
	}

    // Checks that the beacon GUID is valid and refers to a registered HackingBeacon. It changes
    // nothing; the retrieved beacon is only used to confirm that it exists.
    private bool DestroyHackingBeaconPreprocessor(OrderDestroyHackingBeacon order)
    {
        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(service);

        // Checking the GUID first rejects an invalid GUID with its own log message before the
        // repository lookup runs.
        if(!order.BeaconGUID.IsValid)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: the beacon GUID is invalid", new object[]
            {
                base.GetType(),
				order.GetType()
            });
            return false;
        }

        HackingBeacon entity;
        if(!service.TryGetValue<HackingBeacon>(order.BeaconGUID, out entity))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve HackingBeacon#{2}GUID", new object[]
            {
                base.GetType(),
				order.GetType(),
				order.BeaconGUID
            });
            return false;
        }
        return true;
    }

    // Checks that the backdoor entity exists and that the empire index lies within the game's
    // empire array. Nothing is changed here.
    private bool DestroyHackingOperationBackdoorPreprocessor(OrderDestroyHackingOperationBackdoor order)
    {
        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(service);

        HackingOperationBackdoor entity;
        if(!service.TryGetValue<HackingOperationBackdoor>(order.BackdoorGUID, out entity))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.BackdoorGUID
            });
            return false;
        }

        // Valid indices run from zero to Empires.Length minus one. A negative index or one equal
        // to the length is rejected.
        if(order.EmpireIndex < 0 || order.EmpireIndex >= this.Game.Empires.Length)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid empire index {2}", new object[]
            {
                base.GetType(),
                order.GetType(),
                order.EmpireIndex
            });
            return false;
        }

        return true;
    }

    // Checks that the war instance GUID is valid and that the diplomatic war repository knows it.
    // No state is changed here.
    private bool DestroyWarInstancePreprocessor(OrderDestroyWarInstance order)
    {
        if (!order.WarInstanceGUID.IsValid)
        {
            Game.LogError("Order preprocessor failed because the provided war instance GUID #{0} is not valid.", new object[]
            {
                order.WarInstanceGUID,
            });
            return false;
        }

        IDiplomaticWarRepositoryService service = Services.GetService<IDiplomaticWarRepositoryService>();
        WarInstance warInstance = null;
        if (!service.TryGetWarInstance(order.WarInstanceGUID, out warInstance))
        {
            Game.LogError("Order preprocessor failed because the war instance #{0} could not be found in the repository.", new object[]
            {
                order.WarInstanceGUID
            });
            return false;
        }

        return true;
    }
	
    // Allows an AI evaluation only for a contract that exists and is still under negotiation.
    private bool DiplomaticContractAIEvaluationPreprocessor(OrderDiplomaticContractAIEvaluation order)
    {
        Game.Assert(order != null);

        if (!order.ContractGUID.IsValid)
        {
            Game.LogError("ContractGUID is invalid.");
            return false;
        }

        var service = Services.GetService<IDiplomaticContractRepositoryService>();
        Game.Assert(service != null);
        DiplomaticContract contract;
        // An unknown contract GUID returns false without writing a log message, unlike the other
        // failures in this method.
        if (!service.TryGetValue(order.ContractGUID, out contract))
        {
            return false;
        }

        // Contracts in any state other than Negotiation are rejected, and the current state is
        // logged.
        if (contract.State != DiplomaticContractState.Negotiation)
        {
            Game.LogWarning("The contract cannot be evaluated if it is not in negotiation state (state: {0}).", contract.State);
            return false;
        }
        return true;
    }

    // Sets the curiosity seed to the galaxy seed, cast to int, plus the current turn. With a
    // galaxy seed of 1000 on turn 12, the seed is 1012, so two discoveries in the same turn get
    // the same seed.
    private bool DiscoverCuriosityPreprocessor(OrderDiscoverCuriosity order)
    {
        order.CuriositySeed = (int)this.Game.Galaxy.Seed + this.Game.Turn;
        return true;
    }

    // Marks an empire as eliminated and notifies every empire about it. The index is only checked
    // by an assertion, so this method relies on the sender to provide a valid index. Eliminating
    // an empire that has already been eliminated is refused, so the broadcast happens at most once
    // for each empire.
    private bool EliminateEmpirePreprocessor(OrderEliminateEmpire order)
    {
        Game.Assert(order.EmpireIndex >= 0 && order.EmpireIndex < this.Game.Empires.Length, "Invalid Empire index");

        Empire empire = this.Game.Empires[order.EmpireIndex];
        if (empire.HasBeenEliminated)
        {
            LogWarning("[GameClient] {0} preprocessor failed: {1} is already eliminated.", new object[]
            {
                order.GetType(),
                empire
            });
            return false;
        }

        // The flags are set before the broadcast, so handlers already see the empire as eliminated
        // and no longer marked for elimination.
        empire.HasBeenEliminated = true;
        empire.MarkedForElimination = false;

        // broadcast
        foreach(Empire emp in this.Game.Empires)
            emp.OnEmpireEliminated(empire, true);

        return true;
    }

    // Only checks that the order targets the pirate empire and that this empire is not already
    // eliminated. It changes no state, unlike the general elimination preprocessor above.
    private bool EliminatePirateEmpirePreprocessor(OrderEliminatePirateEmpire order)
    {
        Game.Assert(order.EmpireIndex >= 0 && order.EmpireIndex < this.Game.Empires.Length, "Invalid Empire index");
        Empire empire = this.Game.Empires[order.EmpireIndex];
        IPiratesManagementService service = Cyrotor.Unity.Framework.Services.GetService<IPiratesManagementService>();

        // The method checks for a missing pirates management service and rejects the order,
        // whereas most other preprocessors here rely on assertions.
        if (service == null)
        {
            Game.LogWarning("Preprocessor failed because the IPiratesManagementService is not available.");
            return false;
        }

        // The check compares references, so only the exact Empire object held by the service
        // passes.
        if (service.PirateEmpire != empire)
        {

            Game.LogWarning("Preprocessor failed because the provided empire is not the pirate empire.");
            return false;
        }

        if (service.PirateEmpire.HasBeenEliminated)
        {
            Game.LogWarning("Preprocessor failed because the pirate empire is already eliminated.");
            return false;
        }

        return true;
    }
}
