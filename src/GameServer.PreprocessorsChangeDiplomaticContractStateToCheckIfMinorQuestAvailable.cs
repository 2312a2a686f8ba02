/*
 * Validates server-side diplomacy and minor-quest orders before they run, returning false to
 * reject an order and otherwise often rewriting the order's own fields, such as its target
 * contract state, option index, empire point costs or quest availability. Each method fetches the
 * services it needs from the global service locator and checks the order's identifiers and indexes
 * against them. Each rejection after the first check is logged as a warning or error. Two paths
 * post follow-up orders through the player controller with id "server": the signed option's term
 * application orders, and war instance creation or destruction. In the contract state preprocessor
 * later steps read the target state that earlier steps may have rewritten, so the order of those
 * steps matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Steam;
using Cyrotor.Unity.Xml;
using Cyrotor.Utilities;
using Newtonsoft.Json;
using UnityEngine;

// Each OrderProcessor attribute pairs an order type with a processor name; the names of the three
// processors shown here match the prefix of their Preprocessor method names, for example
// "ChangeDiplomaticContractState" and ChangeDiplomaticContractStatePreprocessor.
[OrderProcessor(typeof(OrderAIClientStateChange), "AIClientStateChange"), OrderProcessor(typeof(OrderAchieveVictory), "AchieveVictory"), OrderProcessor(typeof(OrderAddDiplomaticPressure), "AddDiplomaticPressure"), OrderProcessor(typeof(OrderAddExperienceToFleets), "AddExperienceToFleets"), OrderProcessor(typeof(OrderAddLevelsToHeroes), "AddLevelsToHeroes"), OrderProcessor(typeof(OrderAddQuestMarkers), "AddQuestMarkers"), OrderProcessor(typeof(OrderAddTradableQuantity), "AddTradableQuantity"), OrderProcessor(typeof(OrderAnswerForceTruce), "AnswerForceTruce"), OrderProcessor(typeof(OrderApplyDescriptor), "ApplyDescriptor"), OrderProcessor(typeof(OrderApplyNodeEffect), "ApplyNodeEffect"), OrderProcessor(typeof(OrderApplyQuestEffect), "ApplyQuestEffect"), OrderProcessor(typeof(OrderApplyStarSystemDefinition), "ApplyStarSystemDefinition"), OrderProcessor(typeof(OrderBuildMinigameTeam), "BuildMinigameTeam"), OrderProcessor(typeof(OrderCancelAttackSystemPirateDiplomaticAction), "CancelAttackSystemPirateDiplomaticAction"), OrderProcessor(typeof(OrderCancelFleetMission), "CancelFleetMission"), OrderProcessor(typeof(OrderCancelHackingOperation), "CancelHackingOperation"), OrderProcessor(typeof(OrderCancelHackingProgram), "CancelHackingProgram"), OrderProcessor(typeof(OrderChangeAllianceName), "ChangeAllianceName"), OrderProcessor(typeof(OrderChangeDiplomaticContractOptionCount), "ChangeDiplomaticContractOptionCount"), OrderProcessor(typeof(OrderChangeDiplomaticContractState), "ChangeDiplomaticContractState"), OrderProcessor(typeof(OrderChangeDiplomaticContractTermsCollection), "ChangeDiplomaticContractTermsCollection"), OrderProcessor(typeof(OrderChangeDiplomaticRelationState), "ChangeDiplomaticRelationState"), OrderProcessor(typeof(OrderCheckIfMinorQuestAvailable), "CheckIfMinorQuestAvailable"), OrderProcessor(typeof(OrderCompleteQuest), "CompleteQuest"), OrderProcessor(typeof(OrderCreateAlliance), "CreateAlliance"), OrderProcessor(typeof(OrderCreateAndInitEncounter), "CreateAndInitEncounter"), OrderProcessor(typeof(OrderCreateCoordinationRequest), "CreateCoordinationRequest"), OrderProcessor(typeof(OrderCreateDiplomaticContract), "CreateDiplomaticContract"), OrderProcessor(typeof(OrderCreateEncounter), "CreateEncounter"), OrderProcessor(typeof(OrderCreateFleetMission), "CreateFleetMission"), OrderProcessor(typeof(OrderCreateGroundBattle), "CreateGroundBattle"), OrderProcessor(typeof(OrderCreateHackingBeacon), "CreateHackingBeacon"), OrderProcessor(typeof(OrderCreateTeam), "CreateTeam"), OrderProcessor(typeof(OrderCreateWarInstance), "CreateWarInstance"), OrderProcessor(typeof(OrderDestroyEncounter), "DestroyEncounter"), OrderProcessor(typeof(OrderDestroyHackingBeacon), "DestroyHackingBeacon"), OrderProcessor(typeof(OrderDestroyHackingOperationBackdoor), "DestroyHackingOperationBackdoor"), OrderProcessor(typeof(OrderDestroyWarInstance), "DestroyWarInstance"), OrderProcessor(typeof(OrderDiplomaticContractAIEvaluation), "DiplomaticContractAIEvaluation"), OrderProcessor(typeof(OrderDiscoverCuriosity), "DiscoverCuriosity"), OrderProcessor(typeof(OrderEliminateEmpire), "EliminateEmpire"), OrderProcessor(typeof(OrderEliminatePirateEmpire), "EliminatePirateEmpire"), OrderProcessor(typeof(OrderFakeHackingOperationTurnEnd), "FakeHackingOperationTurnEnd"), OrderProcessor(typeof(OrderFinalizeEncounter), "FinalizeEncounter"), OrderProcessor(typeof(OrderFinishGroundBattle), "FinishGroundBattle"), OrderProcessor(typeof(OrderForceQuestCompletion), "ForceQuestCompletion"), OrderProcessor(typeof(OrderGroundBattleReport), "GroundBattleReport"), OrderProcessor(typeof(OrderGroundBattleSelectAttackerStrategy), "GroundBattleSelectAttackerStrategy"), OrderProcessor(typeof(OrderGroundBattleSelectDefenderStrategy), "GroundBattleSelectDefenderStrategy"), OrderProcessor(typeof(OrderGroundBattleSetup), "GroundBattleSetup"), OrderProcessor(typeof(OrderHealFleets), "HealFleets"), OrderProcessor(typeof(OrderInformEmpires), "InformEmpires"), OrderProcessor(typeof(OrderJoinAlliance), "JoinAlliance"), OrderProcessor(typeof(OrderJoinEncounter), "JoinEncounter"), OrderProcessor(typeof(OrderJoinWarInstance), "JoinWarInstance"), OrderProcessor(typeof(OrderLeaveAlliance), "LeaveAlliance"), OrderProcessor(typeof(OrderMarkEmpireForElimination), "MarkEmpireForElimination"), OrderProcessor(typeof(OrderPlaceHackingViewer), "PlaceHackingViewer"), OrderProcessor(typeof(OrderProposeForceTruce), "ProposeForceTruce"), OrderProcessor(typeof(OrderPutHeroOnMarket), "PutHeroOnMarket"), OrderProcessor(typeof(OrderPutResourceOnMarket), "PutResourceOnMarket"), OrderProcessor(typeof(OrderPutShipOnMarket), "PutShipOnMarket"), OrderProcessor(typeof(OrderRegisterLesserName), "RegisterLesserName"), OrderProcessor(typeof(OrderRemoveAnomaly), "RemoveAnomaly"), OrderProcessor(typeof(OrderRemoveCoordinationRequest), "RemoveCoordinationRequest"), OrderProcessor(typeof(OrderRemoveCuriosity), "RemoveCuriosity"), OrderProcessor(typeof(OrderRemoveNodeEffect), "RemoveNodeEffect"), OrderProcessor(typeof(OrderRemoveQuestEffect), "RemoveQuestEffect"), OrderProcessor(typeof(OrderRemoveQuestMarkers), "RemoveQuestMarkers"), OrderProcessor(typeof(OrderRemoveQuestMarkersByTarget), "RemoveQuestMarkers"), OrderProcessor(typeof(OrderRenounceAlliance), "RenounceAlliance"), OrderProcessor(typeof(OrderReplayEncounter), "ReplayEncounter"), OrderProcessor(typeof(OrderReplayGroundBattle), "ReplayGroundBattle"), OrderProcessor(typeof(OrderReportEncounter), "ReportEncounter"), OrderProcessor(typeof(OrderReportValidatedEncounter), "ReportValidatedEncounter"), OrderProcessor(typeof(OrderResolveEncounterPlayStatuses), "ResolveEncounterPlayStatuses"), OrderProcessor(typeof(OrderRespondToContextualDiplomaticExchange), "RespondToContextualDiplomaticExchange"), OrderProcessor(typeof(OrderRetrofitPirateFleet), "RetrofitPirateFleet"), OrderProcessor(typeof(OrderRevealEntities), "RevealEntities"), OrderProcessor(typeof(OrderScaleEncounterSpeed), "ScaleEncounterSpeed"), OrderProcessor(typeof(OrderSelectHackingOperationOutcome), "SelectHackingOperationOutcome"), OrderProcessor(typeof(OrderSendEncounterPhaseReport), "SendEncounterPhaseReport"), OrderProcessor(typeof(OrderSetEmpirePlanningEncounter), "SetEmpirePlanningEncounter"), OrderProcessor(typeof(OrderSetEncounterContendersMode), "SetEncounterContendersMode"), OrderProcessor(typeof(OrderSetEncounterContendersState), "SetEncounterContendersState"), OrderProcessor(typeof(OrderSetEncounterPhasesDuration), "SetEncounterPhasesDuration"), OrderProcessor(typeof(OrderSetEncounterState), "SetEncounterState"), OrderProcessor(typeof(OrderSetFleetMinigameTeam), "SetFleetMinigameTeam"), OrderProcessor(typeof(OrderSetInvisibility), "SetInvisibility"), OrderProcessor(typeof(OrderSetMarketplaceTaxRate), "SetMarketplaceTaxRate"), OrderProcessor(typeof(OrderSetOwnership), "SetOwnership"), OrderProcessor(typeof(OrderSetRootsOwner), "SetRootsOwner"), OrderProcessor(typeof(OrderSetSimulationProperty), "SetSimulationProperty"), OrderProcessor(typeof(OrderSpawnAnomaly), "SpawnAnomaly"), OrderProcessor(typeof(OrderSpawnHackingOperationBackdoor), "SpawnHackingOperationBackdoor"), OrderProcessor(typeof(OrderSpawnPirateFleetForAttack), "SpawnPirateFleetForAttack"), OrderProcessor(typeof(OrderSpawnPirateFleets), "SpawnPirateFleets"), OrderProcessor(typeof(OrderSpawnPirateLair), "SpawnPirateLair"), OrderProcessor(typeof(OrderSpawnRemains), "SpawnRemains"), OrderProcessor(typeof(OrderStandByServerGroundBattle), "StandByServerGroundBattle"), OrderProcessor(typeof(OrderStartContextualDiplomaticExchange), "StartContextualDiplomaticExchange"), OrderProcessor(typeof(OrderStartHackingOperation), "StartHackingOperation"), OrderProcessor(typeof(OrderStartHackingProgram), "StartHackingProgram"), OrderProcessor(typeof(OrderStartMarketplaceEvent), "StartMarketplaceEvent"), OrderProcessor(typeof(OrderStartMinigame), "StartMinigame"), OrderProcessor(typeof(OrderSubmitEncounterGroupSetup), "SubmitEncounterGroupSetup"), OrderProcessor(typeof(OrderSwitchFaction), "SwitchFaction"), OrderProcessor(typeof(OrderTerminateHackingOperation), "TerminateHackingOperation"), OrderProcessor(typeof(OrderTransferLocalManpower), "TransferLocalManpower"), OrderProcessor(typeof(OrderTransferWarPoints), "TransferWarPoints"), OrderProcessor(typeof(OrderTransferWarExhaust), "TransferWarExhaust"), OrderProcessor(typeof(OrderTriggerEmpireRebellion), "TriggerEmpireRebellion"), OrderProcessor(typeof(OrderTriggerPopulationEvent), "TriggerPopulationEvent"), OrderProcessor(typeof(OrderUpdateAIDiplomacyTermFeedback), "UpdateAIDiplomacyTermFeedback"), OrderProcessor(typeof(OrderUpdateAutoImprovements), "UpdateAutoImprovements"), OrderProcessor(typeof(OrderUpdateCoordinationRequest), "UpdateCoordinationRequest"), OrderProcessor(typeof(OrderUpdateDustInflation), "UpdateDustInflation"), OrderProcessor(typeof(OrderUpdateEffectZone), "UpdateEffectZone"), OrderProcessor(typeof(OrderUpdateGroundBattleReplayEmpire), "UpdateGroundBattleReplayEmpire"), OrderProcessor(typeof(OrderUpdatePiratePhantomGarrison), "UpdatePiratePhantomGarrison"), OrderProcessor(typeof(OrderUpdateVisibility), "UpdateVisibility"), OrderProcessor(typeof(OrderWarnQuestCompetitors), "WarnQuestCompetitors")]
public partial class GameServer : GameInterface, IServerEncounterRepositoryService, IGameServer, global::Cyrotor.Unity.Framework.IService, IRepositoryService<ServerEncounter>, IEnumerable<ServerEncounter>, global::System.Collections.IEnumerable, IGameInterface, IDisposable
{
	// Validates a requested contract state and settles the final one. Eliminated empires force
	// Inactive, and direct-signature proposals become Signed. An unsignable Signed falls back to
	// another signable ultimatum option, or else to Ignored or Refused. Refused and Ignored return
	// investments, and Signed queues the chosen option's term orders. The final transition check
	// runs on whatever state and option index the earlier steps left on the order.
	private bool ChangeDiplomaticContractStatePreprocessor(OrderChangeDiplomaticContractState order)
	{
		global::Game.Assert(order != null);
		// An invalid GUID is rejected before any repository lookup.
		if (!order.ContractGUID.IsValid)
		{
			global::Game.LogError("ContractGUID is invalid.");
			return false;
		}
		IDiplomaticContractRepositoryService service = global::Cyrotor.Unity.Framework.Services.GetService<IDiplomaticContractRepositoryService>();
		global::Game.Assert(service != null);
		DiplomaticContract contract;
		if (!service.TryGetValue(order.ContractGUID, out contract))
		{
			global::Game.LogError("Can't retrieve the contract {0}.", new object[]
			{
				order.ContractGUID
			});
			return false;
		}
		global::Game.Assert(contract != null && contract.Options != null);
		// A contract without options is rejected whatever the target state is.
		if (contract.Options.Count == 0)
		{
			global::Game.LogError("The contract {0} is empty.", new object[]
			{
				order.ContractGUID
			});
			return false;
		}
		// Counts terms across all options together, not per option.
		int totalTermCount = 0;
		for (int i = 0; i < contract.Options.Count; i++)
		{
			global::Game.AssertNotNull(contract.Options[i].Terms);
			totalTermCount += contract.Options[i].Terms.Count;
		}
		// Only Inactive and Negotiation may be reached with no terms at all. Because the count is
		// a sum, two empty options targeting Proposed are rejected, while one empty option next to
		// an option with three terms passes.
		if (order.DiplomaticContractNewState != DiplomaticContractState.Inactive && order.DiplomaticContractNewState != DiplomaticContractState.Negotiation && totalTermCount == 0)
		{
			global::Game.LogWarning("The contract contains an empty option (state: {0}).", new object[]
			{
				order.DiplomaticContractNewState
			});
			return false;
		}
		// Runs before every Proposed check, so a contract with an eliminated party skips the
		// alliance, cost and ultimatum checks and only has to pass the final transition check to
		// Inactive.
		if (contract.EmpireWhichProposes.HasBeenEliminated || contract.EmpireWhichReceives.HasBeenEliminated)
		{
			order.DiplomaticContractNewState = DiplomaticContractState.Inactive;
		}
		// Ultimatums are exempt from the alliance lock; every other proposition method targeting
		// Proposed is rejected while an involved alliance is locked.
		if (order.DiplomaticContractNewState == DiplomaticContractState.Proposed && contract.GetPropositionMethod() != DiplomaticContract.PropositionMethod.Ultimatum)
		{
			IAllianceRepositoryService service2 = global::Cyrotor.Unity.Framework.Services.GetService<IAllianceRepositoryService>();
			if (service2.IsAllianceLocked(contract))
			{
				global::Game.LogWarning("Preprocessor failed because at least one of the involved alliance is locked due to another pending contract.", new object[0]);
				return false;
			}
		}
		if (order.DiplomaticContractNewState == DiplomaticContractState.Proposed)
		{
			// Each total starts from the negated investment already made and adds every empire
			// point cost. Example: investment 10 and term costs 4 and 3 give -10 + 4 + 3 = -3, so
			// the amount passed to the treasury check below is 3.
			float proposerEmpirePointCost = -contract.EmpireWhichProposesEmpirePointInvestment;
			float receiverEmpirePointCost = -contract.EmpireWhichReceivesEmpirePointInvestment;
			for (int j = 0; j < contract.Options.Count; j++)
			{
				DiplomaticOption diplomaticOption = contract.Options[j];
				for (int k = 0; k < diplomaticOption.Terms.Count; k++)
				{
					DiplomaticTerm diplomaticTerm = diplomaticOption.Terms[k];
					if (diplomaticTerm.DiplomaticCosts != null)
					{
						for (int l = 0; l < diplomaticTerm.DiplomaticCosts.Length; l++)
						{
							IDiplomaticCost diplomaticCost = diplomaticTerm.DiplomaticCosts[l];
							// The double negative keeps only costs whose resource is
							// EmpireEmpirePoint; costs in other resources are skipped here.
							if (!(diplomaticCost.ResourceName != DepartmentOfTheTreasury.Resources.EmpireEmpirePoint))
							{
								// Each cost is evaluated once per empire, so the same term can add
								// different amounts to the proposer and the receiver.
								float valueFor = diplomaticCost.GetValueFor(contract.EmpireWhichProposes, diplomaticTerm);
								proposerEmpirePointCost += valueFor;
								float valueFor2 = diplomaticCost.GetValueFor(contract.EmpireWhichReceives, diplomaticTerm);
								receiverEmpirePointCost += valueFor2;
							}
						}
					}
				}
			}
			global::Game.Assert(contract.EmpireWhichProposes != null && contract.EmpireWhichReceives != null);
			DepartmentOfTheTreasury agency = contract.EmpireWhichProposes.GetAgency<DepartmentOfTheTreasury>();
			global::Game.Assert(agency != null);
			// Passed by ref, so the treasury call may change it; the warning logs the value after
			// that call, not necessarily the negated total.
			float withdrawalAmount = -proposerEmpirePointCost;
			if (!agency.IsTransferOfResourcePossible(contract.EmpireWhichProposes.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, ref withdrawalAmount))
			{
				global::Game.LogWarning("Can't change the status of the diplomatic contract {0} to {1} because the empire which proposes can't afford the cost of {2} empire points.", new object[]
				{
					contract.GUID,
					order.DiplomaticContractNewState,
					withdrawalAmount
				});
				return false;
			}
			// The receiver is checked only after the proposer passes, so a proposer failure is the
			// only warning logged.
			agency = contract.EmpireWhichReceives.GetAgency<DepartmentOfTheTreasury>();
			global::Game.Assert(agency != null);
			withdrawalAmount = -receiverEmpirePointCost;
			if (!agency.IsTransferOfResourcePossible(contract.EmpireWhichReceives.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, ref withdrawalAmount))
			{
				global::Game.LogWarning("Can't change the status of the diplomatic contract {0} to {1} because the empire which receives can't afford the cost of {2} empire points.", new object[]
				{
					contract.GUID,
					order.DiplomaticContractNewState,
					withdrawalAmount
				});
				return false;
			}
			// Costs are written to the order only after both empires pass the treasury check.
			order.EmpireWhichProposesEmpirePointCost = proposerEmpirePointCost;
			order.EmpireWhichReceivesEmpirePointCost = receiverEmpirePointCost;
		}
		// The cost check above ran while the state was still Proposed, so direct-signature
		// contracts are charged too; after this rewrite they fall into the Signed checks below.
		if (order.DiplomaticContractNewState == DiplomaticContractState.Proposed)
		{
			DiplomaticContract.PropositionMethod propositionMethod = contract.GetPropositionMethod();
			if (propositionMethod == DiplomaticContract.PropositionMethod.DirectSignature)
			{
				order.DiplomaticContractNewState = DiplomaticContractState.Signed;
			}
		}
		// Direct-signature contracts are Signed by now, so this block sees only other methods and
		// acts on ultimatums alone. Another Proposed ultimatum found for the same proposer and
		// receiver pair blocks this one.
		if (order.DiplomaticContractNewState == DiplomaticContractState.Proposed)
		{
			DiplomaticContract.PropositionMethod propositionMethod = contract.GetPropositionMethod();
			if (propositionMethod == DiplomaticContract.PropositionMethod.Ultimatum)
			{
				DiplomaticContract diplomaticContract = null;
				if (service.TryGetProposedDiplomaticContract(contract.EmpireWhichProposes, contract.EmpireWhichReceives, out diplomaticContract) && diplomaticContract.GetPropositionMethod() == DiplomaticContract.PropositionMethod.Ultimatum)
				{
					global::Game.LogWarning("Ultimatum cannot go in state {0} while another ultimatum is in state Proposed.", new object[]
					{
						order.DiplomaticContractNewState
					});
					return false;
				}
			}
		}
		// Requested Signed but the requested option cannot be signed: ultimatums try another
		// option, and other methods are downgraded.
		if (order.DiplomaticContractNewState == DiplomaticContractState.Signed && !contract.IsTransitionPossible(DiplomaticContractState.Signed, order.OptionIndex))
		{
			if (contract.GetPropositionMethod() == DiplomaticContract.PropositionMethod.Ultimatum)
			{
				// The loop does not stop at the first match, so the last signable option wins.
				// Example: options 0 and 2 signable gives 2. With none, OptionIndex stays
				// unchanged and the final transition check decides.
				int signableOptionIndex = -1;
				for (int l = 0; l < contract.Options.Count; l++)
				{
					if (contract.IsTransitionPossible(DiplomaticContractState.Signed, l))
					{
						signableOptionIndex = l;
					}
				}
				if (signableOptionIndex >= 0)
				{
					global::Game.LogWarning("Ultimatum will be signed with option {0} instead of option {1} which is not valid.", new object[]
					{
						signableOptionIndex,
						order.OptionIndex
					});
					order.OptionIndex = signableOptionIndex;
				}
			}
			else if (contract.IsTransitionPossible(DiplomaticContractState.Ignored, 0))
			{
				// Ignored is preferred when the contract can reach it with option 0; otherwise
				// Refused is used. Either state is still verified by the final transition check.
				global::Game.LogWarning("The transition between state {0} and state {1} is invalid for contract {2} because it can't be applied, the new diplomatic contract state will be set to Ignored.", new object[]
				{
					contract.State,
					order.DiplomaticContractNewState,
					order.ContractGUID
				});
				order.DiplomaticContractNewState = DiplomaticContractState.Ignored;
			}
			else
			{
				global::Game.LogWarning("The transition between state {0} and state {1} is invalid for contract {2} because it can't be applied, the new diplomatic contract state will be set to Refused.", new object[]
				{
					contract.State,
					order.DiplomaticContractNewState,
					order.ContractGUID
				});
				order.DiplomaticContractNewState = DiplomaticContractState.Refused;
			}
		}
		// Refused and Ignored set each order cost to the negated investment and clear the
		// investment stored on the contract. This is done on the contract itself during
		// preprocessing. Example: an investment of 5 gives a cost of -5 and an investment of 0.
		if (order.DiplomaticContractNewState == DiplomaticContractState.Refused || order.DiplomaticContractNewState == DiplomaticContractState.Ignored)
		{
			order.EmpireWhichProposesEmpirePointCost = -contract.EmpireWhichProposesEmpirePointInvestment;
			order.EmpireWhichReceivesEmpirePointCost = -contract.EmpireWhichReceivesEmpirePointInvestment;
			contract.EmpireWhichProposesEmpirePointInvestment = 0f;
			contract.EmpireWhichReceivesEmpirePointInvestment = 0f;
		}
		// Uses the state and option index as rewritten above, so every fallback must still be a
		// legal transition from the contract's current state.
		if (!contract.IsTransitionPossible(order.DiplomaticContractNewState, order.OptionIndex))
		{
			global::Game.LogWarning("The transition between state {0} and state {1} is invalid for contract {2}.", new object[]
			{
				contract.State,
				order.DiplomaticContractNewState,
				order.ContractGUID
			});
			return false;
		}
		// The signed option's terms take effect through the orders the server posts after this one.
		if (order.DiplomaticContractNewState == DiplomaticContractState.Signed)
		{
			// Orders from every term of the chosen option are gathered in term order. The queue
			// then posts them first in, first out, so that order is kept.
			global::System.Collections.Generic.Queue<global::Cyrotor.Unity.Game.Orders.Order> applicationOrders = new global::System.Collections.Generic.Queue<global::Cyrotor.Unity.Game.Orders.Order>();
			foreach (DiplomaticTerm term in contract.Options[order.OptionIndex].Terms)
			{
				term.FillApplicationOrders(applicationOrders);
			}
			IPlayerControllerRepositoryControl playerControllerRepositoryControl = (IPlayerControllerRepositoryControl)global::Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
			PlayerController serverPlayerController = playerControllerRepositoryControl.GetPlayerControllerById("server");
			while (applicationOrders.Count > 0)
			{
				serverPlayerController.PostOrder(applicationOrders.Dequeue());
			}
		}
		return true;
	}

	// Accepts term changes only for a contract in Negotiation. Add changes need a valid option
	// index and a term that CanApplyTerm accepts; Remove and Refresh pass unchecked. When
	// SimulateTermsApplicationOnPreprocessor is set, each change is also applied to a clone of the
	// contract.
	private bool ChangeDiplomaticContractTermsCollectionPreprocessor(OrderChangeDiplomaticContractTermsCollection order)
	{
		global::Game.Assert(order != null);
		if (!order.ContractGUID.IsValid)
		{
			global::Game.LogError("ContractGUID is invalid.");
			return false;
		}
		// A null or empty change list is rejected; a valid order needs at least one change.
		if (order.DiplomaticTermChanges == null || order.DiplomaticTermChanges.Count == 0)
		{
			global::Game.LogError("OrderChangeDiplomaticContractTermsCollection constains no diplomatic term changes.");
			return false;
		}
		IDiplomaticContractRepositoryService service = global::Cyrotor.Unity.Framework.Services.GetService<IDiplomaticContractRepositoryService>();
		global::Game.Assert(service != null);
		DiplomaticContract diplomaticContract;
		if (!service.TryGetValue(order.ContractGUID, out diplomaticContract))
		{
			global::Game.LogError("Can't retrieve the contract {0}.", new object[]
			{
				order.ContractGUID
			});
			return false;
		}
		global::Game.Assert(diplomaticContract != null);
		if (diplomaticContract.State != DiplomaticContractState.Negotiation)
		{
			global::Game.LogWarning("The contract {0} is not in negotiation state ({1}).", new object[]
			{
				order.ContractGUID,
				diplomaticContract.State
			});
			return false;
		}
		// With simulation on, changes are applied in sequence to a clone, so a later Add is
		// checked against the terms added before it, and the live contract is not touched. With
		// simulation off, every Add is checked against the unchanged live contract.
		DiplomaticContract diplomaticContract2 = (!order.SimulateTermsApplicationOnPreprocessor) ? diplomaticContract : diplomaticContract.Clone();
		IDiplomaticContractManagement diplomaticContractManagement = diplomaticContract2;
		for (int i = 0; i < order.DiplomaticTermChanges.Count; i++)
		{
			DiplomaticTermChange collectionChangeEventArgs = order.DiplomaticTermChanges[i];
			global::Game.Assert(collectionChangeEventArgs != null);
			switch (collectionChangeEventArgs.Action)
			{
			case global::System.ComponentModel.CollectionChangeAction.Add:
				// The range check uses the working contract, but the message reports the option
				// count of the live contract.
				if (collectionChangeEventArgs.OptionIndex < 0 || collectionChangeEventArgs.OptionIndex >= diplomaticContract2.Options.Count)
				{
					global::Game.LogError("Preprocessor failed because it could not add term in option #{0}, contract has {1} options available.", new object[]
					{
						collectionChangeEventArgs.OptionIndex,
						diplomaticContract.Options.Count
					});
					return false;
				}
				DiplomaticOption diplomaticOption = diplomaticContract2.Options[collectionChangeEventArgs.OptionIndex];
				// Term prerequisites are checked with the
				// DepartmentOfForeignAffairs.TermPrerequisiteCheckTags against the option the term
				// would join.
				if (!collectionChangeEventArgs.Term.CanApplyTerm(diplomaticContract2, diplomaticOption, DepartmentOfForeignAffairs.TermPrerequisiteCheckTags))
				{
					global::Game.LogWarning("Preprocessor failed because term '{0}' is not valid to be added in contract #{1}.", new object[]
					{
						collectionChangeEventArgs.Term.Definition.Name,
						diplomaticContract2.GUID
					});
					return false;
				}
				break;
			// Remove and Refresh have no validation here; with simulation on they are still
			// applied to the clone below.
			case global::System.ComponentModel.CollectionChangeAction.Remove:
				break;
			case global::System.ComponentModel.CollectionChangeAction.Refresh:
				break;
			}
			// Applied only after the change passed its checks, since a failed Add returns before
			// reaching this line.
			if (order.SimulateTermsApplicationOnPreprocessor)
			{
				diplomaticContractManagement.ApplyDiplomaticTermChange(collectionChangeEventArgs);
			}
		}
		if (order.SimulateTermsApplicationOnPreprocessor)
		{
			// The clone exists only when simulation is on, so only then is it disposed.
			diplomaticContract2.Dispose();
		}
		return true;
	}

	// Rejects Unknown target states, and keeps war instances in step with the new relation when
	// both empire indexes are in range.
	private bool ChangeDiplomaticRelationStatePreprocessor(OrderChangeDiplomaticRelationState order)
	{
		// Both the major and the minor Unknown names are rejected.
		if (order.NewDiplomaticRelationStateName == DiplomaticRelationState.Names.Major.Unknown || order.NewDiplomaticRelationStateName == DiplomaticRelationState.Names.Minor.Unknown)
		{
			global::Cyrotor.Diagnostics.LogWarning("GameServer.ChangeDiplomaticRelationStatePreprocessor failed: trying to change the relation between empire {0} and empire {1} to an unknown one.", new object[]
			{
				order.InitiatorEmpireIndex,
				order.TargetEmpireIndex
			});
			return false;
		}
		// An index outside Game.Empires still accepts the order, but the war check below is
		// skipped.
		if (order.InitiatorEmpireIndex < 0 || order.InitiatorEmpireIndex >= this.Game.Empires.Length || order.TargetEmpireIndex < 0 || order.TargetEmpireIndex >= this.Game.Empires.Length)
		{
			return true;
		}
		// War starts a war instance between the two empires and any other state ends theirs; the
		// server posts that change after this order, as it posts the alliance merges.
		IDiplomaticWarRepositoryService warRepository = global::Cyrotor.Unity.Framework.Services.GetService<IDiplomaticWarRepositoryService>();
		WarInstance warInstance;
		// atWar is true when the war repository already holds an instance opposing the two
		// empires; warInstance is only read when it is true.
		bool atWar = warRepository.TryGetWarInstanceOpposingEmpires(this.Game.Empires[order.InitiatorEmpireIndex], this.Game.Empires[order.TargetEmpireIndex], out warInstance);
		global::Cyrotor.Unity.Game.Orders.Order warOrder = null;
		// Only the major War name creates an instance: the initiator becomes the single attacker
		// and the target the single defender.
		if (order.NewDiplomaticRelationStateName == DiplomaticRelationState.Names.Major.War && !atWar)
		{
			OrderCreateWarInstance createWarOrder = new OrderCreateWarInstance(order.InitiatorEmpireIndex);
			createWarOrder.AttackerEmpireDescriptors = new global::System.Collections.Generic.List<WarEmpireDescriptor> { new WarEmpireDescriptor(order.InitiatorEmpireIndex) };
			createWarOrder.DefenderEmpireDescriptors = new global::System.Collections.Generic.List<WarEmpireDescriptor> { new WarEmpireDescriptor(order.TargetEmpireIndex) };
			warOrder = createWarOrder;
		}
		else if (order.NewDiplomaticRelationStateName != DiplomaticRelationState.Names.Major.War && atWar)
		{
			// Any other state, minor names included, destroys the existing instance between the
			// two empires.
			OrderDestroyWarInstance destroyWarOrder = new OrderDestroyWarInstance(order.InitiatorEmpireIndex);
			destroyWarOrder.WarInstanceGUID = warInstance.GUID;
			warOrder = destroyWarOrder;
		}
		// No order is posted when the relation and the war bookkeeping already agree, such as War
		// while an instance exists.
		if (warOrder != null)
		{
			IPlayerControllerRepositoryControl playerControllerRepositoryControl = (IPlayerControllerRepositoryControl)global::Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
			playerControllerRepositoryControl.GetPlayerControllerById("server").PostOrder(warOrder);
		}
		return true;
	}

	// Checks that the services and game exist, that both indexes are in range, and that they name
	// a major and a minor empire. It then stores the quest answer on the order.
	private bool CheckIfMinorQuestAvailablePreprocessor(OrderCheckIfMinorQuestAvailable order)
	{
		IQuestManagementService service = global::Cyrotor.Unity.Framework.Services.GetService<IQuestManagementService>();
		if (service == null)
		{
			global::Game.LogWarning("preprocessor failed because the quest management service is not available.");
			return false;
		}
		global::Cyrotor.Unity.Game.IGameService service2 = global::Cyrotor.Unity.Framework.Services.GetService<global::Cyrotor.Unity.Game.IGameService>();
		if (service2 == null)
		{
			global::Game.LogWarning("preprocessor failed because the game service is not available.", new object[0]);
			return false;
		}
		global::Game game = service2.Game as global::Game;
		if (game == null)
		{
			global::Game.LogWarning("preprocessor failed because the game is not available.", new object[0]);
			return false;
		}
		// Both indexes are range-checked before being used to index Game.Empires.
		if (order.EmpireIndex < 0 || order.EmpireIndex >= game.Empires.Length)
		{
			global::Game.LogWarning("preprocessor failed because the empire index {0} is not valid.", new object[]
			{
				order.EmpireIndex
			});
			return false;
		}
		if (order.MinorEmpireIndex < 0 || order.MinorEmpireIndex >= game.Empires.Length)
		{
			global::Game.LogWarning("preprocessor failed because the minor empire index {0} is not valid.", new object[]
			{
				order.MinorEmpireIndex
			});
			return false;
		}
		// The as cast yields null for any empire that is not a MajorEmpire, which is rejected
		// below.
		MajorEmpire majorEmpire = game.Empires[order.EmpireIndex] as MajorEmpire;
		if (majorEmpire == null)
		{
			global::Game.LogWarning("preprocessor failed because the empire#{0} is not a major empire.", new object[]
			{
				order.EmpireIndex
			});
			return false;
		}
		// Likewise, an empire at MinorEmpireIndex that is not a MinorEmpire is rejected.
		MinorEmpire minorEmpire = game.Empires[order.MinorEmpireIndex] as MinorEmpire;
		if (minorEmpire == null)
		{
			global::Game.LogWarning("preprocessor failed because the empire#{0} is not a minor empire.", new object[]
			{
				order.MinorEmpireIndex
			});
			return false;
		}
		// Availability is reported through QuestAvailable, not the return value: past the checks
		// the method returns true whether or not a quest is available.
		order.QuestAvailable = service.HandleMinorFactionQuestRequest(majorEmpire, minorEmpire, true);
		return true;
	}
}
