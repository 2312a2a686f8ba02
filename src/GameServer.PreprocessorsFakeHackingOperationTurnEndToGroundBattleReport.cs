/*
 * Server-side preprocessors for five order kinds, each returning false to reject its order and
 * true to accept it. Each one first looks up the order's target (hacking operation, encounter,
 * ground battle or quest) in a repository service, and most rejections are logged before
 * returning. Several also act before accepting: encounter finalization posts injure-hero, scrap
 * and parent-state orders and computes remains, the ground-battle methods stamp timer deadlines
 * onto the order and push the server battle state machine, and quest forcing completes and
 * unregisters the quest. Follow-up orders go through player controllers, and the parent-encounter
 * and quest orders use the controller with id "server".
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;

#endregion

public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer
{
    /// <summary>
    /// Accepts a turn-end only for a hacking operation that exists and still has a step left to
    /// run.
    /// </summary>
    private bool FakeHackingOperationTurnEndPreprocessor(OrderFakeHackingOperationTurnEnd order)
    {
        // A missing hacking service is asserted rather than turned into a rejection.
        IHackingService service = Services.GetService<IHackingService>();
        Game.AssertNotNull(service);

        HackingOperation hackingOperationByGUID = service.GetHackingOperationByGUID(order.OperationGUID);
        if (hackingOperationByGUID == null)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve HackingOperation#{2}", (object)GetType(), (object)order.GetType(), (object)order.OperationGUID);
            return false;
        }

        // CurrentStepIndex acts as a cursor into Steps, so equal to the length means every step is
        // consumed: with 3 steps, index 2 passes and index 3 is rejected.
        if (hackingOperationByGUID.CurrentStepIndex >= hackingOperationByGUID.Steps.Length)
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is already finished.", (object)GetType(), (object)order.GetType(), (object)hackingOperationByGUID);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Besides validating, this performs the retreat cleanup and remains computation. Those side
    /// effects happen before the server repository check, so a later false return does not undo
    /// orders already posted.
    /// </summary>
    private bool FinalizeEncounterPreprocessor(OrderFinalizeEncounter order)
    {
        IEncounterRepositoryService service = Services.GetService<IEncounterRepositoryService>();
        if (service == null)
        {
            Diagnostics.LogError(Diagnostics.Flags.Game, "The game entity repository cannot be found");
            return false;
        }

        if (!order.EncounterGUID.IsValid)
        {
            Diagnostics.LogError(Diagnostics.Flags.Game, "The encounter GUID is not valid");
            return false;
        }

        Encounter encounter = null;
        if (!service.TryGetValue(order.EncounterGUID, out encounter))
        {
            Diagnostics.LogError(Diagnostics.Flags.Game, "The encounter with GUID {0} is not registered", order.EncounterGUID);
            return false;
        }

        // TryGetValue can succeed with a null value; then all cleanup is skipped and only the
        // server repository check runs.
        if (encounter != null)
        {
            if (!encounter.IsSimpleEncounter)
            {
                // Without a pathfinding service, non-simple encounters skip retreat handling
                // entirely and go straight to the parent and remains steps.
                IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
                if (pathfindingService != null)
                {
                    for (int i = 0; i < encounter.Groups.Length; i++)
                    {
                        EncounterGroup group = encounter.Groups[i];
                        // Only groups that retreated are processed; other groups keep their ships.
                        if (group.HasRetreated())
                        {
                            for (int j = 0; j < group.Contenders.Count; j++)
                            {
                                EncounterContender contender = group.Contenders[j];
                                // Ship GUIDs are gathered per contender, so each contender gets at
                                // most one scrap order, posted to its own empire.
                                List<GameEntityGUID> guids = new List<GameEntityGUID>();
                                for (int k = 0; k < contender.Garrisons.Length; k++)
                                {
                                    EncounterGarrison garrison = contender.Garrisons[k];
                                    // Garrisons that took no part in the encounter are left
                                    // untouched.
                                    if (!garrison.InvolvedInEncounter)
                                    {
                                        continue;
                                    }

                                    Fleet fleet;
                                    // ApplyEncounterRetreat runs only for a fleet that is not
                                    // destroyed, thanks to short-circuiting. Its ships are handled
                                    // below only if that retreat toward the estimated escape node
                                    // fails.
                                    if ((fleet = (garrison.Garrison as Fleet)) != null && !fleet.IsDestroyed && !fleet.ApplyEncounterRetreat(encounter, garrison.EstimatedEscapeNode))
                                    {
                                        foreach (IEncounterShipRequestedData shipData in garrison.ShipsData)
                                        {
                                            HeroShip heroShip;
                                            Mothership mothership;
                                            Order injureHeroOrder;
                                            // Ships of a failed retreat fall into three cases:
                                            // hero ships get an injure-hero order instead of
                                            // scrapping, motherships already marked for wreckage
                                            // or wrecked by some empire (index 0 or above) are
                                            // skipped, and other existing ships active in the
                                            // encounter are queued for scrapping.
                                            if ((heroShip = (shipData.Ship as HeroShip)) != null)
                                            {
                                                injureHeroOrder = new OrderInjureHero(contender.Empire.Index, heroShip.Hero, true);
                                                contender.Empire.PlayerControllers.Server.PostOrder(injureHeroOrder);
                                            }
                                            else if ((mothership = (shipData.Ship as Mothership)) != null && (mothership.IsMarkedForWreckage || mothership.EmpireWhichWreckedIndex >= 0))
                                            {
                                            }
                                            else if (shipData.Ship != null && shipData.ActiveInEncounter)
                                            {
                                                guids.Add(shipData.ShipGUID);
                                            }
                                        }
                                    }
                                }
                                // An empty list posts nothing, for example when every ship was a
                                // hero or a wrecked mothership.
                                if (guids.Count > 0)
                                {
                                    OrderScrapShips contenderScrapOrder = new OrderScrapShips(contender.Empire.Index, guids.ToArray(), feedBackToSpawnEmpire: false, withWreckage: true, productionTribute: false);
                                    contender.Empire.PlayerControllers.Server.PostOrder(contenderScrapOrder);
                                }
                            }
                        } // end if group retreated = true
                    } // end for loop groups
                } // end pathfinding service != null
            } // end simple encounter = false
            else
            {   // we are simple encounter = true
                // Simple encounters test the leader's EncounterMode instead of HasRetreated and
                // work on the group's initial setup ships rather than per-garrison ship data.
                for (int g = 0; g < encounter.Groups.Length; g++)
                {
                    EncounterGroup simpleGroup = encounter.Groups[g];
                    if (simpleGroup.Leader.EncounterMode == EncounterMode.Retreat)
                    {
                        List<Ship> initialSetupShips = simpleGroup.GetInitialSetupShips();
                        Fleet groupFleet;
                        // The fleet comes from the first setup ship's garrison, so the list must
                        // hold at least one ship. Retreat is attempted with no escape node, and a
                        // failure is logged as unexpected before the same hero, mothership and
                        // scrap split runs.
                        if ((groupFleet = (initialSetupShips[0].Garrison as Fleet)) != null && !groupFleet.ApplyEncounterRetreat(encounter, null))
                        {
                            Diagnostics.LogWarning("Failed retreat during simple encounter, this should not be possible");
                            // The capacity is the setup ship count, the most the list can hold.
                            List<GameEntityGUID> shipGuidsToScrap = new List<GameEntityGUID>(initialSetupShips.Count);
                            for (int ad = 0; ad < initialSetupShips.Count; ad++)
                            {
                                HeroShip setupHeroShip;
                                Mothership setupMothership;
                                Order setupInjureHeroOrder;
                                // Unlike the non-simple branch, no ActiveInEncounter or null check
                                // filters the scrap list. All orders target the leader's empire.
                                if ((setupHeroShip = (initialSetupShips[ad] as HeroShip)) != null)
                                {
                                    setupInjureHeroOrder = new OrderInjureHero(simpleGroup.Leader.Empire.Index, setupHeroShip.Hero, true);
                                    simpleGroup.Leader.Empire.PlayerControllers.Server.PostOrder(setupInjureHeroOrder);
                                }
                                else if ((setupMothership = (initialSetupShips[ad] as Mothership)) != null && (setupMothership.IsMarkedForWreckage || setupMothership.EmpireWhichWreckedIndex >= 0))
                                {
                                }
                                else
                                {
                                    shipGuidsToScrap.Add(initialSetupShips[ad].GUID);
                                }
                            }
                            // Posted unconditionally, so the order can carry an empty array when
                            // every setup ship was a hero or a wrecked mothership.
                            OrderScrapShips groupScrapOrder = new OrderScrapShips(simpleGroup.Leader.Empire.Index, shipGuidsToScrap.ToArray(), feedBackToSpawnEmpire: false, withWreckage: true, productionTribute: false);
                            simpleGroup.Leader.Empire.PlayerControllers.Server.PostOrder(groupScrapOrder);
                        }
                    }
                }
            }
            // A nested encounter marks its parent Finished through the server controller;
            // encounters without a valid parent GUID skip this.
            if (encounter.ParentEncounterGUID.IsValid)
            {
                IPlayerControllerRepositoryControl playerControllerRepositoryControl = Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
                // The result is asserted non-null, but the cast to
                // IPlayerControllerRepositoryControl is not checked before use.
                PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById("server");
                AssertNotNull(playerControllerById);

                OrderSetEncounterState orderXX = new OrderSetEncounterState(encounter.ParentEncounterGUID, EncounterState.Finished);
                playerControllerById.PostOrder(orderXX);
            }
            // Remains are computed for every non-null encounter, after any retreat, scrap and
            // parent orders have been posted.
            EncounterRemainsDefinition remainsDefinition = RemainsDefinition.GetRemainsDefinition(EncounterRemainsDefinition.RemainsDefinitionReference) as EncounterRemainsDefinition;
            Game.AssertNotNull(remainsDefinition);
            remainsDefinition.ServerCompute(encounter);
        }
        // The encounter must also be registered on the server side; the retrieved ServerEncounter
        // is used only as proof of registration.
        IServerEncounterRepositoryService serverEncounterRepository = Services.GetService<IServerEncounterRepositoryService>();
        if (serverEncounterRepository == null)
        {
            Diagnostics.LogError(Diagnostics.Flags.Game, "The game entity repository cannot be found");
            return false;
        }
        ServerEncounter registeredServerEncounter = null;
        if (!serverEncounterRepository.TryGetValue(order.EncounterGUID, out registeredServerEncounter))
        {
            Diagnostics.LogError(Diagnostics.Flags.Game, "The serverEncounter with GUID {0} is not registered", order.EncounterGUID);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Needs both the shared GroundBattle and its ServerGroundBattle under the same GUID. The state
    /// change at the end runs only when both are found.
    /// </summary>
    private bool FinishGroundBattlePreprocessor(OrderFinishGroundBattle order)
    {
        IGroundBattleRepositoryService service = Services.GetService<IGroundBattleRepositoryService>();
        Game.AssertNotNull(service);
        GroundBattle battle;
        if (!service.TryGetValue(order.GroundBattleGUID, out battle))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve GroundBattle #{2}", (object)GetType(), (object)order.GetType(), (object)order.GroundBattleGUID);
            return false;
        }
        IServerGroundBattleRepositoryService serverGroundBattleRepository = Services.GetService<IServerGroundBattleRepositoryService>();
        Game.AssertNotNull(serverGroundBattleRepository);
        ServerGroundBattle serverBattle;
        if (!serverGroundBattleRepository.TryGetValue(order.GroundBattleGUID, out serverBattle))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve ServerGroundBattle #{2}", (object)GetType(), (object)order.GetType(), (object)order.GroundBattleGUID);
            return false;
        }

        // Only an attacker victory gets an outcome deadline, and only when the session's lobby
        // enables the timer. With Game.Time 120 and a duration of 30 the limit is 150; a missing
        // duration defaults to 0, making the limit the current time.
        if (order.State == GroundBattleState.AttackerVictory)
        {
            var sessionService = Services.GetService<ISessionService>();
            if (sessionService != null && sessionService.Session != null)
            {
                var useTimer = sessionService.Session.GetLobbyData<bool>(LobbyData.GameSettings.BattleOutcomeTimer, false);
                if (useTimer)
                {
                    order.OutcomeTimeLimit = Game.Time + sessionService.Session.GetLobbyData<float>(LobbyData.GameSettings.BattleOutcomeTimerDuration, 0f);
                }
            }
        }

        // Remains are computed only once a battle report exists. A pirate defender additionally
        // gets pirate lair remains, unless the order's state is Standy.
        if (battle.BattleReport != null)
        {
            GroundBattleRemainsDefinition remainsDefinition = RemainsDefinition.GetRemainsDefinition(GroundBattleRemainsDefinition.RemainsDefinitionReference) as GroundBattleRemainsDefinition;
            Game.AssertNotNull(remainsDefinition);
            remainsDefinition.ServerCompute(battle);
            if (battle.DefenderEmpire is PirateEmpire && order.State != GroundBattleState.Standy)
            {//PirateLairRemainsDefinition
                PirateLairRemainsDefinition remainsPirateDefinition = RemainsDefinition.GetRemainsDefinition(PirateLairRemainsDefinition.RemainsDefinitionReference) as PirateLairRemainsDefinition;
                Game.AssertNotNull(remainsPirateDefinition);
                remainsPirateDefinition.ServerCompute(battle);
            }
        }

        // The server battle switches to the finished state after any remains are computed, with an
        // empty argument array.
        serverBattle.PostStateChange(typeof(ServerGroundBattleState_Finished), new object[0]);
        return true;
    }

    /// <summary>
    /// Every lookup runs before the quest is touched, so a rejected order leaves the quest
    /// executable unchanged.
    /// </summary>
    private bool ForceQuestCompletionPreprocessor(OrderForceQuestCompletion order)
    {
        IQuestRepositoryService service = Services.GetService<IQuestRepositoryService>();
        if (service == null)
        {
            Game.LogWarning("preprocessor failed because the quest repository service is not available.");
            return false;
        }

        IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
        if (questManagementService == null)
        {
            Game.LogWarning("preprocessor failed because the quest management service is not available.");
            return false;
        }

        QuestExecutable questExecutable = service.GetQuestExecutable(order.QuestInstanceID);
        if (questExecutable == null)
        {
            Game.LogWarning("preprocessor failed because the quest executable #{0} does not exist.", order.QuestInstanceID);
            return false;
        }

        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        IPlayerControllerRepositoryControl playerControllerRepositoryControl = playerControllerRepositoryService as IPlayerControllerRepositoryControl;
        if (playerControllerRepositoryControl == null)
        {
            Game.LogWarning("preprocessor failed because the player IPlayerControllerRepositoryControl could not be found.");
            return false;
        }

        PlayerController playerControllerById = playerControllerRepositoryControl.GetPlayerControllerById("server");
        if (playerControllerById == null)
        {
            Game.LogWarning("preprocessor failed because the server player controller could not be found.");
            return false;
        }

        // The call order matters: completion is forced for the winner, instructions are posted,
        // and the complete-quest order is built afterwards. Triggers are then activated, and the
        // executable is unregistered last.
        questExecutable.ForceCompletion(order.WinnerEmpireIndex);
        questManagementService.PostInstructions(questExecutable);
        // Quests and States are read after ForceCompletion, so the order carries the
        // forced-completion results.
        OrderCompleteQuest completeQuestOrder = new OrderCompleteQuest(order.QuestInstanceID, questExecutable.Quests, questExecutable.States, order.RemoveMarkers);
        playerControllerById.PostOrder(completeQuestOrder);
        questManagementService.ActivateTriggers(questExecutable);
        questManagementService.Unregister(questExecutable);
        return true;
    }

    private bool GroundBattleReportPreprocessor(OrderGroundBattleReport order)
    {
        // An invalid GUID is rejected before any repository lookup.
        if (!order.GroundBattleGUID.IsValid)
        {
            Game.LogWarning("ground battle guid is not valid");
            return false;
        }

        IServerGroundBattleRepositoryService service = Services.GetService<IServerGroundBattleRepositoryService>();
        Game.AssertNotNull(service);

        ServerGroundBattle battle;
        if (!service.TryGetValue(order.GroundBattleGUID, out battle))
        {
            Game.LogWarning("server ground battle was not found in repository");
            return false;
        }

        // Only the presence of a defender system is checked; the returned system is not used here.
        if ((battle.TryRetrieveDefenderSystem()) == null)
        {
            Game.LogWarning("cannot find the defender system");
            return false;
        }

        // Unlike the finish preprocessor, the replay deadline is set for every accepted report,
        // whatever the battle outcome, whenever the lobby enables the timer.
        var sessionService = Services.GetService<ISessionService>();
        if (sessionService != null && sessionService.Session != null)
        {
            var useTimer = sessionService.Session.GetLobbyData<bool>(LobbyData.GameSettings.BattleOutcomeTimer, false);
            if (useTimer)
                order.ReplayTimeLimit = Game.Time + sessionService.Session.GetLobbyData<float>(LobbyData.GameSettings.BattleOutcomeTimerDuration, 0f);
        }

        // A replayable battle keeps its current state here. Otherwise a finished report moves it
        // to ServerGroundBattleState_Finish with the outcome derived from the report, and an
        // unfinished one waits for the next turn.
        if (!battle.CanBeReplayed)
        {
            if (battle.BattleReport.IsFinished)
            {
                GroundBattleState stateFromReport = battle.BattleReport.GetStateFromReport();
                battle.PostStateChange(typeof(ServerGroundBattleState_Finish), stateFromReport);
            }
            else
            {
                battle.PostStateChange(typeof(ServerGroundBattleState_WaitForNextTurn));
            }
        }
        return true;
    }
}
