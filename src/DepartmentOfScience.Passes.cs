using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

/// <summary>
/// The research turn: stages whose technology counts are reached are unlocked, researches that can
/// no longer be made are dropped, and the research stock is spent on the researches in queue order.
/// </summary>
public partial class DepartmentOfScience
{
	protected override IEnumerator OnInitialize()
	{
		IEnumerator enumerator = base.OnInitialize();
		while (enumerator != null && enumerator.MoveNext())
		{
			yield return enumerator.Current;
		}
		// The research object is the empire's ClassResearch child, where technology prerequisites look.
		IDatabase<SimulationDescriptor> descriptors = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor researchClass;
		if (descriptors != null && descriptors.TryGetValue(TechnologyDefinition.DefaultClassReadOnly, out researchClass))
		{
			this.ResearchSimulationObjectWrapper.AddDescriptor(researchClass, true);
		}
		((SimulationObjectWrapper)base.Empire).AddChild(this.ResearchSimulationObjectWrapper);
		base.Empire.RegisterPass("GameServerState_Turn_Begin", "ComputeEmpireUnlocks", this.GameServerState_Turn_Begin_ComputeEmpireUnlocks);
		base.Empire.RegisterPass("GameClientState_Turn_End", "CancelUnavailableResearches", this.GameClientState_Turn_End_CancelUnavailableResearches);
		base.Empire.RegisterPass("GameClientState_Turn_End", "ComputeResearch", this.GameClientState_Turn_End_ComputeResearch, "CancelUnavailableResearches");
	}

	/// <summary>
	/// A research can no longer be made once its technology is researched (traded, unlocked) or
	/// when the empire fails the technology's prerequisites that disable or discard it.
	/// </summary>
	private bool IsResearchUnavailable(Construction construction)
	{
		if (construction.WillBeCancelled() || this.IsResearched(construction.ConstructibleElement.Name))
		{
			return true;
		}
		IPrerequisiteProvider prerequisiteProvider = construction.ConstructibleElement as IPrerequisiteProvider;
		return prerequisiteProvider != null && this.empire.SimulationObject != null && !PrerequisiteHelper.CheckPrerequisites(this.empire.SimulationObject, prerequisiteProvider, new string[]
		{
			ConstructionFlags.Disable,
			ConstructionFlags.Discard
		});
	}

	private void CancelResearch(Construction construction)
	{
		if (!this.ResearchQueue.Remove(construction))
		{
			this.researchesInProgress.Remove(construction);
		}
		construction.State = Construction.States.Cancelled;
		this.OnResearchQueueChanged(ConstructionChangeEventAction.Cancelled, construction);
	}

	/// <summary>
	/// The research being made, or the head of the queue that starts now.
	/// </summary>
	private Construction GetOrStartNextResearch()
	{
		if (this.researchesInProgress.Count > 0)
		{
			return this.researchesInProgress[0];
		}
		Construction construction = this.ResearchQueue.Dequeue();
		if (construction == null)
		{
			return null;
		}
		construction.State = Construction.States.InProgress;
		this.researchesInProgress.Add(construction);
		this.OnResearchQueueChanged(ConstructionChangeEventAction.Started, construction);
		return construction;
	}

	/// <summary>
	/// Puts what the stock location holds into each cost still to pay; true once every cost paid
	/// over turns is filled and the costs due on completion can be taken.
	/// </summary>
	private bool InvestInResearch(Construction construction, DepartmentOfTheTreasury departmentOfTheTreasury)
	{
		IConstructibleContext context = construction.ConstructionContext;
		if (construction.CurrentStocks == null || construction.CurrentStocks.Length != construction.Costs.Length)
		{
			IStock[] stocks = new IStock[construction.Costs.Length];
			for (int index = 0; index < stocks.Length; index++)
			{
				stocks[index] = new ConstructionResourceStock(construction.Costs[index].ResourceName, 0f);
			}
			construction.CurrentStocks = stocks;
		}
		bool filled = true;
		for (int index = 0; index < construction.Costs.Length; index++)
		{
			ICost cost = construction.Costs[index];
			if (cost == null || cost.Instant || cost.InstantOnCompletion)
			{
				continue;
			}
			IStock stock = construction.CurrentStocks[index];
			float missing = DepartmentOfTheTreasury.GetProductionCostWithBonus(context, construction, cost) - stock.Stock;
			if (missing <= 0f)
			{
				continue;
			}
			float available;
			if (this.CanPayFrom(departmentOfTheTreasury, cost.ResourceName) && departmentOfTheTreasury.TryGetResourceStockValue(context.StockLocationSimulationObject, cost.ResourceName, out available, true) && available > 0f)
			{
				float invested = Math.Min(missing, available);
				if (departmentOfTheTreasury.TryTransferResources(context.StockLocationSimulationObject, cost.ResourceName, -invested))
				{
					stock.Stock += invested;
					missing -= invested;
				}
			}
			if (missing > 0f)
			{
				filled = false;
			}
		}
		if (!filled)
		{
			return false;
		}
		for (int index = 0; index < construction.Costs.Length; index++)
		{
			ICost cost = construction.Costs[index];
			if (cost == null || !cost.InstantOnCompletion)
			{
				continue;
			}
			float amount = -DepartmentOfTheTreasury.GetProductionCostWithBonus(context, construction, cost);
			if (!this.CanPayFrom(departmentOfTheTreasury, cost.ResourceName) || !departmentOfTheTreasury.IsTransferOfResourcePossible(context.StockLocationSimulationObject, cost.ResourceName, ref amount))
			{
				return false;
			}
		}
		for (int index = 0; index < construction.Costs.Length; index++)
		{
			ICost cost = construction.Costs[index];
			if (cost != null && cost.InstantOnCompletion)
			{
				departmentOfTheTreasury.TryTransferResources(context.StockLocationSimulationObject, cost.ResourceName, -DepartmentOfTheTreasury.GetProductionCostWithBonus(context, construction, cost));
			}
		}
		return true;
	}

	private bool CanPayFrom(DepartmentOfTheTreasury departmentOfTheTreasury, StaticString resourceName)
	{
		return departmentOfTheTreasury != null && departmentOfTheTreasury.IsInitialized && departmentOfTheTreasury.GetResource(resourceName) != null;
	}

	private void CompleteResearch(Construction construction)
	{
		this.researchesInProgress.Remove(construction);
		construction.State = Construction.States.Completed;
		this.OnResearchQueueChanged(ConstructionChangeEventAction.Completed, construction);
		this.UnlockTechnology((string)construction.ConstructibleElement.Name, false, true, true, true, true, false);
	}

	/// <summary>
	/// Server side: a stage is unlocked by order, as god mode does, once the research object holds
	/// the technology counts of each of its quadrants.
	/// </summary>
	private IEnumerator GameServerState_Turn_Begin_ComputeEmpireUnlocks(string context, string name)
	{
		if (this.empire.PlayerControllers == null || this.empire.PlayerControllers.Server == null)
		{
			yield break;
		}
		IDatabase<TechnologyStageDefinition> database = Databases.GetDatabase<TechnologyStageDefinition>(false);
		if (database == null)
		{
			yield break;
		}
		foreach (TechnologyStageDefinition technologyStageDefinition in database.GetValues())
		{
			if (!this.IsResearched(technologyStageDefinition.Name) && technologyStageDefinition.CheckUnlocks(this.ResearchSimulationObjectWrapper))
			{
				this.empire.PlayerControllers.Server.PostOrder(new OrderUnlockTechnology(this.empire.Index, technologyStageDefinition.Name, !technologyStageDefinition.HideNotification));
			}
		}
	}

	private IEnumerator GameClientState_Turn_End_CancelUnavailableResearches(string context, string name)
	{
		List<Construction> researches = new List<Construction>(this.researchesInProgress);
		researches.AddRange(this.ResearchQueue.PendingConstructions);
		foreach (Construction construction in researches)
		{
			if (this.IsResearchUnavailable(construction))
			{
				this.CancelResearch(construction);
			}
		}
		yield break;
	}

	/// <summary>
	/// The stock goes to the researches in order: what a completed research leaves goes on to the
	/// next one.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_ComputeResearch(string context, string name)
	{
		DepartmentOfTheTreasury departmentOfTheTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
		for (Construction construction = this.GetOrStartNextResearch(); construction != null; construction = this.GetOrStartNextResearch())
		{
			if (!this.InvestInResearch(construction, departmentOfTheTreasury))
			{
				break;
			}
			this.CompleteResearch(construction);
		}
		yield break;
	}
}
