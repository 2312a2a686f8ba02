/*
 * Handles four kinds of client-side orders as coroutines: answering a forced truce in a war,
 * adding or removing a simulation descriptor on entities, creating and registering a node effect
 * over game nodes, and adding a quest effect. Each processor checks its order, fetches services
 * and databases through the global locators, and logs then stops with yield break at the first
 * failure. None yields a value, so each one runs to its end on its first MoveNext. They keep no
 * fields of their own; any shared state lives in the services they reach.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;

public partial class GameClient : GameInterface, IGameClient
{
        /// <summary>
        /// Steps run in a fixed order: validate the war GUID, find the war instance, move its
        /// pending force truce to the requested state, notify every empire on both sides, then
        /// apply the client effect. The state change comes before notifying, so events carry the
        /// already accepted state. An effect failure comes after the events, so listeners can hear
        /// of an answer whose effects were not applied.
        /// </summary>
        private IEnumerator AnswerForceTruceProcessor(OrderAnswerForceTruce order)
        {
            Game.Assert(order != null);
            Game.Log(order.ToString(), new object[0]);
            // Rejecting an invalid GUID here avoids a repository lookup with a key that cannot
            // match any war instance.
            if (!order.WarInstanteGUID.IsValid)
            {
                Game.LogError("Processor failed because the war instance GUID in not valid.", new object[0]);
                yield break;
            }
            IDiplomaticWarRepositoryService diplomaticWarRepositoryService = global::Cyrotor.Unity.Framework.Services.GetService<IDiplomaticWarRepositoryService>();
            WarInstance warInstance;
            if (!diplomaticWarRepositoryService.TryGetWarInstance(order.WarInstanteGUID, out warInstance))
            {
                Game.LogError("Processor failed because WarInstance#{0} could not be found in repository.", new object[]
                {
                    order.WarInstanteGUID
                });
                yield break;
            }
            // The order only answers a truce already attached to the war; without one there is
            // nothing to change state on.
            if (warInstance.ForceTruce == null)
            {
                Game.LogError("Processor failed because WarInstance#{0} has no pending force truce.", new object[]
                {
                    order.WarInstanteGUID
                });
                yield break;
            }
            // The false argument is passed through unchanged to TryChangeState. A refused
            // transition is only a warning, and nothing after it runs: no events, no effects.
            if (!warInstance.ForceTruce.TryChangeState(order.NewState, false))
            {
                Game.LogWarning("Processor failed because WarInstance#{0} already has a force truce running which cannot go to state '{1}'.", new object[]
                {
                    order.WarInstanteGUID,
                    order.NewState
                });
                yield break;
            }
            IEventService eventService = global::Cyrotor.Unity.Framework.Services.GetService<IEventService>();
            // Notification is optional. With no event service the processor skips straight to
            // applying the effect rather than failing.
            if (eventService != null)
            {
                WarGroup winnerWarGroup = warInstance.WinnerWarGroup;
                WarGroup looserWarGroup = warInstance.LooserWarGroup;
                // Both compensation sequences are turned into lists once. Every event below then
                // gets the same two list instances instead of enumerating the groups again per
                // empire.
                List<global::System.Collections.Generic.KeyValuePair<GameEntityGUID, float>> winnerCompensations = winnerWarGroup.EnumerateCompensationsPerEntity().ToList<global::System.Collections.Generic.KeyValuePair<GameEntityGUID, float>>();
                List<global::System.Collections.Generic.KeyValuePair<GameEntityGUID, float>> looserCompensations = looserWarGroup.EnumerateCompensationsPerEntity().ToList<global::System.Collections.Generic.KeyValuePair<GameEntityGUID, float>>();
                // Remaining compensation is the loser's absolute war exhaust minus the net
                // compensation already in place (loser total minus winner total), floored at zero.
                // Example: exhaust -30, loser total 12, winner total 4 gives 30 - (12 - 4) = 22.
                // With a net compensation of 35 it gives 30 - 35 = -5, clamped to 0.
                float remainingCompensation = Mathf.Max(Mathf.Abs(looserWarGroup.WarExhaust) - (looserWarGroup.GetTotalWarExhaustCompensation() - winnerWarGroup.GetTotalWarExhaustCompensation()), 0f);
                // One event goes to each empire in the winner group and then each in the loser
                // group. All carry identical data, with the truce target's empire as the second
                // argument and the loser's signed exhaust.
                foreach (WarEmpire winnerWarEmpire in winnerWarGroup)
                {
                    eventService.Notify(new EventForceTruceAnswered(winnerWarEmpire.Empire, warInstance.ForceTruce.Target.Empire, order.NewState, warInstance.ForceTruce.DiplomaticTributes, looserCompensations, winnerCompensations, looserWarGroup.WarExhaust, remainingCompensation));
                }
                foreach (WarEmpire loserWarEmpire in looserWarGroup)
                {
                    eventService.Notify(new EventForceTruceAnswered(loserWarEmpire.Empire, warInstance.ForceTruce.Target.Empire, order.NewState, warInstance.ForceTruce.DiplomaticTributes, looserCompensations, winnerCompensations, looserWarGroup.WarExhaust, remainingCompensation));
                }
            }
            // Applying the effect is the last step; on failure it logs an error, and the already
            // changed state and sent events stay as they are.
            if (!warInstance.ForceTruce.TryApplyClientEffect())
            {
                Game.LogError("Processor failed because WarInstance#{0} force truce could not apply its effects..", new object[]
                {
                    order.WarInstanteGUID
                });
                yield break;
            }
            yield break;
        }

        /// <summary>
        /// Every target is resolved to a simulation object before any is changed. A single invalid
        /// GUID, missing entity or entity without a simulation object aborts the whole order, so
        /// the descriptor is added to or removed from all targets or none. An empty target list
        /// does nothing and logs nothing.
        /// </summary>
        private IEnumerator ApplyDescriptorProcessor(OrderApplyDescriptor order)
        {
            IGameEntityRepositoryService gameEntityRepositoryService = global::Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
            if (gameEntityRepositoryService == null)
            {
                global::Cyrotor.Diagnostics.LogError(Diagnostics.Flags.GameClient, "The game entity repository cannot be found");
            }
            else
            {
                IDatabase<SimulationDescriptor> database = global::Cyrotor.Unity.Framework.Databases.GetDatabase<SimulationDescriptor>(false);
                SimulationDescriptor descriptor = null;
                if (!database.TryGetValue(order.DescriptorName, out descriptor))
                {
                    global::Cyrotor.Diagnostics.LogError(Diagnostics.Flags.GameClient, "There is no descriptor named {0} in the database.", order.DescriptorName);
                }
                else
                {
                    // This array is filled in the same index order as order.Targets and is read
                    // only after the loop finishes without an abort.
                    SimulationObject[] targetObjects = new SimulationObject[order.Targets.Length];
                    for (int i = 0; i < order.Targets.Length; i++)
                    {
                        GameEntityGUID gameEntityGUID = order.Targets[i];
                        if (!gameEntityGUID.IsValid)
                        {
                            global::Cyrotor.Diagnostics.LogError(Diagnostics.Flags.GameClient, "One of the targets has an invalid GUID.");
                            yield break;
                        }
                        IGameEntity gameEntity = null;
                        if (!gameEntityRepositoryService.TryGetValue(gameEntityGUID, out gameEntity))
                        {
                            global::Cyrotor.Diagnostics.LogError(Diagnostics.Flags.GameClient, "The entity could not be found in the repository");
                            yield break;
                        }
                        SimulationObject simulationObject = null;
                        // An entity can expose its simulation object in two ways; the wrapper type
                        // is checked first and the provider interface only if that cast fails.
                        SimulationObjectWrapper simulationObjectWrapper = gameEntity as SimulationObjectWrapper;
                        if (simulationObjectWrapper != null)
                        {
                            simulationObject = simulationObjectWrapper.SimulationObject;
                        }
                        else
                        {
                            ISimulationObjectProvider simulationObjectProvider = gameEntity as ISimulationObjectProvider;
                            if (simulationObjectProvider != null)
                            {
                                simulationObject = simulationObjectProvider.SimulationObject;
                            }
                        }
                        if (simulationObject == null)
                        {
                            global::Cyrotor.Diagnostics.LogError(Diagnostics.Flags.GameClient, "The entity#{0} is not a simulation object", gameEntityGUID);
                            yield break;
                        }
                        targetObjects[i] = simulationObject;
                    }
                    // The Remove flag picks the direction for all targets. Each object is
                    // refreshed right after its own change, one target at a time.
                    if (order.Remove)
                    {
                        for (int j = 0; j < targetObjects.Length; j++)
                        {
                            targetObjects[j].RemoveDescriptor(descriptor);
                            targetObjects[j].Refresh();
                        }
                    }
                    else
                    {
                        for (int k = 0; k < targetObjects.Length; k++)
                        {
                            targetObjects[k].AddDescriptor(descriptor);
                            targetObjects[k].Refresh();
                        }
                    }
                }
            }
            yield break;
        }

        /// <summary>
        /// Checks run from the cheapest outward: entity repository, order GUID, node effect
        /// repository, definition lookup, then each target. Failures before the target loop log
        /// warnings, while target failures log errors. Any failure means no node effect is created.
        /// </summary>
        private IEnumerator ApplyNodeEffectProcessor(OrderApplyNodeEffect order)
        {
            IGameEntityRepositoryService gameEntityRepositoryService = global::Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
            if (gameEntityRepositoryService == null)
            {
                global::Cyrotor.Diagnostics.LogWarning(Diagnostics.Flags.GameClient, "The game entity repository cannot be found", new object[0]);
            }
            else if (!order.GUID.IsValid)
            {
                global::Cyrotor.Diagnostics.LogWarning(Diagnostics.Flags.GameClient, "The GUID generation failed.", new object[0]);
            }
            else
            {
                INodeEffectRepositoryService nodeEffectRepositoryService = global::Cyrotor.Unity.Framework.Services.GetService<INodeEffectRepositoryService>();
                if (nodeEffectRepositoryService == null)
                {
                    global::Cyrotor.Diagnostics.LogWarning(Diagnostics.Flags.GameClient, "The node effect repository cannot be found", new object[0]);
                }
                else
                {
                    IDatabase<NodeEffectDefinition> database = global::Cyrotor.Unity.Framework.Databases.GetDatabase<NodeEffectDefinition>(false);
                    NodeEffectDefinition definition;
                    if (!database.TryGetValue(order.DefinitionName, out definition))
                    {
                        global::Cyrotor.Diagnostics.LogWarning(Diagnostics.Flags.GameClient, "There is no NodeEffectDefinition named {0} in the database.", new object[]
                        {
                            order.DefinitionName
                        });
                    }
                    else
                    {
                        // Every target must resolve before the effect is built, so a partly
                        // resolved node list never reaches the constructor.
                        GameNode[] targetNodes = new GameNode[order.Targets.Length];
                        for (int i = 0; i < order.Targets.Length; i++)
                        {
                            GameEntityGUID gameEntityGUID = order.Targets[i];
                            if (!gameEntityGUID.IsValid)
                            {
                                global::Cyrotor.Diagnostics.LogError(Diagnostics.Flags.GameClient, "One of the targets has an invalid GUID.");
                                yield break;
                            }
                            GameNode resolvedNode = null;
                            // The typed lookup fails both for a missing entity and for one that is
                            // not a GameNode, as its log message says, and either case ends the
                            // order.
                            if (!gameEntityRepositoryService.TryGetValue<GameNode>(gameEntityGUID, out resolvedNode))
                            {
                                global::Cyrotor.Diagnostics.LogError(Diagnostics.Flags.GameClient, "The entity could not be found in the repository or is not a game node.");
                                yield break;
                            }
                            targetNodes[i] = resolvedNode;
                        }
                        // The effect takes the GUID chosen in the order, not a new one, and is
                        // registered through the generic repository interface that the service is
                        // cast to.
                        NodeEffect createdNodeEffect = new NodeEffect(order.GUID, definition, targetNodes);
                        ((IRepositoryService<NodeEffect>)nodeEffectRepositoryService).Register(createdNodeEffect);
                    }
                }
            }
            yield break;
        }

        /// <summary>
        /// Only the GUID is checked before the effect name is looked up. The rest depends on the
        /// definition existing in the QuestEffectDefinition database.
        /// </summary>
        private IEnumerator ApplyQuestEffectProcessor(OrderApplyQuestEffect order)
        {
            if (!order.GUID.IsValid)
            {
                global::Cyrotor.Diagnostics.LogError(Diagnostics.Flags.GameClient, "The GUID is not valid");
            }
            else
            {
                IDatabase<QuestEffectDefinition> database = global::Cyrotor.Unity.Framework.Databases.GetDatabase<QuestEffectDefinition>(false);
                Game.AssertNotNull(database);
                QuestEffectDefinition definition = null;
                // The definition found here serves only to prove that the name exists. AddEffect
                // then receives the name, along with the GUID, quest instance id and context taken
                // straight from the order.
                if (!database.TryGetValue(order.EffectName, out definition))
                {
                    global::Cyrotor.Diagnostics.LogError(Diagnostics.Flags.GameClient, "The quest effect named {0} is not in the database.", order.EffectName);
                }
                else
                {
                    IQuestManagementService service = global::Cyrotor.Unity.Framework.Services.GetService<IQuestManagementService>();
                    Game.AssertNotNull(service);
                    service.AddEffect(order.GUID, order.QuestInstanceId, order.EffectName, order.Context);
                }
            }
            yield break;
        }
}
