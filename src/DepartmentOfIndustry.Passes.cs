/*
 * Runs the end-of-turn construction pass for the empire. The registered pass copies the queue
 * table and hands each distinct queue once to ComputeBuildConstruction, which walks that queue's
 * pending constructions in order. For each construction it checks prerequisites and spends
 * stock-location resources through SpendOnConstruction. It then completes the construction when
 * IsPaid holds, or it was bought out, and TryPayCostsOnCompletion succeeds. Completion, progress
 * and an emptied star-system queue are reported through the event service, and completions also
 * reach OnConstructionChange listeners. With no usable treasury nothing is spent, yet a
 * construction already paid or bought out, with no on-completion cost, still completes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public partial class DepartmentOfIndustry
{
	/// <summary>
	/// Called from OnInitialize once base initialization has finished, so the pass exists for every
	/// initialized department.
	/// </summary>
	private void RegisterPasses()
	{
		base.Empire.RegisterPass("GameClientState_Turn_End", "ComputeBuildConstruction", this.GameClientState_Turn_End_ComputeBuildConstruction);
	}

	/// <summary>
	/// Every queue spends the resources in stock at its constructions' stock location on its
	/// constructions in order, the first one first; what one does not need goes on to the next. A
	/// construction whose costs are met, or that was bought out, completes.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_ComputeBuildConstruction(string context, string name)
	{
		// An uninitialized treasury counts as missing: SpendOnConstruction then spends nothing,
		// and TryPayCostsOnCompletion fails for any construction with an on-completion cost.
		DepartmentOfTheTreasury departmentOfTheTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
		if (departmentOfTheTreasury != null && !departmentOfTheTreasury.IsInitialized)
		{
			departmentOfTheTreasury = null;
		}
		// Completing a construction can add or remove queues (a planet colonized, a system lost).
		List<KeyValuePair<GameEntityGUID, ConstructionQueue>> queues = new List<KeyValuePair<GameEntityGUID, ConstructionQueue>>(this.constructionQueues);
		// BindQueueTo can put one queue object under several GUIDs, so this set keeps a queue from
		// being computed twice in a turn; the first key reached is the context passed on.
		HashSet<ConstructionQueue> computedQueues = new HashSet<ConstructionQueue>();
		for (int index = 0; index < queues.Count; index++)
		{
			if (computedQueues.Add(queues[index].Value))
			{
				this.ComputeBuildConstruction(queues[index].Key, queues[index].Value, departmentOfTheTreasury);
			}
		}
		yield break;
	}

	private void ComputeBuildConstruction(GameEntityGUID contextGUID, ConstructionQueue constructionQueue, DepartmentOfTheTreasury departmentOfTheTreasury)
	{
		IEventService eventService = Services.GetService<IEventService>();
		bool hasCompletedConstruction = false;
		// Iterates over a copy because completions and removals change PendingConstructions during
		// the loop; entries removed meanwhile fail the Contains check below.
		List<Construction> constructions = new List<Construction>(constructionQueue.PendingConstructions);
		for (int index = 0; index < constructions.Count; index++)
		{
			Construction construction = constructions[index];
			// A completion handler may have cleared the queue (decolonization).
			if (!constructionQueue.Contains(construction) || construction.WillBeCancelled())
			{
				continue;
			}
			// An expedition already completed is dropped from the queue with no completion event
			// and no spending.
			PlanetCuriosityExpeditionConstruction expeditionConstruction = construction as PlanetCuriosityExpeditionConstruction;
			if (expeditionConstruction != null && expeditionConstruction.IsAlreadyCompleted)
			{
				constructionQueue.Remove(construction);
				continue;
			}
			if (!DepartmentOfIndustry.ArePrerequisitesMet(construction))
			{
				continue;
			}
			// The short-circuit keeps a bought-out construction from spending anything.
			bool hasProgressed = !construction.IsAlreadyBoughtOut && this.SpendOnConstruction(construction, departmentOfTheTreasury);
			// Completion needs both the stocked costs covered (or a buyout) and every
			// on-completion cost affordable now; otherwise the construction stays queued and keeps
			// its stocks.
			if ((construction.IsAlreadyBoughtOut || DepartmentOfIndustry.IsPaid(construction)) && DepartmentOfIndustry.TryPayCostsOnCompletion(construction, departmentOfTheTreasury))
			{
				construction.State = Construction.States.Completed;
				this.OnConstructionChange(ConstructionChangeEventAction.Completed, construction);
				constructionQueue.Remove(construction);
				hasCompletedConstruction = true;
				if (eventService != null)
				{
					IGameEntity context;
					// The event names the queue's context entity when it resolves, else the
					// construction's stock location.
					if (!this.TryGetEntity<IGameEntity>(contextGUID, out context))
					{
						context = construction.ConstructionContext.StockLocation;
					}
					eventService.Notify(new EventConstructionCompleted(this.empire, context, construction.ConstructibleElement.Name));
				}
			}
			else if (hasProgressed && eventService != null)
			{
				// Sent only when some resource was actually transferred this turn and the
				// construction did not complete.
				eventService.Notify(new EventConstructionProgressed(this.empire));
			}
			// Such a construction takes what is left: nothing goes on to the constructions after it.
			if (construction.ConstructibleElement.ConsumeResourceSurplus)
			{
				break;
			}
		}
		ColonizedStarSystem colonizedStarSystem;
		// Reported only for a colonized star system, and only when this pass completed something,
		// so a queue that was already empty stays silent.
		if (hasCompletedConstruction && constructionQueue.Count == 0 && eventService != null && this.TryGetEntity<ColonizedStarSystem>(contextGUID, out colonizedStarSystem))
		{
			eventService.Notify(new EventConstructionQueueEmpty(this.empire, colonizedStarSystem));
		}
	}

	/// <summary>
	/// Takes from the stock of each resource the construction still needs, up to what it needs.
	/// </summary>
	private bool SpendOnConstruction(Construction construction, DepartmentOfTheTreasury departmentOfTheTreasury)
	{
		// No treasury means no transfer is possible, so the construction cannot progress.
		if (departmentOfTheTreasury == null)
		{
			return false;
		}
		IConstructibleContext context = construction.ConstructionContext;
		bool hasProgressed = false;
		for (int index = 0; index < construction.Costs.Length; index++)
		{
			ICost cost = construction.Costs[index];
			// Instant costs are not stocked, on-completion costs are settled by
			// TryPayCostsOnCompletion, and resources the treasury does not know are ignored.
			if (cost.Instant || cost.InstantOnCompletion || departmentOfTheTreasury.GetResource(cost.ResourceName) == null)
			{
				continue;
			}
			// CurrentStocks runs parallel to Costs: the stock at an index holds what was already
			// paid into the cost at that index.
			IStock stock = construction.CurrentStocks[index];
			float costValue = DepartmentOfTheTreasury.GetProductionCostWithBonus(context, construction, cost);
			float available;
			// Skips a cost already filled, and a resource with no positive stock at the location.
			if (costValue - stock.Stock <= 0f || !departmentOfTheTreasury.TryGetResourceStockValue(context.StockLocationSimulationObject, cost.ResourceName, out available, true) || available <= 0f)
			{
				continue;
			}
			// Example: cost 50, stock 30, available 12 gives spent 12 and stock 42; with available
			// 40, spent is 20 and stock becomes 50.
			float spent = Math.Min(available, costValue - stock.Stock);
			// The negative amount withdraws from the stock location; if the transfer fails, the
			// construction's stock is left unchanged.
			if (!departmentOfTheTreasury.TryTransferResources(context.StockLocationSimulationObject, cost.ResourceName, -spent))
			{
				continue;
			}
			// When the remainder is fully covered the stock is set to the cost itself rather than
			// summed, so IsPaid then finds a remainder of exactly zero.
			stock.Stock = (spent < costValue - stock.Stock) ? stock.Stock + spent : costValue;
			construction.State = Construction.States.InProgress;
			this.NotifyResourceSpentOnConstruction(construction, cost.ResourceName, spent);
			hasProgressed = true;
		}
		return hasProgressed;
	}

	/// <summary>
	/// True when every stocked cost has reached its bonus-adjusted value; a construction with only
	/// instant or on-completion costs counts as paid at once.
	/// </summary>
	private static bool IsPaid(Construction construction)
	{
		for (int index = 0; index < construction.Costs.Length; index++)
		{
			ICost cost = construction.Costs[index];
			if (!cost.Instant && !cost.InstantOnCompletion && DepartmentOfTheTreasury.GetProductionCostWithBonus(construction.ConstructionContext, construction, cost) - construction.CurrentStocks[index].Stock > 0f)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// The costs due on completion are paid all together, or the construction waits.
	/// </summary>
	private static bool TryPayCostsOnCompletion(Construction construction, DepartmentOfTheTreasury departmentOfTheTreasury)
	{
		SimulationObject stockLocation = construction.ConstructionContext.StockLocationSimulationObject;
		// Amounts are kept per cost index so the second loop transfers the very values the first
		// loop checked.
		float[] amounts = new float[construction.Costs.Length];
		for (int index = 0; index < construction.Costs.Length; index++)
		{
			ICost cost = construction.Costs[index];
			if (!cost.InstantOnCompletion)
			{
				continue;
			}
			// The negated cost is a withdrawal; IsTransferOfResourcePossible takes it by
			// reference, and whatever value it leaves there is what is transferred.
			amounts[index] = -DepartmentOfTheTreasury.GetProductionCostWithBonus(construction.ConstructionContext, construction, cost);
			// Every on-completion cost is checked before any is taken, so a construction that
			// cannot pay all of them pays none.
			if (departmentOfTheTreasury == null || !departmentOfTheTreasury.IsTransferOfResourcePossible(stockLocation, cost.ResourceName, ref amounts[index]))
			{
				return false;
			}
		}
		for (int index = 0; index < construction.Costs.Length; index++)
		{
			if (construction.Costs[index].InstantOnCompletion)
			{
				// The treasury is reached here only for on-completion costs, which the first loop
				// already required a non-null treasury for.
				departmentOfTheTreasury.TryTransferResources(stockLocation, construction.Costs[index].ResourceName, amounts[index]);
			}
		}
		return true;
	}

	/// <summary>
	/// A construction whose prerequisites no longer hold stays in the queue without progress.
	/// </summary>
	private static bool ArePrerequisitesMet(Construction construction)
	{
		// The context's simulation object is both the evaluation target and the object registered
		// under the interpreter context name.
		SimulationObject simulationObject = construction.ConstructionContext.SimulationObject;
		PrerequisiteContext prerequisiteContext = new PrerequisiteContext(simulationObject);
		prerequisiteContext.Register(InterpreterContext.ContextName, simulationObject);
		return PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(prerequisiteContext, construction.ConstructibleElement, construction.ConstructibleElement, ConstructionFlags.PrerequisiteAsArray);
	}
}
