/*
 * Client-side order processors for part of GameClient, each a coroutine that takes one order,
 * looks up the services and game entities the order names by GUID or index, and applies a state
 * change such as evaluating a contract, discovering curiosities, eliminating empires, finishing
 * encounters, driving ground battles or healing fleets. None of them yields a value: every
 * processor finishes in one step, and each ends early through yield break when a check fails,
 * usually after logging why. Services come from the shared Services locator, and entities come
 * from repository services keyed by GUID.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Session;
using System;
using System.Collections;
using System.Collections.Generic;

public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
{
    /// <summary>
    /// Checks the evaluating empire index and the contract GUID, fetches the contract from the
    /// global contract repository, and forwards every evaluation field of the order to the
    /// contract's AI evaluation.
    /// </summary>
    IEnumerator DiplomaticContractAIEvaluationProcessor(OrderDiplomaticContractAIEvaluation order)
    {
        IGameService gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;

        // Accepts indices from 0 to EmpiresCount minus one, so with 4 empires an index of 4 or -1
        // is logged and the order is dropped.
        if (order.EmpireWhichEvaluatesIndex < 0 || order.EmpireWhichEvaluatesIndex >= game.EmpiresCount)
        {
            Game.LogError("Invalid empire index.");
            yield break;
        }
        
        Empire empireWhichEvaluates = game.Empires[order.EmpireWhichEvaluatesIndex];
        Game.AssertNotNull(empireWhichEvaluates);
        if (!order.ContractGUID.IsValid)
        {
            Game.LogError("Contract GUID is not valid.");
            yield break;
        }
        
        IDiplomaticContractRepositoryService globalRepository = Services.GetService<IDiplomaticContractRepositoryService>();
        Game.Assert(globalRepository != null);

        global::DiplomaticContract contract;
        if (!globalRepository.TryGetValue(order.ContractGUID, out contract))
        {
            Game.LogError("Can't retrieve the contract {0}.", order.ContractGUID);
            yield break;
        }

        // Evaluate is reached through the IDiplomaticContractAIManagement view of the contract,
        // and the order's fields are passed in the same order they are declared on the call.
        IDiplomaticContractAIManagement contractManagementAI = contract;
        contractManagementAI.Evaluate(
            empireWhichEvaluates,
            order.OptionIndex,
            order.Evaluation,
            order.EvaluationAnnotations,
            order.EvaluatedTerms,
            order.SuggestTermsSuccess,
            order.SuggestedTermsEvaluation,
            order.SuggestedTerms);
    }

    /// <summary>
    /// Works in two passes over the same GUID list: every curiosity that can be found is first
    /// marked in progress, and only then does any of them run Discover with the order's empires and
    /// seed.
    /// </summary>
    IEnumerator DiscoverCuriosityProcessor(OrderDiscoverCuriosity order)
    {
        IGameEntityRepositoryService simulationRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(simulationRepositoryService);

        // Tag the curiosities.
        for (int i = 0; i < order.CuriosityGUIDs.Length; i++)
        {
            // GUIDs missing from the repository are skipped without a log in both passes.
            Curiosity curiosity;
            if (simulationRepositoryService.TryGetValue(order.CuriosityGUIDs[i], out curiosity))
                curiosity.MarkAsInProgress();
        }

        // Discover curiosities.
        for (int i = 0; i < order.CuriosityGUIDs.Length; i++)
        {
            Curiosity curiosity;
            if (simulationRepositoryService.TryGetValue(order.CuriosityGUIDs[i], out curiosity))
            {
                // A failing Discover is logged and the loop moves on, so one bad curiosity does
                // not stop discovery of the rest.
                try
                {
                    curiosity.Discover(order.Empires, order.CuriositySeed);
                }
                catch (Exception e)
                {
                    Game.LogException(e);
                }
            }
        }

        yield break;
    }
    
    /// <summary>
    /// Flags the empire as eliminated, clears its pending-elimination mark, raises the elimination
    /// event and tells every empire about it; major empires also get their lobby slot and
    /// diplomatic exchanges cleaned up.
    /// </summary>
    IEnumerator EliminateEmpireProcessor(OrderEliminateEmpire order)
    {
        Game.Assert(order.EmpireIndex >= 0 && order.EmpireIndex < this.Game.Empires.Length, "Invalid Empire index");
        Empire empire = this.Game.Empires[order.EmpireIndex];

        IEventService eventService = Services.GetService<IEventService>();
        Game.AssertNotNull(eventService);

        // Eliminates the empire.
        empire.HasBeenEliminated = true;
        // Clearing this mark alongside HasBeenEliminated leaves the empire flagged as eliminated
        // and no longer waiting for it.
        empire.MarkedForElimination = false;
        eventService.Notify(new EventEmpireEliminated(empire));

        // The loop covers all empires, including the eliminated one itself, each receiving false
        // as the second argument.
        foreach (Empire otherEmpire in this.Game.Empires)
        {
            otherEmpire.OnEmpireEliminated(empire, false);
        }

        if (empire is MajorEmpire)
        {
            ISessionService sessionService = Services.GetService<ISessionService>();
            ILobbySlotProvider lobbySlotProvider = sessionService.Session as ILobbySlotProvider;
            // The lobby slot is looked up by the empire's index, so slot and empire indices are
            // taken to line up.
            LobbySlot lobbySlot = lobbySlotProvider[empire.Index];

            lobbySlot.IsEliminated = true;

            IContextualDiplomacyService service = Services.GetService<IContextualDiplomacyService>();
            Game.AssertNotNull(service);
            // Pending contextual diplomacy exchanges that name this empire are cancelled.
            service.CancelExchangesInvolvingEmpire(empire.Index);
        }

        yield break;
    }

    /// <summary>
    /// Eliminates the pirate empire through the pirates management service, after three guards: the
    /// service exists, the indexed empire is the service's pirate empire, and it is not already
    /// eliminated.
    /// </summary>
    IEnumerator EliminatePirateEmpireProcessor(OrderEliminatePirateEmpire order)
    {
        Game.Assert(order.EmpireIndex >= 0 && order.EmpireIndex < this.Game.Empires.Length, "Invalid Empire index");
        Empire pirateEmpire = this.Game.Empires[order.EmpireIndex];

        IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
        if (piratesManagementService == null)
        {
            Game.LogError("Processor failed because the IPiratesManagementService is not available.");
            yield break;
        }

        // A reference comparison, so the order's index must point at the exact empire object the
        // service holds.
        if (piratesManagementService.PirateEmpire != pirateEmpire)
        {
            Game.LogError("Processor failed because the provided empire is not the pirate empire.");
            yield break;
        }

        if (piratesManagementService.PirateEmpire.PiratesEliminated)
        {
            Game.LogError("Processor failed because the pirate empire is already eliminated.");
            yield break;
        }

        // Eliminates pirate empire.
        piratesManagementService.Eliminate();
    }

    /// <summary>
    /// Runs a client-side turn end and then a turn begin on one hacking operation, then tells the
    /// hacking service its operation collection changed so listeners refresh.
    /// </summary>
    IEnumerator FakeHackingOperationTurnEndProcessor(OrderFakeHackingOperationTurnEnd order)
    {
        IHackingService hackingService = Services.GetService<IHackingService>();
        Game.AssertNotNull(hackingService);

        HackingOperation hackingOperation = hackingService.GetHackingOperationByGUID(order.OperationGUID);
        if (hackingOperation == null)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve HackingOperation#{2}", this.GetType(), order.GetType(), order.OperationGUID);
            yield break;
        }

        // Ending the turn before beginning the next keeps the operation's turn steps in order.
        hackingOperation.ClientEndTurn();
        hackingOperation.ClientBeginTurn();
        hackingService.NotifyHackingOperationsCollectionRefreshed(hackingOperation);
    }

    /// <summary>
    /// An invalid GUID or an encounter unknown to the repository ends the order silently, with no
    /// log.
    /// </summary>
    IEnumerator FinalizeEncounterProcessor(OrderFinalizeEncounter order)
    {
        IEncounterRepositoryService encounterRepositoryService = Services.GetService<IEncounterRepositoryService>();
        Game.AssertNotNull(encounterRepositoryService);

        if (!order.EncounterGUID.IsValid)
            yield break;

        Encounter encounter = null;
        if (!encounterRepositoryService.TryGetValue(order.EncounterGUID, out encounter))
            yield break;

        // Only encounters that are not simple have garrisons whose escape nodes need updating.
        if (!encounter.IsSimpleEncounter)
        {
            for (int i = 0; i < encounter.Groups.Length; i++)
            {
                EncounterGroup encounterGroup = encounter.Groups[i];
                // HasRetreated is part of the loop condition, so a group that has not retreated
                // has none of its contenders visited.
                for (int j = 0; encounterGroup.HasRetreated() && j < encounterGroup.Contenders.Count; j++)
                {
                    EncounterContender encounterContender = encounterGroup.Contenders[j];
                    for (int k = 0; k < encounterContender.Garrisons.Length; k++)
                        encounterContender.Garrisons[k].UpdateEscapeNode();
                }
            }
        }

        // Escape nodes are updated before the encounter is marked finished, and the orbit is told
        // only after the state changes.
        encounter.SetState(EncounterState.Finished);
        encounter.Orbit.OnEncounterFinalized();
    }

    /// <summary>
    /// Finishes a ground battle with the order's state and outcome time limit; as with encounters,
    /// a bad or unknown GUID ends the order silently.
    /// </summary>
    IEnumerator FinishGroundBattleProcessor(OrderFinishGroundBattle order)
    {
        IGroundBattleRepositoryService groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
        Game.AssertNotNull(groundBattleRepositoryService);

        if (!order.GroundBattleGUID.IsValid)
            yield break;

        GroundBattle groundBattle;
        if (!groundBattleRepositoryService.TryGetValue(order.GroundBattleGUID, out groundBattle))
            yield break;

        groundBattle.Finish(order.State, order.OutcomeTimeLimit);
        yield break;
    }

    /// <summary>
    /// Requires a valid GUID, the entity repository and a resolvable defender system before the
    /// battle report is stored, then hands any attacker loot to the attacker's treasury.
    /// </summary>
    IEnumerator GroundBattleReportProcessor(OrderGroundBattleReport order)
    {
        if (!order.GroundBattleGUID.IsValid)
            yield break;

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService == null)
        {
            Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The game entity repository cannot be found");
            yield break;
        }

        IGroundBattleRepositoryService groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
        Game.AssertNotNull(groundBattleRepositoryService);

        GroundBattle groundBattle;
        groundBattleRepositoryService.TryGetValue(order.GroundBattleGUID, out groundBattle);
        Game.AssertNotNull(groundBattle);

        ColonizedStarSystem defenderSystem = groundBattle.TryRetrieveDefenderSystem();
        // Without a defender system the report is not stored and no loot moves.
        if (defenderSystem == null)
        {
            Diagnostics.LogError("cannot find the defender system");
            yield break;
        }

        groundBattle.SetBattleReport(order.BattleReport, order.ReplayTimeLimit);

        // Each loot entry pairs a resource name with an amount; an entry of 30 transfers 30 of
        // that resource to the attacker empire.
        if (order.BattleReport.AttackerLoot.Count > 0)
        {
            DepartmentOfTheTreasury attackerDOT = groundBattle.AttackerEmpire.GetAgency<DepartmentOfTheTreasury>();
            Game.AssertNotNull(attackerDOT);
            foreach (KeyValuePair<StaticString, float> entry in order.BattleReport.AttackerLoot)
            {
                // The transfer result is not checked, so an entry that cannot be transferred is
                // passed over and the next is tried.
                attackerDOT.TryTransferResources(groundBattle.AttackerEmpire, entry.Key, entry.Value);
            }
        }
        yield break;
    }

    /// <summary>
    /// Stores the attacker's chosen strategy name on the ground battle the GUID names.
    /// </summary>
    IEnumerator GroundBattleSelectAttackerStrategyProcessor(OrderGroundBattleSelectAttackerStrategy order)
    {
        if (!order.GroundBattleGUID.IsValid)
            yield break;

        IGroundBattleRepositoryService groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
        Game.AssertNotNull(groundBattleRepositoryService);

        GroundBattle groundBattle;
        groundBattleRepositoryService.TryGetValue(order.GroundBattleGUID, out groundBattle);
        Game.AssertNotNull(groundBattle);
        
        groundBattle.SetAttackerStrategy(order.AttackerStrategyName);
    }

    /// <summary>
    /// Stores the defender's chosen strategy name on the ground battle the GUID names.
    /// </summary>
    IEnumerator GroundBattleSelectDefenderStrategyProcessor(OrderGroundBattleSelectDefenderStrategy order)
    {
        if (!order.GroundBattleGUID.IsValid)
            yield break;

        IGroundBattleRepositoryService groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
        Game.AssertNotNull(groundBattleRepositoryService);

        GroundBattle groundBattle;
        groundBattleRepositoryService.TryGetValue(order.GroundBattleGUID, out groundBattle);
        Game.AssertNotNull(groundBattle);

        groundBattle.SetDefenderStrategy(order.DefenderStrategyName);
    }

    /// <summary>
    /// Stores the spawn report and setup time limit on the battle, then notifies both sides.
    /// </summary>
    IEnumerator GroundBattleSetupProcessor(OrderGroundBattleSetup order)
    {
        if (!order.GroundBattleGUID.IsValid)
            yield break;

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService == null)
        {
            Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The game entity repository cannot be found");
            yield break;
        }

        IGroundBattleRepositoryService groundBattleRepositoryService = Services.GetService<IGroundBattleRepositoryService>();
        Game.AssertNotNull(groundBattleRepositoryService);

        GroundBattle groundBattle;
        groundBattleRepositoryService.TryGetValue(order.GroundBattleGUID, out groundBattle);
        Game.AssertNotNull(groundBattle);

        groundBattle.SetSpawnReport(order.SpawnReport, order.SetupTimeLimit);

        //Notify GroundBattleSetup event for both attacker and defender after SpawnReport setup to update all UI properly
        IEventService eventService = Services.GetService<IEventService>();
        // If there is no event service, the spawn report is still stored and only the UI
        // notification is skipped.
        if (eventService != null)
        {
            eventService.Notify(new EventGroundBattleSetup(groundBattle.AttackerEmpire, groundBattle));
            eventService.Notify(new EventGroundBattleSetup(groundBattle.DefenderEmpire, groundBattle));
        }
    }

    /// <summary>
    /// Heals each listed fleet through its owning empire's DepartmentOfDefense; a null or empty
    /// list is logged and nothing is healed.
    /// </summary>
    IEnumerator HealFleetsProcessor(OrderHealFleets order)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService == null)
        {
            Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The game entity repository cannot be found");
            yield break;
        }

        if (order.FleetGUIDs == null || order.FleetGUIDs.Length == 0)
        {
            Diagnostics.LogError(Diagnostics.Flags.Gameplay, "There are no fleets to heal");
            yield break;
        }

        // The first invalid, unknown or non-fleet GUID ends the whole order: with three GUIDs
        // where the second is bad, the first fleet is healed and the third is not.
        for (int i = 0; i < order.FleetGUIDs.Length; i++)
        {
            GameEntityGUID fleetGUID = order.FleetGUIDs[i];
            if (!fleetGUID.IsValid)
            {
                Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The fleet GUID is invalid");
                yield break;
            }

            IGameEntity gameEntity;
            if (!gameEntityRepositoryService.TryGetValue(fleetGUID, out gameEntity))
            {
                Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The fleet could not be found in the repository");
                yield break;
            }

            Fleet fleet = gameEntity as Fleet;
            if (fleet == null)
            {
                Diagnostics.LogError(Diagnostics.Flags.Gameplay, "The entity with GUID {0} is not a fleet", fleetGUID);
                yield break;
            }

            Empire empire = fleet.Empire;
            Game.AssertNotNull(empire);

            DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
            Game.AssertNotNull(agency);

            // The heal amount and the hero-ship flag come straight from the order, and the fleet's
            // own empire performs the heal.
            agency.HealFleet(fleet, order.Amount, order.IncludeHeroShip);
        }
    }
}
