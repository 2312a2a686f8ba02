/*
 * Validates and carries out the domestic-affairs orders for laws, politics experience, elections
 * and government changes. Each order has a preprocessor that checks it and returns false to refuse
 * it, and an iterator processor that looks its data up again, pays any costs, changes the senate,
 * councils or election and raises events. Activating a law is the one case where the preprocessor
 * fills in the order: the processor builds the law from the LawGUID the preprocessor generated.
 * All methods work on the shared Senate, councilsByOwner and Election. The senate is first given
 * its empire through GetBoundSenate wherever costs or rules are checked.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

[OrderProcessor(typeof(OrderActivateLaw), "ActivateLaw")]
[OrderProcessor(typeof(OrderAddPoliticsExperience), "AddPoliticsExperience")]
[OrderProcessor(typeof(OrderApplyCouncilsElectionResult), "ApplyCouncilsElectionResult")]
[OrderProcessor(typeof(OrderApplyElectionAction), "ApplyElectionAction")]
[OrderProcessor(typeof(OrderApplySenateElectionResult), "ApplySenateElectionResult")]
[OrderProcessor(typeof(OrderCancelLaw), "CancelLaw")]
[OrderProcessor(typeof(OrderSwapGovernment), "SwapGovernment")]
[OrderProcessor(typeof(OrderUpdateSenateElectionResult), "UpdateSenateElectionResult")]
public partial class DepartmentOfDomesticAffairs
{
	/// <summary>
	/// Falls back to 0 when there is no game, so a law activated then starts on turn 0.
	/// </summary>
	private int CurrentTurn
	{
		get
		{
			return (this.Game != null) ? this.Game.Turn : 0;
		}
	}

	/// <summary>
	/// The senate's costs and cancellation cost are read on its empire, which the senate is given here.
	/// </summary>
	private Senate GetBoundSenate()
	{
		// Only an unset empire is filled in; a senate that already has an empire keeps it.
		if (this.Senate.Empire == null)
		{
			this.Senate.Empire = this.empire;
		}
		return this.Senate;
	}

	private ActiveLaw GetActiveLaw(GameEntityGUID lawGUID)
	{
		// List.Find returns null when no active law has this GUID; both cancel methods treat null
		// as an unknown law.
		return this.Senate.ActiveLaws.Find(activeLaw => activeLaw.GUID == lawGUID);
	}

	private static KeyValuePair<StaticString, object>[] GetSenateInterpreterVariables(Senate senate)
	{
		// The one variable, named "Senate", gives each cost evaluation below the senate's
		// simulation object.
		return new KeyValuePair<StaticString, object>[]
		{
			new KeyValuePair<StaticString, object>("Senate", senate.SimulationObject)
		};
	}

	private bool CanAffordCosts(Senate senate, ICostProvider costProvider)
	{
		// A null cost list means the item is free; an empty array also returns true, because the
		// loop never runs.
		if (costProvider.Costs == null)
		{
			return true;
		}
		KeyValuePair<StaticString, object>[] variables = DepartmentOfDomesticAffairs.GetSenateInterpreterVariables(senate);
		// Each cost is checked on its own, and the first one that fails makes the whole item
		// unaffordable.
		for (int index = 0; index < costProvider.Costs.Length; index++)
		{
			if (!DepartmentOfTheTreasury.CanAffordCost(senate, costProvider, costProvider.Costs[index], variables))
			{
				return false;
			}
		}
		return true;
	}

	private void PayCosts(Senate senate, ICostProvider costProvider)
	{
		DepartmentOfTheTreasury departmentOfTheTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
		// With no costs or no treasury agency nothing is paid, and nothing is logged.
		if (costProvider.Costs == null || departmentOfTheTreasury == null)
		{
			return;
		}
		KeyValuePair<StaticString, object>[] variables = DepartmentOfDomesticAffairs.GetSenateInterpreterVariables(senate);
		for (int index = 0; index < costProvider.Costs.Length; index++)
		{
			ICost cost = costProvider.Costs[index];
			// The bonus-adjusted amount is negated so the transfer takes it out of the empire; a
			// failed transfer is only logged, and the remaining costs are still paid.
			float amount = DepartmentOfTheTreasury.GetProductionCostWithBonus(senate, costProvider, cost, variables);
			if (!departmentOfTheTreasury.TryTransferResources(this.empire.SimulationObject, cost.ResourceName, -amount))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] Cannot pay {1:0.00} '{2}' for {3}.", new object[]
				{
					this.empire,
					amount,
					cost.ResourceName,
					costProvider
				});
			}
		}
	}

	private void NotifyEvent(GameEvent gameEvent)
	{
		// Without an event service the event is dropped and nothing is logged.
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.Notify(gameEvent);
		}
	}

	/// <summary>
	/// The server gives the law its GUID. A forced law is imposed: only an active
	/// law of the same definition stops it, and it costs nothing.
	/// </summary>
	private bool ActivateLawPreprocessor(OrderActivateLaw order)
	{
		LawDefinition lawDefinition;
		IDatabase<LawDefinition> database = Databases.GetDatabase<LawDefinition>(false);
		// A missing database, an empty name or an unknown name all refuse the order in the same
		// way.
		if (database == null || StaticString.IsNullOrEmpty(order.LawDefinitionName) || !database.TryGetValue(order.LawDefinitionName, out lawDefinition))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve law definition '{2}'", new object[]
			{
				this.empire,
				order.GetType(),
				order.LawDefinitionName
			});
			return false;
		}
		Senate senate = this.GetBoundSenate();
		List<StaticString> failureFlags = null;
		// An order is refused when the law cannot be activated and the order is not forced; a
		// forced order is refused only when the failure flags include FailureLawAlreadyActive. A
		// forced law that breaks any other rule still goes through.
		if (!Senate.CanActivateLaw(senate, lawDefinition, ref failureFlags) && (!order.IsForced || failureFlags.Contains(Senate.FailureLawAlreadyActive)))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Law '{2}' cannot be activated ({3})", new object[]
			{
				this.empire,
				order.GetType(),
				order.LawDefinitionName,
				(failureFlags != null) ? string.Join(", ", failureFlags) : string.Empty
			});
			return false;
		}
		// Forced laws skip the affordability check, which matches the processor not paying for
		// them.
		if (!order.IsForced)
		{
			if (!this.CanAffordCosts(senate, lawDefinition))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Law '{2}' is not affordable", new object[]
				{
					this.empire,
					order.GetType(),
					order.LawDefinitionName
				});
				return false;
			}
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: No game entity repository to give the law a GUID", new object[]
			{
				this.empire,
				order.GetType()
			});
			return false;
		}
		// The generated GUID travels in the order to ActivateLawProcessor; an invalid GUID refuses
		// the order.
		order.LawGUID = gameEntityRepositoryService.GenerateGUID();
		return order.LawGUID.IsValid;
	}

	private IEnumerator ActivateLawProcessor(OrderActivateLaw order)
	{
		LawDefinition lawDefinition;
		IDatabase<LawDefinition> database = Databases.GetDatabase<LawDefinition>(false);
		// There is no empty-name check here, so the name must already have been accepted by the
		// preprocessor.
		if (database == null || !database.TryGetValue(order.LawDefinitionName, out lawDefinition))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve law definition '{2}'", new object[]
			{
				this.empire,
				order.GetType(),
				order.LawDefinitionName
			});
			yield break;
		}
		Senate senate = this.GetBoundSenate();
		if (!order.IsForced)
		{
			// Only non-forced laws are paid for, the same condition under which the preprocessor
			// checked affordability.
			this.PayCosts(senate, lawDefinition);
		}
		int turn = this.CurrentTurn;
		// The law starts on the current turn and lasts as long as its definition gives for this
		// empire.
		ActiveLaw activeLaw = new ActiveLaw(order.LawGUID, lawDefinition, turn, lawDefinition.GetDuration(this.empire));
		// The flag is combined with OR, so a forced flag already set on the law is never cleared
		// by an unforced order.
		activeLaw.IsForced |= order.IsForced;
		// Remaining turns are computed against the same turn the law started on.
		activeLaw.UpdateRemainingTurns(turn);
		senate.AddActiveLaw(activeLaw);
		// Forced and chosen laws raise different events, so listeners can tell an imposed law from
		// one the player picked.
		if (order.IsForced)
		{
			this.NotifyEvent(new EventForcedLawActivated(this.empire, lawDefinition));
		}
		else
		{
			this.NotifyEvent(new EventLawActivated(this.empire, lawDefinition));
		}
	}

	/// <summary>
	/// A cancellation the player asks for costs the law's cancellation cost in empire points.
	/// </summary>
	private bool CancelLawPreprocessor(OrderCancelLaw order)
	{
		ActiveLaw activeLaw = this.GetActiveLaw(order.LawGUID);
		if (activeLaw == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve active law #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.LawGUID
			});
			return false;
		}
		Senate senate = this.GetBoundSenate();
		List<StaticString> failureFlags = null;
		// CanStopForced is passed on, so whether a forced law can be cancelled depends on the
		// order's own flag.
		if (!Senate.CanCancelLaw(senate, activeLaw, order.CanStopForced, ref failureFlags))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Law #{2} cannot be cancelled ({3})", new object[]
			{
				this.empire,
				order.GetType(),
				order.LawGUID,
				(failureFlags != null) ? string.Join(", ", failureFlags) : string.Empty
			});
			return false;
		}
		// Cancellations that do not come from the player skip the cost check entirely.
		if (order.FromUserInteraction)
		{
			// The cost is negated into a withdrawal amount. Example: a cost of 30 gives -30, which
			// must be a possible transfer of empire points; a cost of 0 gives 0, and no check is
			// made. With a positive cost and no treasury agency, the order is refused.
			float amount = -Senate.ComputeLawCancellationCost(senate, activeLaw);
			DepartmentOfTheTreasury departmentOfTheTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
			if (amount < 0f && (departmentOfTheTreasury == null || !departmentOfTheTreasury.IsTransferOfResourcePossible(this.empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, ref amount)))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: The cancellation cost of law #{2} is not affordable", new object[]
				{
					this.empire,
					order.GetType(),
					order.LawGUID
				});
				return false;
			}
		}
		return true;
	}

	private IEnumerator CancelLawProcessor(OrderCancelLaw order)
	{
		ActiveLaw activeLaw = this.GetActiveLaw(order.LawGUID);
		if (activeLaw == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve active law #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.LawGUID
			});
			yield break;
		}
		Senate senate = this.GetBoundSenate();
		if (order.FromUserInteraction)
		{
			// The cost is computed again here and paid only when it is positive and a treasury
			// exists; the transfer's result is not checked.
			float cost = Senate.ComputeLawCancellationCost(senate, activeLaw);
			DepartmentOfTheTreasury departmentOfTheTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
			if (cost > 0f && departmentOfTheTreasury != null)
			{
				departmentOfTheTreasury.TryTransferResources(this.empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, -cost);
			}
		}
		// The law is removed first; the events below still read its definition from the removed
		// ActiveLaw object.
		senate.RemoveActiveLaw(activeLaw);
		// The GUI and quest events are independent flags, so an order can raise both, either one
		// or neither.
		if (order.RaiseGuiEvent)
		{
			this.NotifyEvent(new EventLawCancelled(this.empire, activeLaw.LawDefinition));
		}
		if (order.RaiseQuestEvent)
		{
			this.NotifyEvent(new EventLawAbrogated(this.empire, activeLaw.LawDefinition));
		}
	}

	private bool AddPoliticsExperiencePreprocessor(OrderAddPoliticsExperience order)
	{
		// Only checks that the politics name resolves; any experience amount is accepted.
		if (this.GetPoliticsDefinition(order.PoliticsName) == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve politics '{2}'", new object[]
			{
				this.empire,
				order.GetType(),
				order.PoliticsName
			});
			return false;
		}
		return true;
	}

	private IEnumerator AddPoliticsExperienceProcessor(OrderAddPoliticsExperience order)
	{
		PoliticsDefinition politicsDefinition = this.GetPoliticsDefinition(order.PoliticsName);
		if (politicsDefinition == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve politics '{2}'", new object[]
			{
				this.empire,
				order.GetType(),
				order.PoliticsName
			});
			yield break;
		}
		// The order's experience gain is cast to float before it is added.
		this.Senate.AddPoliticsExperience(politicsDefinition, (float)order.ExperienceGain);
	}

	private PoliticsDefinition GetPoliticsDefinition(StaticString politicsName)
	{
		PoliticsDefinition politicsDefinition;
		IDatabase<PoliticsDefinition> database = Databases.GetDatabase<PoliticsDefinition>(false);
		// Returns null for a missing database, an empty name or an unknown name; callers use null
		// to mean not found.
		if (database == null || StaticString.IsNullOrEmpty(politicsName) || !database.TryGetValue(politicsName, out politicsDefinition))
		{
			return null;
		}
		return politicsDefinition;
	}

	/// <summary>
	/// A council that is gone (its owner lost since the election) is only skipped: refusing the whole
	/// order would stop the election that waits on it.
	/// </summary>
	private bool ApplyCouncilsElectionResultPreprocessor(OrderApplyCouncilsElectionResult order)
	{
		// A null list, an empty list or any null entry refuses the whole order, unlike a missing
		// council, which only logs a warning.
		if (order.CouncilElectionResults == null || order.CouncilElectionResults.Count == 0 || order.CouncilElectionResults.Contains(null))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: No council election result", new object[]
			{
				this.empire,
				order.GetType()
			});
			return false;
		}
		foreach (OrderApplyCouncilsElectionResult.CouncilElectionResult councilElectionResult in order.CouncilElectionResults)
		{
			// Only a warning is logged, and the loop goes on, so every missing council is reported
			// before the order is accepted.
			if (!this.councilsByOwner.ContainsKey(councilElectionResult.StarSystemGUID))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor: Could not retrieve the council of #{2}, its result is skipped", new object[]
				{
					this.empire,
					order.GetType(),
					councilElectionResult.StarSystemGUID
				});
			}
		}
		return true;
	}

	/// <summary>
	/// Each council is elected anew; the election waiting on the councils moves on.
	/// </summary>
	private IEnumerator ApplyCouncilsElectionResultProcessor(OrderApplyCouncilsElectionResult order)
	{
		foreach (OrderApplyCouncilsElectionResult.CouncilElectionResult councilElectionResult in order.CouncilElectionResults)
		{
			Council council;
			// The lookup is repeated because the preprocessor let missing councils through; they
			// are skipped here as well.
			if (!this.councilsByOwner.TryGetValue(councilElectionResult.StarSystemGUID, out council))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} processor: Could not retrieve the council of #{2}, its result is skipped", new object[]
				{
					this.empire,
					order.GetType(),
					councilElectionResult.StarSystemGUID
				});
				continue;
			}
			council.ParseElectionResult(councilElectionResult.ElectionResult, true);
		}
		// The election moves on only from ProcessingCouncilElections; in any other state, results
		// are applied and the state is left unchanged.
		if (this.Election.CurrentElectionProcessingState == Election.ElectionProcessingState.ProcessingCouncilElections)
		{
			this.Election.ChangeState(Election.ElectionProcessingState.ProcessedCouncilElections);
		}
		// This yield break is the method's only yield statement, and it is what makes the method
		// compile as an iterator.
		yield break;
	}

	private bool ApplyElectionActionPreprocessor(OrderApplyElectionAction order)
	{
		ElectionActionDefinition electionActionDefinition;
		IDatabase<ElectionActionDefinition> database = Databases.GetDatabase<ElectionActionDefinition>(false);
		if (database == null || StaticString.IsNullOrEmpty(order.ElectionActionName) || !database.TryGetValue(order.ElectionActionName, out electionActionDefinition))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve election action '{2}'", new object[]
			{
				this.empire,
				order.GetType(),
				order.ElectionActionName
			});
			return false;
		}
		// The politics name is optional: an empty name passes, and only a name that does not
		// resolve refuses the order.
		if (!StaticString.IsNullOrEmpty(order.PoliticsName) && this.GetPoliticsDefinition(order.PoliticsName) == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve politics '{2}'", new object[]
			{
				this.empire,
				order.GetType(),
				order.PoliticsName
			});
			return false;
		}
		Senate senate = this.GetBoundSenate();
		// Prerequisites are checked on the bound senate, before affordability, so an action whose
		// prerequisites fail is refused without any cost check.
		if (!PrerequisiteHelper.CheckPrerequisites(senate, electionActionDefinition, ElectionActionDefinition.Tags.Prerequisite))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: The prerequisites of election action '{2}' are not met", new object[]
			{
				this.empire,
				order.GetType(),
				order.ElectionActionName
			});
			return false;
		}
		if (!this.CanAffordCosts(senate, electionActionDefinition))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Election action '{2}' is not affordable", new object[]
			{
				this.empire,
				order.GetType(),
				order.ElectionActionName
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// The action chosen for this election is paid and kept; without a politics, the senate's main
	/// politics is the one acted on. The election waiting on the choice moves on.
	/// </summary>
	private IEnumerator ApplyElectionActionProcessor(OrderApplyElectionAction order)
	{
		ElectionActionDefinition electionActionDefinition;
		IDatabase<ElectionActionDefinition> database = Databases.GetDatabase<ElectionActionDefinition>(false);
		if (database == null || !database.TryGetValue(order.ElectionActionName, out electionActionDefinition))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve election action '{2}'", new object[]
			{
				this.empire,
				order.GetType(),
				order.ElectionActionName
			});
			yield break;
		}
		Senate senate = this.GetBoundSenate();
		// An empty or unknown politics name gives null, which falls back to the senate's main
		// politics.
		PoliticsDefinition politicsDefinition = this.GetPoliticsDefinition(order.PoliticsName) ?? senate.MainPolitics;
		// Costs are paid before the action is stored; a failed payment is only logged by PayCosts,
		// and the action is still applied.
		this.PayCosts(senate, electionActionDefinition);
		this.Election.ElectionActionInfo = new ElectionActionInfo(electionActionDefinition, politicsDefinition);
		this.NotifyEvent(new EventElectionActionApplied(this.empire, electionActionDefinition));
		// The state advances only from SelectingElectionAction; in any other state, the action is
		// stored and the state is left unchanged.
		if (this.Election.CurrentElectionProcessingState == Election.ElectionProcessingState.SelectingElectionAction)
		{
			this.Election.ChangeState(Election.ElectionProcessingState.SelectedElectionAction);
		}
	}

	private bool ApplySenateElectionResultPreprocessor(OrderApplySenateElectionResult order)
	{
		// Both senate-result orders share one validity check and differ only in what their
		// processors do afterwards.
		return this.CheckSenateElectionResult(order, order.ElectionResult);
	}

	/// <summary>
	/// The senate is seated anew from the result and the support of its senators is recorded for the
	/// turn; the election waiting on the senate moves on.
	/// </summary>
	private IEnumerator ApplySenateElectionResultProcessor(OrderApplySenateElectionResult order)
	{
		// The result is validated again at processing time; an invalid result ends the processor
		// before anything changes.
		if (this.Senate.IsElectionResultValid(order.ElectionResult) != Senate.ElectionResultCode.Valid)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Invalid election result", new object[]
			{
				this.empire,
				order.GetType()
			});
			yield break;
		}
		this.Senate.ParseElectionResult(order.ElectionResult, true);
		// Support is recorded after parsing, so the record for this turn reflects the newly seated
		// senate.
		this.Senate.RecordPoliticalSupport(this.CurrentTurn);
		if (this.Election.CurrentElectionProcessingState == Election.ElectionProcessingState.ProcessingSenateElections)
		{
			this.Election.ChangeState(Election.ElectionProcessingState.ProcessedSenateElections);
		}
	}

	private bool UpdateSenateElectionResultPreprocessor(OrderUpdateSenateElectionResult order)
	{
		return this.CheckSenateElectionResult(order, order.ElectionResult);
	}

	/// <summary>
	/// A result changed outside an election: the senate is seated anew from it, the election's state is
	/// left as it is.
	/// </summary>
	private IEnumerator UpdateSenateElectionResultProcessor(OrderUpdateSenateElectionResult order)
	{
		if (this.Senate.IsElectionResultValid(order.ElectionResult) != Senate.ElectionResultCode.Valid)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Invalid election result", new object[]
			{
				this.empire,
				order.GetType()
			});
			yield break;
		}
		this.Senate.ParseElectionResult(order.ElectionResult, true);
	}

	/// <summary>
	/// The order is taken only to name its type in the warning.
	/// </summary>
	private bool CheckSenateElectionResult(Order order, ElectionResult electionResult)
	{
		Senate.ElectionResultCode electionResultCode = this.Senate.IsElectionResultValid(electionResult);
		if (electionResultCode != Senate.ElectionResultCode.Valid)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Invalid election result ({2})", new object[]
			{
				this.empire,
				order.GetType(),
				electionResultCode
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// The poster names the anarchy that bridges to the next government. Unless forced, the senate must be
	/// allowed to change to the next government (or to the named one when there is no next).
	/// </summary>
	private bool SwapGovernmentPreprocessor(OrderSwapGovernment order)
	{
		GovernmentDefinition governmentDefinition = this.GetGovernmentDefinition(order.DefinitionName);
		if (governmentDefinition == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve government '{2}'", new object[]
			{
				this.empire,
				order.GetType(),
				order.DefinitionName
			});
			return false;
		}
		GovernmentDefinition nextGovernmentDefinition = this.GetGovernmentDefinition(order.NextGovernmentDefinitionName);
		// The next government is optional: an empty name gives null and passes, and only a given
		// but unknown name refuses the order.
		if (!StaticString.IsNullOrEmpty(order.NextGovernmentDefinitionName) && nextGovernmentDefinition == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve next government '{2}'", new object[]
			{
				this.empire,
				order.GetType(),
				order.NextGovernmentDefinitionName
			});
			return false;
		}
		if (!order.Force)
		{
			Senate senate = this.GetBoundSenate();
			// A senate with no government passes null as its current definition.
			GovernmentDefinition currentGovernmentDefinition = (senate.Government != null) ? senate.Government.Definition : null;
			List<StaticString> failureFlags = null;
			// The change is checked against the next government when there is one, otherwise
			// against the named one. Example: an anarchy with next government X is checked as a
			// change to X.
			if (!Senate.CanChangeGovernment(senate, currentGovernmentDefinition, nextGovernmentDefinition ?? governmentDefinition, ref failureFlags))
			{
				Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: The government cannot change to '{2}' ({3})", new object[]
				{
					this.empire,
					order.GetType(),
					(nextGovernmentDefinition ?? governmentDefinition).Name,
					(failureFlags != null) ? string.Join(", ", failureFlags) : string.Empty
				});
				return false;
			}
		}
		return true;
	}

	private IEnumerator SwapGovernmentProcessor(OrderSwapGovernment order)
	{
		GovernmentDefinition governmentDefinition = this.GetGovernmentDefinition(order.DefinitionName);
		if (governmentDefinition == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve government '{2}'", new object[]
			{
				this.empire,
				order.GetType(),
				order.DefinitionName
			});
			yield break;
		}
		Senate senate = this.GetBoundSenate();
		GovernmentDefinition nextGovernmentDefinition = this.GetGovernmentDefinition(order.NextGovernmentDefinitionName);
		// The bridging duration is computed from both definitions only when there is a next
		// government; without one, the government is set with 0 remaining turns.
		int remainingTurns = (nextGovernmentDefinition != null) ? (int)governmentDefinition.ComputeDuration(senate, nextGovernmentDefinition) : 0;
		senate.SetGovernment(new ActiveGovernment(governmentDefinition, nextGovernmentDefinition, remainingTurns));
		// The government changes once in a term between elections at most.
		senate.GovernmentChangeCooldown = (int)senate.GetPropertyValue(SimulationProperties.Senate.TurnsBetweenElections);
		// The Anarchy tag on the new definition decides which of the two events is raised.
		if (governmentDefinition.Tags.Contains(GovernmentDefinition.Tag.Anarchy))
		{
			this.NotifyEvent(new EventAnarchyStarted(this.empire));
		}
		else
		{
			this.NotifyEvent(new EventGovernmentStarted(this.empire, senate.Government));
		}
	}

	private GovernmentDefinition GetGovernmentDefinition(StaticString governmentName)
	{
		GovernmentDefinition governmentDefinition;
		IDatabase<GovernmentDefinition> database = Databases.GetDatabase<GovernmentDefinition>(false);
		// Same lookup pattern as GetPoliticsDefinition: null stands for a missing database, an
		// empty name or an unknown name.
		if (database == null || StaticString.IsNullOrEmpty(governmentName) || !database.TryGetValue(governmentName, out governmentDefinition))
		{
			return null;
		}
		return governmentDefinition;
	}
}
