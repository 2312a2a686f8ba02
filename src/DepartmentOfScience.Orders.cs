/*
 * Each of the five orders named in the attributes has a preprocessor and a processor coroutine.
 * The preprocessor checks the order against the databases and the empire's research state, and may
 * write a value on the order: a new construction GUID, or a buyout cost. The processor looks the
 * order up again and applies it. Queue and cancel change the research queue and the in-progress
 * list, where researches are found by GUID. Buyout and unlock take a research out of progress as
 * completed and then unlock its technology. A link interaction adds the link's descriptors to the
 * research simulation object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

[OrderProcessor(typeof(OrderQueueResearch), "QueueResearch")]
[OrderProcessor(typeof(OrderCancelResearch), "CancelResearch")]
[OrderProcessor(typeof(OrderBuyoutTechnology), "BuyoutTechnology")]
[OrderProcessor(typeof(OrderUnlockTechnology), "UnlockTechnology")]
[OrderProcessor(typeof(OrderInteractWithTechnologyLink), "InteractWithTechnologyLink")]
public partial class DepartmentOfScience
{
	/// <summary>
	/// Returns null, without throwing, when the database is missing, the name is null or empty, or
	/// no entry has that name.
	/// </summary>
	private static TechnologyDefinition FindTechnologyDefinition(StaticString technologyName)
	{
		IDatabase<TechnologyDefinition> database = Databases.GetDatabase<TechnologyDefinition>(false);
		TechnologyDefinition technologyDefinition;
		return (database != null && !StaticString.IsNullOrEmpty(technologyName) && database.TryGetValue(technologyName, out technologyDefinition)) ? technologyDefinition : null;
	}

	/// <summary>
	/// A technology or a technology stage (god mode unlocks stages by name too).
	/// </summary>
	private static ScienceConstructibleElement FindScienceElement(StaticString name)
	{
		// The lookup goes technology first, then stage, then any science element, and the first
		// match wins. An empty name stops here with null.
		ScienceConstructibleElement element = DepartmentOfScience.FindTechnologyDefinition(name);
		if (element != null || StaticString.IsNullOrEmpty(name))
		{
			return element;
		}
		IDatabase<TechnologyStageDefinition> stages = Databases.GetDatabase<TechnologyStageDefinition>(false);
		TechnologyStageDefinition stage;
		if (stages != null && stages.TryGetValue(name, out stage))
		{
			return stage;
		}
		IDatabase<ScienceConstructibleElement> elements = Databases.GetDatabase<ScienceConstructibleElement>(false);
		return (elements != null && elements.TryGetValue(name, out element)) ? element : null;
	}

	/// <summary>
	/// The research construction with this GUID, queued or in progress.
	/// </summary>
	private Construction GetResearchConstruction(GameEntityGUID constructionGUID)
	{
		// The queue is searched before the in-progress list. The result is null when the GUID is
		// in neither.
		Construction construction = this.ResearchQueue.Get(match => match.GUID == constructionGUID);
		return construction ?? this.researchesInProgress.Find(match => match.GUID == constructionGUID);
	}

	private bool QueueResearchPreprocessor(OrderQueueResearch order)
	{
		// A technology is queued only if its definition exists and its state is exactly Available.
		// Any other state is logged with its value and refused.
		TechnologyDefinition technologyDefinition = DepartmentOfScience.FindTechnologyDefinition(order.TechnologyName);
		if (technologyDefinition == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve technology '{2}'", new object[]
			{
				this.empire,
				order.GetType(),
				order.TechnologyName
			});
			return false;
		}
		ScienceConstructibleElement.State state = this.GetTechnologyState(technologyDefinition);
		if (state != ScienceConstructibleElement.State.Available)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: technology '{2}' cannot be queued ({3})", new object[]
			{
				this.empire,
				order.GetType(),
				order.TechnologyName,
				state
			});
			return false;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: no game entity repository", new object[]
			{
				this.empire,
				order.GetType()
			});
			return false;
		}
		// The GUID is written on the order here, so the processor uses the order's value instead
		// of generating one.
		order.ConstructionGameEntityGUID = gameEntityRepositoryService.GenerateGUID();
		return true;
	}

	private IEnumerator QueueResearchProcessor(OrderQueueResearch order)
	{
		TechnologyDefinition technologyDefinition = DepartmentOfScience.FindTechnologyDefinition(order.TechnologyName);
		if (technologyDefinition == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve technology '{2}'", new object[]
			{
				this.empire,
				order.GetType(),
				order.TechnologyName
			});
			yield break;
		}
		// The state is checked again when the order is processed. A technology no longer Available
		// ends the order silently, while a missing definition logs an error.
		if (this.GetTechnologyState(technologyDefinition) != ScienceConstructibleElement.State.Available)
		{
			yield break;
		}
		Construction construction = this.CreateResearch(order.ConstructionGameEntityGUID, technologyDefinition);
		// Head goes to index 0, so GetOrStartNextResearch takes it before the other queued
		// researches. Any other Position value appends.
		if (order.Position == OrderQueueResearch.QueuePosition.Head)
		{
			this.ResearchQueue.Insert(0, construction);
		}
		else
		{
			this.ResearchQueue.Enqueue(construction);
		}
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventResearchQueued(this.empire, this.ResearchQueue, construction));
		}
		yield break;
	}

	// A research of the technology, nothing put into it yet.
	private Construction CreateResearch(GameEntityGUID constructionGUID, TechnologyDefinition technologyDefinition)
	{
		Construction construction = new Construction(constructionGUID, technologyDefinition, new DepartmentOfScience.ResearchContext(this.empire));
		// Null costs or reductions become empty arrays, so Costs.Length is always usable. With no
		// costs the stock array is empty.
		construction.Costs = technologyDefinition.Costs ?? new ICost[0];
		construction.CostReductions = technologyDefinition.CostReductions ?? new CostReduction[0];
		// There is one zero stock per cost, at the same index, so CurrentStocks[i] fills Costs[i].
		// InvestInResearch relies on this alignment and rebuilds the stocks when the lengths
		// differ.
		IStock[] stocks = new IStock[construction.Costs.Length];
		for (int index = 0; index < stocks.Length; index++)
		{
			stocks[index] = new ConstructionResourceStock(construction.Costs[index].ResourceName, 0f);
		}
		construction.CurrentStocks = stocks;
		return construction;
	}

	private bool CancelResearchPreprocessor(OrderCancelResearch order)
	{
		// The order is accepted when the GUID is either queued or in progress.
		if (this.GetResearchConstruction(order.ConstructionGameEntityGUID) == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve research construction #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.ConstructionGameEntityGUID
			});
			return false;
		}
		return true;
	}

	private IEnumerator CancelResearchProcessor(OrderCancelResearch order)
	{
		Construction construction = this.GetResearchConstruction(order.ConstructionGameEntityGUID);
		if (construction == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve research construction #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.ConstructionGameEntityGUID
			});
			yield break;
		}
		// Remove returns false when the research is not queued, so it is then taken from the
		// in-progress list. Both branches mark it Cancelled and raise the event.
		if (!this.ResearchQueue.Remove(construction))
		{
			this.researchesInProgress.Remove(construction);
		}
		construction.State = Construction.States.Cancelled;
		this.OnResearchQueueChanged(ConstructionChangeEventAction.Cancelled, construction);
		yield break;
	}

	/// <summary>
	/// The server checks the price with the treasury and writes it on the order, so every client
	/// charges the amount checked here.
	/// </summary>
	private bool BuyoutTechnologyPreprocessor(OrderBuyoutTechnology order)
	{
		Construction construction = this.GetResearchConstruction(order.ConstructionGameEntityGUID);
		if (construction == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve research construction #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.ConstructionGameEntityGUID
			});
			return false;
		}
		// A free buyout skips the treasury check and leaves BuyoutCost unset, and the processor
		// then charges nothing.
		if (order.Free)
		{
			return true;
		}
		DepartmentOfTheTreasury departmentOfTheTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
		float buyoutCost;
		// A missing treasury refuses the order. The checked price is written on the order only
		// when the buyout is accepted.
		if (departmentOfTheTreasury == null || !departmentOfTheTreasury.CanBuyoutTechnology(construction, order.ResourceName, out buyoutCost, null))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Cannot buyout {2} with {3}", new object[]
			{
				this.empire,
				order.GetType(),
				construction.ConstructibleElement.Name,
				order.ResourceName
			});
			return false;
		}
		order.BuyoutCost = buyoutCost;
		return true;
	}

	private IEnumerator BuyoutTechnologyProcessor(OrderBuyoutTechnology order)
	{
		Construction construction = this.GetResearchConstruction(order.ConstructionGameEntityGUID);
		if (construction == null)
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve research construction #{2}", new object[]
			{
				this.empire,
				order.GetType(),
				order.ConstructionGameEntityGUID
			});
			yield break;
		}
		if (!order.Free)
		{
			DepartmentOfTheTreasury departmentOfTheTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
			// The negative amount debits the empire's simulation object: a BuyoutCost of 120 is
			// transferred as -120. If the transfer fails, the order ends before the research is
			// marked bought out or anything is unlocked.
			if (departmentOfTheTreasury == null || !departmentOfTheTreasury.TryTransferResources(this.empire.SimulationObject, order.ResourceName, -order.BuyoutCost))
			{
				Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Cannot afford {2} {3}", new object[]
				{
					this.empire,
					order.GetType(),
					order.BuyoutCost,
					order.ResourceName
				});
				yield break;
			}
		}
		construction.IsAlreadyBoughtOut = true;
		// Only a research in progress is completed and reported here. A queued one stays in the
		// queue with IsAlreadyBoughtOut set.
		if (this.researchesInProgress.Remove(construction))
		{
			construction.State = Construction.States.Completed;
			this.OnResearchQueueChanged(ConstructionChangeEventAction.Completed, construction);
		}
		// The last argument is true here, while the unlock order and CompleteResearch pass false.
		this.UnlockTechnology((string)construction.ConstructibleElement.Name, false, true, true, true, true, true);
		yield break;
	}

	private bool UnlockTechnologyPreprocessor(OrderUnlockTechnology order)
	{
		// FindScienceElement is used, so stages and other science elements can be unlocked by
		// name, not only technologies. The turn-begin pass posts this order for stages.
		if (DepartmentOfScience.FindScienceElement(order.TechnologyName) == null)
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve technology '{2}'", new object[]
			{
				this.empire,
				order.GetType(),
				order.TechnologyName
			});
			return false;
		}
		if (this.IsResearched(order.TechnologyName))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: technology '{2}' is already researched", new object[]
			{
				this.empire,
				order.GetType(),
				order.TechnologyName
			});
			return false;
		}
		return true;
	}

	private IEnumerator UnlockTechnologyProcessor(OrderUnlockTechnology order)
	{
		// The research is matched by element name rather than GUID, and only the first match is
		// completed. Queued researches of the same name are left as they are.
		Construction inProgress = this.researchesInProgress.Find(match => match.ConstructibleElement != null && match.ConstructibleElement.Name == order.TechnologyName);
		if (inProgress != null)
		{
			this.researchesInProgress.Remove(inProgress);
			inProgress.State = Construction.States.Completed;
			this.OnResearchQueueChanged(ConstructionChangeEventAction.Completed, inProgress);
		}
		// The third flag comes from the order's Notify. ComputeEmpireUnlocks sets it to the
		// opposite of the stage's HideNotification.
		this.UnlockTechnology((string)order.TechnologyName, false, true, order.Notify, true, true, false);
		yield break;
	}

	private bool InteractWithTechnologyLinkPreprocessor(OrderInteractWithTechnologyLink order)
	{
		IDatabase<TechnologyLinkDefinition> database = Databases.GetDatabase<TechnologyLinkDefinition>(false);
		TechnologyLinkDefinition technologyLink;
		// A null or empty link name is refused here, before the database lookup.
		if (database == null || StaticString.IsNullOrEmpty(order.InteractiveTechnologyLinkName) || !database.TryGetValue(order.InteractiveTechnologyLinkName, out technologyLink))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve technology link '{2}'", new object[]
			{
				this.empire,
				order.GetType(),
				order.InteractiveTechnologyLinkName
			});
			return false;
		}
		// The test is made against the research object, which is where the processor adds the
		// link's descriptors.
		if (technologyLink.IsResearched(this.ResearchSimulationObjectWrapper))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: technology link '{2}' is already unlocked", new object[]
			{
				this.empire,
				order.GetType(),
				order.InteractiveTechnologyLinkName
			});
			return false;
		}
		if (!technologyLink.IsAvailable(this.empire))
		{
			Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: technology link '{2}' is not available", new object[]
			{
				this.empire,
				order.GetType(),
				order.InteractiveTechnologyLinkName
			});
			return false;
		}
		return true;
	}

	/// <summary>
	/// The link's descriptors go on the research object, which is what makes the link researched.
	/// </summary>
	private IEnumerator InteractWithTechnologyLinkProcessor(OrderInteractWithTechnologyLink order)
	{
		IDatabase<TechnologyLinkDefinition> database = Databases.GetDatabase<TechnologyLinkDefinition>(false);
		TechnologyLinkDefinition technologyLink;
		if (database == null || !database.TryGetValue(order.InteractiveTechnologyLinkName, out technologyLink))
		{
			Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve technology link '{2}'", new object[]
			{
				this.empire,
				order.GetType(),
				order.InteractiveTechnologyLinkName
			});
			yield break;
		}
		// A null descriptor collection, or a null entry in it, is skipped. Refresh runs once,
		// after every descriptor is added.
		IEnumerable<SimulationDescriptor> descriptors = technologyLink.GetDescriptors();
		if (descriptors != null)
		{
			foreach (SimulationDescriptor descriptor in descriptors)
			{
				if (descriptor != null)
				{
					this.ResearchSimulationObjectWrapper.AddDescriptor(descriptor, true);
				}
			}
		}
		this.ResearchSimulationObjectWrapper.Refresh(false);
		this.NotifyTechnologyLinkUnlocked(technologyLink);
		yield break;
	}

	/// <summary>
	/// Research is paid from the empire's own stocks: the empire is the context of its research.
	/// </summary>
	private class ResearchContext : IConstructibleContext
	{
		public ResearchContext(Empire empire)
		{
			this.Empire = empire;
		}

		public Empire Empire { get; private set; }

		public GameEntityGUID GUID
		{
			get
			{
				return this.Empire.GUID;
			}
		}

		public StaticString[] ConstructibleCategories
		{
			get
			{
				// A new empty array is returned on each read, so research belongs to no
				// constructible category.
				return new StaticString[0];
			}
		}

		public SimulationObject SimulationObject
		{
			get
			{
				return this.Empire.SimulationObject;
			}
		}

		/// <summary>
		/// The stock location is the empire's simulation object, so InvestInResearch takes research
		/// resources from the empire's own stocks.
		/// </summary>
		public SimulationObject StockLocationSimulationObject
		{
			get
			{
				return this.Empire.SimulationObject;
			}
		}

		public IGameEntity StockLocation
		{
			get
			{
				return this.Empire;
			}
		}
	}
}
