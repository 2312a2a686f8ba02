/*
 * Applies diplomacy and quest orders as coroutine processors, each of which checks the order,
 * looks up its target through a game service and changes it in place. The contract processors
 * fetch a contract from the contract repository by GUID, and they stop with a logged error when
 * the GUID is invalid or the lookup fails. A relation-state change is written to both empires'
 * foreign-affairs departments so that the two sides agree. The quest processors strip quest
 * effects and markers, store the new quest states, record completions in each empire's journal,
 * raise events and raise completion counters. Every processor yields nothing in between, so it
 * finishes on its first step.
 */
using System;
using System.Collections;
using System.ComponentModel;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;

    public partial class GameClient : GameInterface, IGameClient, IGameInterface, IDisposable
    {
        /// <summary>
        /// Changes how many options a contract offers. Growing is always accepted, but shrinking is
        /// refused when any option that would be dropped still holds terms.
        /// </summary>
        private IEnumerator ChangeDiplomaticContractOptionCountProcessor(OrderChangeDiplomaticContractOptionCount order)
        {
            global::Game.Assert(order != null);
            global::Game.Log(order.ToString(), new object[0]);
            // The GUID is checked before the repository lookup, so an invalid GUID never reaches
            // TryGetValue.
            if (!order.ContractGUID.IsValid)
            {
                LogError("Processor failed because the contract GUID is not valid.");
                yield break;
            }
            IDiplomaticContractRepositoryService service = Services.GetService<IDiplomaticContractRepositoryService>();
            GameServer.Assert(service != null);
            DiplomaticContract contract;
            if (!service.TryGetValue(order.ContractGUID, out contract))
            {
                LogError("Processor failed because the contract #{0} could not be retrieved from repository.", new object[]
                {
                    order.ContractGUID
                });
                yield break;
            }
            // Zero and negative counts are rejected, so a contract keeps at least one option.
            if (order.OptionCount <= 0)
            {
                LogError("Processor failed because the new option could is set to 0. Minimal value is 1.");
                yield break;
            }
            // Only the options past the new count are checked. For example, with 4 options and
            // OptionCount 2, indices 2 and 3 are checked, and one non-empty term list aborts the
            // order with the contract unchanged.
            if (order.OptionCount < contract.Options.Count)
            {
                for (Int32 i = order.OptionCount; i < contract.Options.Count; i++)
                {
                    if (contract.Options[i].Terms.Count > 0)
                    {
                        LogError("Processor failed because the option to remove is not empty.");
                        yield break;
                    }
                }
            }
            // An exception from ChangeOptionCount is logged under the diplomacy flag and
            // swallowed, so the coroutine still ends normally.
            try
            {
                IDiplomaticContractManagement contractManagement = contract;
                contractManagement.ChangeOptionCount(order.OptionCount);
            }
            catch (Exception ex)
            {
                Diagnostics.LogException(Diagnostics.Flags.Diplomacy, ex);
            }
            yield break;
        }

        /// <summary>
        /// Charges both empires their empire-point costs, adds those costs to the contract's
        /// investment totals, stores the chosen option and state, and then locks or releases
        /// alliances to match the new state.
        /// </summary>
        private IEnumerator ChangeDiplomaticContractStateProcessor(OrderChangeDiplomaticContractState order)
        {
            global::Game.Assert(order != null);
            global::Game.Log(order.ToString(), new object[0]);
            if (!order.ContractGUID.IsValid)
            {
                global::Game.LogError("Contract GUID is not valid.");
                yield break;
            }
            IDiplomaticContractRepositoryService diplomaticService = Services.GetService<IDiplomaticContractRepositoryService>();
            global::Game.Assert(diplomaticService != null);
            DiplomaticContract contract;
            if (!diplomaticService.TryGetValue(order.ContractGUID, out contract))
            {
                global::Game.LogError("Can't retrieve the contract {0}.", new object[]
                {
                    order.ContractGUID
                });
                yield break;
            }
            global::Game.Assert(contract != null && contract.EmpireWhichProposes != null && contract.EmpireWhichReceives != null);
            DepartmentOfTheTreasury dot = contract.EmpireWhichProposes.GetAgency<DepartmentOfTheTreasury>();
            global::Game.Assert(dot != null);
            // The cost is negated so that a positive cost is taken away; a cost of 30 becomes a
            // transfer of -30. A failed transfer is only logged, and processing continues.
            if (!dot.TryTransferResources(contract.EmpireWhichProposes.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, -order.EmpireWhichProposesEmpirePointCost))
            {
                global::Game.LogError("Transfer resources failed for empire {0}.", new object[]
                {
                    contract.EmpireWhichProposes
                });
            }
            // The investment grows by the full cost whether or not the transfer above succeeded.
            contract.EmpireWhichProposesEmpirePointInvestment += order.EmpireWhichProposesEmpirePointCost;
            dot = contract.EmpireWhichReceives.GetAgency<DepartmentOfTheTreasury>();
            global::Game.Assert(dot != null);
            if (!dot.TryTransferResources(contract.EmpireWhichReceives.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, -order.EmpireWhichReceivesEmpirePointCost))
            {
                global::Game.LogError("Transfer resources failed for empire {0}.", new object[]
                {
                    contract.EmpireWhichReceives
                });
            }
            contract.EmpireWhichReceivesEmpirePointInvestment += order.EmpireWhichReceivesEmpirePointCost;
            // The same repository service is cast to its control interface, which is the one that
            // can set a contract's state.
            IDiplomaticContractRepositoryControl diplomaticServiceControl = Services.GetService<IDiplomaticContractRepositoryService>() as IDiplomaticContractRepositoryControl;
            global::Game.Assert(diplomaticServiceControl != null);
            // The selected index is stored on the contract before the state change, and the same
            // index is also passed to SetDiplomaticContractState.
            contract.SelectedOptionIndex = order.OptionIndex;
            diplomaticServiceControl.SetDiplomaticContractState(contract, order.DiplomaticContractNewState, order.OptionIndex);
            IAllianceRepositoryService allianceService = Services.GetService<IAllianceRepositoryService>();
            // Proposed takes the alliance lock, Signed, Refused and Ignored release it, and
            // Inactive and Negotiation leave it alone. The throwing cases run after the points and
            // state above are already applied.
            switch (order.DiplomaticContractNewState)
            {
                case DiplomaticContractState.Inactive:
                case DiplomaticContractState.Negotiation:
                    yield break;
                case DiplomaticContractState.Proposed:
                    allianceService.GetLockOnAlliances(contract);
                    yield break;
                case DiplomaticContractState.Signed:
                case DiplomaticContractState.Refused:
                case DiplomaticContractState.Ignored:
                    allianceService.ReleaseLockOnAlliances(contract);
                    yield break;
                case DiplomaticContractState.AllianceReview:
                case DiplomaticContractState.Acknowledged:
                    throw new NotImplementedException(order.DiplomaticContractNewState.ToString());
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Applies a batch of term changes to one contract in list order, then sends a single
        /// refresh notification.
        /// </summary>
        private IEnumerator ChangeDiplomaticContractTermsCollectionProcessor(OrderChangeDiplomaticContractTermsCollection order)
        {
            global::Game.Assert(order != null);
            global::Game.Log(order.ToString(), new object[0]);
            if (!order.ContractGUID.IsValid)
            {
                global::Game.LogError("Contract GUID is not valid.");
                yield break;
            }
            // A null or empty change list is rejected before the repository lookup.
            if (order.DiplomaticTermChanges == null || order.DiplomaticTermChanges.Count == 0)
            {
                global::Game.LogError("OrderChangeDiplomaticContractTermsCollection constains no diplomatic term changes.");
                yield break;
            }
            IDiplomaticContractRepositoryService diplomaticService = Services.GetService<IDiplomaticContractRepositoryService>();
            global::Game.Assert(diplomaticService != null);
            DiplomaticContract contract;
            if (!diplomaticService.TryGetValue(order.ContractGUID, out contract))
            {
                global::Game.LogError("Can't retrieve the contract {0}.", new object[]
                {
                    order.ContractGUID
                });
                yield break;
            }
            IDiplomaticContractManagement contractManagement = contract;
            global::Game.Assert(contractManagement != null);
            for (Int32 i = 0; i < order.DiplomaticTermChanges.Count; i++)
            {
                DiplomaticTermChange diplomaticTermChange = order.DiplomaticTermChanges[i];
                contractManagement.ApplyDiplomaticTermChange(diplomaticTermChange);
            }
            // A single Refresh notification carrying the whole change list follows all the
            // changes, so listeners see the final term collection rather than each step.
            contract.NotifyTermCollectionChange(CollectionChangeAction.Refresh, order.DiplomaticTermChanges);
            yield break;
        }

        /// <summary>
        /// Sets the same named relation state on both sides of a pair of empires.
        /// </summary>
        private IEnumerator ChangeDiplomaticRelationStateProcessor(OrderChangeDiplomaticRelationState order)
        {
            Empire initiatorEmpire;
            Empire targetEmpire;
            // Any exception from the two lookups, such as an index outside the empire list, is
            // caught and ends the processor without a change.
            try
            {
                initiatorEmpire = this.Game.Empires[order.InitiatorEmpireIndex];
                targetEmpire = this.Game.Empires[order.TargetEmpireIndex];
            }
            catch
            {
                Diagnostics.LogError("OrderChangeDiplomaticRelationState, Empire index are invalid.");
                yield break;
            }
            DepartmentOfForeignAffairs initiatorForeignAffairs = initiatorEmpire.GetAgency<DepartmentOfForeignAffairs>();
            // Each side is updated from its own department, and an empire that has no
            // foreign-affairs agency is skipped without a message.
            if (initiatorForeignAffairs != null)
            {
                initiatorForeignAffairs.SetDiplomaticRelationState(targetEmpire, order.NewDiplomaticRelationStateName, order.Notify, null);
            }
            DepartmentOfForeignAffairs targetForeignAffairs = targetEmpire.GetAgency<DepartmentOfForeignAffairs>();
            if (targetForeignAffairs != null)
            {
                targetForeignAffairs.SetDiplomaticRelationState(initiatorEmpire, order.NewDiplomaticRelationStateName, order.Notify, null);
            }
            yield break;
        }

        /// <summary>
        /// Removes a quest instance's effects and markers and leaves the quest states and journals
        /// untouched.
        /// </summary>
        private IEnumerator CleanupQuestProcessor(OrderCleanupQuest order)
        {
            IQuestManagementService questManagement = Services.GetService<IQuestManagementService>();
            global::Game.AssertNotNull(questManagement);
            questManagement.RemoveEffectsOfQuest(order.QuestInstanceID);
            questManagement.RemoveMarkersOfQuest(order.QuestInstanceID);
            yield break;
        }

        /// <summary>
        /// Finishes a quest instance. It removes its effects, stores the ordered state and
        /// completion turn on each quest, records completions and counters per empire, and tells
        /// the quest service that the instance and possibly the metaplot ended.
        /// </summary>
        private IEnumerator CompleteQuestProcessor(OrderCompleteQuest order)
        {
            IQuestManagementService questManagement = Services.GetService<IQuestManagementService>();
            global::Game.AssertNotNull(questManagement);
            questManagement.RemoveEffectsOfQuest(order.QuestInstanceID);
            // Markers are removed only when the order asks for it, while effects are always
            // removed.
            if (order.RemoveMarkers)
            {
                questManagement.RemoveMarkersOfQuest(order.QuestInstanceID);
            }
            // The quests array runs parallel to QuestGUIDs, and QuestStates is read at the same
            // index, so it needs at least as many entries.
            Quest[] quests = new Quest[order.QuestGUIDs.Length];
            StaticString metaplotName = StaticString.Empty;
            for (Int32 i = 0; i < order.QuestGUIDs.Length; i++)
            {
                GameEntityGUID questGUID = order.QuestGUIDs[i];
                global::Game.Assert(questGUID.IsValid, "The quest entity guid should be valid.");
                IQuestRepositoryService questRepository = Services.GetService<IQuestRepositoryService>();
                Quest quest;
                // When the repository is missing or the lookup fails, that slot stays null; in the
                // second loop, reading its empire index throws, and the handler there catches it,
                // so the quest is skipped.
                if (questRepository != null && questRepository.TryGetValue(questGUID, out quest))
                {
                    // The metaplot name comes from the first quest found. If the quest at index 0
                    // is missing and the one at index 1 is found, index 1 supplies the name.
                    if (StaticString.IsNullOrEmpty(metaplotName))
                    {
                        metaplotName = quest.QuestDefinition.Name;
                    }
                    quests[i] = quest;
                    quest.State = order.QuestStates[i];
                    quest.TurnWhenCompleted = order.Turn;
                    quest.NotifyQuestUpdated();
                }
            }
            for (Int32 i = 0; i < quests.Length; i++)
            {
                Quest completedQuest = quests[i];
                // Each quest runs in its own try block, so an exception on one quest is logged and
                // the remaining quests are still processed.
                try
                {
                    Empire empire = this.Game.Empires[completedQuest.EmpireIndex];
                    DepartmentOfInternalAffairs departmentOfInternalAffairs = empire.GetAgency<DepartmentOfInternalAffairs>();
                    if (departmentOfInternalAffairs != null)
                    {
                        departmentOfInternalAffairs.QuestJournal.Complete(completedQuest);
                        IEventService eventService = Services.GetService<IEventService>();
                        if (eventService != null)
                        {
                            // The quest definition's category picks one event: narrative event,
                            // deed, or any other quest.
                            if (completedQuest.QuestDefinition.Category == QuestDefinition.CategoryNarrativeEvent)
                            {
                                eventService.Notify(new EventNarrativeEventCompleted(empire, completedQuest));
                            }
                            else if (completedQuest.QuestDefinition.Category == QuestDefinition.CategoryDeed)
                            {
                                eventService.Notify(new EventDeedCompleted(empire, completedQuest));
                                // Deeds count only when their state is Completed. The current
                                // value is read and the base is set one higher, so 3 becomes 4,
                                // and the refresh then recomputes the empire's properties.
                                if (completedQuest.State == QuestState.Completed)
                                {
                                    Single deedsAchieved = empire.GetPropertyValue(SimulationProperties.Empire.DeedsAchieved);
                                    empire.SetPropertyBaseValue(SimulationProperties.Empire.DeedsAchieved, deedsAchieved + 1f);
                                    empire.Refresh(false);
                                }
                            }
                            else
                            {
                                eventService.Notify(new EventQuestCompleted(empire, completedQuest));
                                // Tutorial and hidden quests raise their event but add nothing to
                                // the completed-quests counter.
                                if (!(completedQuest.QuestDefinition is TutorialDefinition) && !completedQuest.QuestDefinition.Hidden)
                                {
                                    Single questsCompleted = empire.GetPropertyValue(SimulationProperties.Empire.QuestsCompleted);
                                    empire.SetPropertyBaseValue(SimulationProperties.Empire.QuestsCompleted, questsCompleted + 1f);
                                    empire.Refresh(false);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    global::Game.LogException(ex);
                }
            }
            // The end of the metaplot is detected only through the first found quest's definition
            // name.
            if (metaplotName == GameClient.MetaplotEndQuestName)
            {
                IEventService eventService = Services.GetService<IEventService>();
                if (eventService != null)
                {
                    eventService.Notify(new EventMetaplotFinished());
                }
                questManagement.NotifyMetaplotFinished();
            }
            // The instance is reported finished in every case, after all quests are handled.
            questManagement.NotifyQuestFinished(order.QuestInstanceID);
            yield break;
        }
    }
