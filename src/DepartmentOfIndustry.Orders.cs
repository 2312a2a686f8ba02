/*
 * Each order listed in the attributes has a preprocessor that checks it against the current game
 * and writes the values decided then into the order. Those values are the new construction's GUIDs
 * and a buyout's price. The matching processor coroutine finds the entities again from the order's
 * GUIDs, applies the change, and stops with a logged error if something has gone missing since.
 * Preprocessor refusals are logged as warnings and processor failures as errors. Construction
 * queues are found from the order's context, and a colonized planet falls back to its system's
 * queue.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

[OrderProcessor(typeof(OrderQueueConstruction), "QueueConstruction")]
[OrderProcessor(typeof(OrderCancelConstruction), "CancelConstruction")]
[OrderProcessor(typeof(OrderMoveConstruction), "MoveConstruction")]
[OrderProcessor(typeof(OrderClearConstructionQueue), "ClearConstructionQueue")]
[OrderProcessor(typeof(OrderBuyoutConstruction), "BuyoutConstruction")]
[OrderProcessor(typeof(OrderQueuePlanetColonizationConstruction), "QueuePlanetColonizationConstruction")]
[OrderProcessor(typeof(OrderQueuePlanetCuriosityExpedition), "QueuePlanetCuriosityExpedition")]
[OrderProcessor(typeof(OrderScrapStarSystemImprovements), "ScrapStarSystemImprovements")]
public partial class DepartmentOfIndustry
{
	/// <summary>
	/// Refuses the order unless the element, the context's queue and the target all resolve, and
	/// the target's own queue does not already hold the element. It then writes fresh GUIDs into
	/// the order for the processor to use.
	/// </summary>
	private bool QueueConstructionPreprocessor(OrderQueueConstruction order)
	{
		ConstructibleElement constructibleElement = DepartmentOfIndustry.FindConstructibleElement(order.ConstructibleElementName);
		if (constructibleElement == null)
		{
			this.LogPreprocessorFailure(order, "Could not retrieve constructible '{2}'", order.ConstructibleElementName);
			return false;
		}
		if (this.GetQueueOfContext(order.ContextGUID) == null)
		{
			this.LogPreprocessorFailure(order, "No construction queue for context #{2}", order.ContextGUID);
			return false;
		}
		IConstructibleContext target;
		if (!this.TryGetEntity<IConstructibleContext>(order.TargetGUID, out target))
		{
			this.LogPreprocessorFailure(order, "Could not retrieve constructible context #{2}", order.TargetGUID);
			return false;
		}
		// What a context's queue holds is no longer available to it (GetAvailableConstructibles).
		ConstructionQueue targetQueue = this.GetConstructionQueue(target.GUID);
		// A target with no queue of its own skips the duplicate check.
		if (targetQueue != null && targetQueue.Get(constructibleElement) != null)
		{
			this.LogPreprocessorFailure(order, "'{2}' is already queued for #{3}", order.ConstructibleElementName, order.TargetGUID);
			return false;
		}
		// The lambdas store the GUIDs in the order, so the processor builds the construction with
		// them instead of generating its own.
		return this.ReserveConstructionGUIDs(order, constructibleElement, guid => order.ConstructionGameEntityGUID = guid, guids => order.AdditionalGUIDs = guids);
	}

	/// <summary>
	/// A construction of the same category already pending on the same planet is replaced (the
	/// panel that posts the order asks the player to confirm that).
	/// </summary>
	private IEnumerator QueueConstructionProcessor(OrderQueueConstruction order)
	{
		// Everything is resolved again from the order, since the game may have changed after the
		// preprocessor ran.
		ConstructibleElement constructibleElement = DepartmentOfIndustry.FindConstructibleElement(order.ConstructibleElementName);
		ConstructionQueue constructionQueue = this.GetQueueOfContext(order.ContextGUID);
		IConstructibleContext target;
		if (constructibleElement == null || constructionQueue == null || !this.TryGetEntity<IConstructibleContext>(order.TargetGUID, out target))
		{
			this.LogProcessorFailure(order, "Could not retrieve the constructible, the queue or the target");
			yield break;
		}
		// Replacements are collected first and cancelled afterwards, because cancelling changes
		// PendingConstructions while it would be enumerated. Only colonized planet targets replace
		// anything. Queuing a category X element on planet P cancels pending category X work on P
		// only.
		List<Construction> replacedConstructions = new List<Construction>();
		foreach (Construction construction in constructionQueue.PendingConstructions)
		{
			if (target is ColonizedPlanet && construction.ConstructionContext != null && construction.ConstructionContext.GUID == target.GUID && construction.ConstructibleElement != null && construction.ConstructibleElement.Category == constructibleElement.Category)
			{
				replacedConstructions.Add(construction);
			}
		}
		for (int index = 0; index < replacedConstructions.Count; index++)
		{
			// A null stock location is passed for a replaced construction; an explicit cancel
			// passes the context entity.
			this.ClientCancelConstruction(replacedConstructions[index], null);
		}
		// The new construction goes to the end of the queue, after any replaced ones have left.
		constructionQueue.Enqueue(DepartmentOfIndustry.CreateConstruction(order.ConstructionGameEntityGUID, constructibleElement, target, order.AdditionalGUIDs));
	}

	private bool CancelConstructionPreprocessor(OrderCancelConstruction order)
	{
		if (this.GetPendingConstruction(order.ContextGUID, order.ConstructionGameEntityGUID) == null)
		{
			this.LogPreprocessorFailure(order, "Could not retrieve construction #{2}", order.ConstructionGameEntityGUID);
			return false;
		}
		return true;
	}

	private IEnumerator CancelConstructionProcessor(OrderCancelConstruction order)
	{
		Construction construction = this.GetPendingConstruction(order.ContextGUID, order.ConstructionGameEntityGUID);
		if (construction == null)
		{
			this.LogProcessorFailure(order, "Could not retrieve construction #{2}", order.ConstructionGameEntityGUID);
			yield break;
		}
		IGameEntity stockLocation;
		// If the context is not found, the stock location stays null and the cancel still goes
		// ahead.
		this.TryGetEntity<IGameEntity>(order.ContextGUID, out stockLocation);
		this.ClientCancelConstruction(construction, stockLocation);
	}

	private bool MoveConstructionPreprocessor(OrderMoveConstruction order)
	{
		if (this.GetPendingConstruction(order.ContextGUID, order.ConstructionGameEntityGUID) == null)
		{
			this.LogPreprocessorFailure(order, "Could not retrieve construction #{2}", order.ConstructionGameEntityGUID);
			return false;
		}
		// Only a negative index is refused here; the upper bound is left to the queue's Insert.
		if (order.NewIndex < 0)
		{
			this.LogPreprocessorFailure(order, "Invalid queue index {2}", order.NewIndex);
			return false;
		}
		return true;
	}

	private IEnumerator MoveConstructionProcessor(OrderMoveConstruction order)
	{
		ConstructionQueue constructionQueue = this.GetQueueOfContext(order.ContextGUID);
		Construction construction = this.GetPendingConstruction(order.ContextGUID, order.ConstructionGameEntityGUID);
		if (construction == null)
		{
			this.LogProcessorFailure(order, "Could not retrieve construction #{2}", order.ConstructionGameEntityGUID);
			yield break;
		}
		// The construction is found in this same queue, so the queue is not null here. The index
		// counts positions after removal: moving A to 2 in A, B, C gives B, C, then A.
		constructionQueue.Remove(construction);
		constructionQueue.Insert(order.NewIndex, construction);
	}

	private bool ClearConstructionQueuePreprocessor(OrderClearConstructionQueue order)
	{
		if (this.GetQueueOfContext(order.ContextGUID) == null)
		{
			this.LogPreprocessorFailure(order, "No construction queue for context #{2}", order.ContextGUID);
			return false;
		}
		return true;
	}

	private IEnumerator ClearConstructionQueueProcessor(OrderClearConstructionQueue order)
	{
		ConstructionQueue constructionQueue = this.GetQueueOfContext(order.ContextGUID);
		if (constructionQueue == null)
		{
			this.LogProcessorFailure(order, "No construction queue for context #{2}", order.ContextGUID);
			yield break;
		}
		// Clears the whole queue, with a null stock location.
		this.ClearConstructionQueue(constructionQueue, null);
	}

	/// <summary>
	/// The server prices the buyout (Free skips price and payment) and every peer charges that
	/// price.
	/// </summary>
	private bool BuyoutConstructionPreprocessor(OrderBuyoutConstruction order)
	{
		Construction construction = this.GetPendingConstruction(order.ContextGUID, order.ConstructionGameEntityGUID);
		if (construction == null)
		{
			this.LogPreprocessorFailure(order, "Could not retrieve construction #{2}", order.ConstructionGameEntityGUID);
			return false;
		}
		if (order.Free)
		{
			// A free buyout records a cost of 0 and skips the treasury check entirely.
			order.BuyoutCost = 0f;
			return true;
		}
		DepartmentOfTheTreasury departmentOfTheTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
		ColonizedStarSystem colonizedStarSystem;
		// The system is null when the context is not a colonized star system; the price is asked
		// for with that null system.
		this.TryGetEntity<ColonizedStarSystem>(order.ContextGUID, out colonizedStarSystem);
		float buyoutCost;
		if (departmentOfTheTreasury == null || !departmentOfTheTreasury.CanBuyout(construction, order.ResourceName, colonizedStarSystem, out buyoutCost, null, false))
		{
			this.LogPreprocessorFailure(order, "Cannot buy out construction #{2}", order.ConstructionGameEntityGUID);
			return false;
		}
		// The price the processor charges is fixed here and is not worked out again later.
		order.BuyoutCost = buyoutCost;
		return true;
	}

	private IEnumerator BuyoutConstructionProcessor(OrderBuyoutConstruction order)
	{
		Construction construction = this.GetPendingConstruction(order.ContextGUID, order.ConstructionGameEntityGUID);
		if (construction == null)
		{
			this.LogProcessorFailure(order, "Could not retrieve construction #{2}", order.ConstructionGameEntityGUID);
			yield break;
		}
		if (!order.Free)
		{
			DepartmentOfTheTreasury departmentOfTheTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
			// Charges the price fixed by the preprocessor, as a negative transfer. If the transfer
			// fails, the construction is left unbought.
			if (departmentOfTheTreasury == null || !departmentOfTheTreasury.TryTransferResources(this.empire.SimulationObject, order.ResourceName, -order.BuyoutCost))
			{
				this.LogProcessorFailure(order, "Cannot afford {2} {3}", order.BuyoutCost, order.ResourceName);
				yield break;
			}
			this.NotifyResourceSpentOnConstruction(construction, order.ResourceName, order.BuyoutCost);
		}
		// Reached both after a successful payment and for a free buyout.
		construction.IsAlreadyBoughtOut = true;
	}

	private bool QueuePlanetColonizationConstructionPreprocessor(OrderQueuePlanetColonizationConstruction order)
	{
		PlanetColonizationConstructibleElement constructibleElement = DepartmentOfIndustry.FindPlanetColonizationConstructible(order.ConstructibleElementName);
		if (constructibleElement == null)
		{
			this.LogPreprocessorFailure(order, "Could not retrieve colonization constructible '{2}'", order.ConstructibleElementName);
			return false;
		}
		ConstructionQueue constructionQueue = this.GetQueueOfContext(order.ContextGUID);
		if (constructionQueue == null)
		{
			this.LogPreprocessorFailure(order, "No construction queue for context #{2}", order.ContextGUID);
			return false;
		}
		Planet planet;
		if (!this.TryGetEntity<Planet>(order.PlanetGUID, out planet))
		{
			this.LogPreprocessorFailure(order, "Could not retrieve planet #{2}", order.PlanetGUID);
			return false;
		}
		// Refused when the context's queue already holds this element for this planet's GUID.
		if (constructionQueue.Exists(construction => construction.ConstructibleElement == constructibleElement && construction.ConstructionContext != null && construction.ConstructionContext.GUID == planet.GUID))
		{
			this.LogPreprocessorFailure(order, "Planet #{2} is already queued for colonization", order.PlanetGUID);
			return false;
		}
		// Colonizability is checked for this empire at the time of the order.
		if (!planet.IsColonizable(this.empire, null))
		{
			this.LogPreprocessorFailure(order, "Planet #{2} cannot be colonized", order.PlanetGUID);
			return false;
		}
		return this.ReserveConstructionGUIDs(order, constructibleElement, guid => order.ConstructionGameEntityGUID = guid, guids => order.AdditionalGUIDs = guids);
	}

	private IEnumerator QueuePlanetColonizationConstructionProcessor(OrderQueuePlanetColonizationConstruction order)
	{
		PlanetColonizationConstructibleElement constructibleElement = DepartmentOfIndustry.FindPlanetColonizationConstructible(order.ConstructibleElementName);
		ConstructionQueue constructionQueue = this.GetQueueOfContext(order.ContextGUID);
		Planet planet;
		ColonizedStarSystem colonizedStarSystem;
		// The context must resolve to a colonized star system here, because that system pays for
		// the colonization.
		if (constructibleElement == null || constructionQueue == null || !this.TryGetEntity<Planet>(order.PlanetGUID, out planet) || !this.TryGetEntity<ColonizedStarSystem>(order.ContextGUID, out colonizedStarSystem))
		{
			this.LogProcessorFailure(order, "Could not retrieve the constructible, the queue or the planet");
			yield break;
		}
		// The planet has no stock nor owner yet: the colonization is paid by the system that builds it.
		constructionQueue.Enqueue(DepartmentOfIndustry.CreateConstruction(order.ConstructionGameEntityGUID, constructibleElement, new CustomSerializableConstructionContext(colonizedStarSystem, planet), order.AdditionalGUIDs));
	}

	private bool QueuePlanetCuriosityExpeditionPreprocessor(OrderQueuePlanetCuriosityExpedition order)
	{
		ColonizedStarSystem colonizedStarSystem;
		// The context must be one of the empire's systems with a queue; a planet's context does
		// not fall back here.
		if (!this.TryGetEntity<ColonizedStarSystem>(order.ContextGUID, out colonizedStarSystem) || this.GetConstructionQueue(colonizedStarSystem) == null)
		{
			this.LogPreprocessorFailure(order, "Could not retrieve the construction queue of system #{2}", order.ContextGUID);
			return false;
		}
		Curiosity curiosity;
		if (!this.TryGetEntity<Curiosity>(order.CuriosityGUID, out curiosity))
		{
			this.LogPreprocessorFailure(order, "Could not retrieve curiosity #{2}", order.CuriosityGUID);
			return false;
		}
		// The expedition must be one the curiosity's own definition lists, matched by name.
		PlanetCuriosityExpeditionDefinition expeditionDefinition = DepartmentOfIndustry.FindExpeditionDefinition(curiosity, order.ConstructibleElementName);
		if (expeditionDefinition == null)
		{
			this.LogPreprocessorFailure(order, "Curiosity #{2} has no expedition '{3}'", order.CuriosityGUID, order.ConstructibleElementName);
			return false;
		}
		if (!curiosity.CanBeSearched(this.empire, null, null))
		{
			this.LogPreprocessorFailure(order, "Curiosity #{2} cannot be searched", order.CuriosityGUID);
			return false;
		}
		// At most one expedition per curiosity per system queue, compared by the Curiosity
		// reference.
		if (this.GetConstructionQueue(colonizedStarSystem).Exists(construction => construction.ConstructionContext is PlanetCuriosityExpeditionContext && ((PlanetCuriosityExpeditionContext)construction.ConstructionContext).Curiosity == curiosity))
		{
			this.LogPreprocessorFailure(order, "An expedition to curiosity #{2} is already queued", order.CuriosityGUID);
			return false;
		}
		// The additional GUID count comes from the expedition definition.
		return this.ReserveConstructionGUIDs(order, expeditionDefinition, guid => order.ConstructionGameEntityGUID = guid, guids => order.AdditionalGUIDs = guids);
	}

	private IEnumerator QueuePlanetCuriosityExpeditionProcessor(OrderQueuePlanetCuriosityExpedition order)
	{
		ColonizedStarSystem colonizedStarSystem;
		Curiosity curiosity;
		if (!this.TryGetEntity<ColonizedStarSystem>(order.ContextGUID, out colonizedStarSystem) || this.GetConstructionQueue(colonizedStarSystem) == null || !this.TryGetEntity<Curiosity>(order.CuriosityGUID, out curiosity))
		{
			this.LogProcessorFailure(order, "Could not retrieve the queue of system #{2} or the curiosity", order.ContextGUID);
			yield break;
		}
		PlanetCuriosityExpeditionDefinition expeditionDefinition = DepartmentOfIndustry.FindExpeditionDefinition(curiosity, order.ConstructibleElementName);
		if (expeditionDefinition == null)
		{
			this.LogProcessorFailure(order, "Could not retrieve expedition '{2}'", order.ConstructibleElementName);
			yield break;
		}
		// This definition and context pair makes CreateConstruction build an expedition
		// construction.
		PlanetCuriosityExpeditionContext context = new PlanetCuriosityExpeditionContext(colonizedStarSystem, curiosity);
		this.GetConstructionQueue(colonizedStarSystem).Enqueue(DepartmentOfIndustry.CreateConstruction(order.ConstructionGameEntityGUID, expeditionDefinition, context, order.AdditionalGUIDs));
	}

	/// <summary>
	/// Eternal improvements are kept unless the order is forced. Each scrapped improvement pays
	/// back its scrap value in money, read before it is removed.
	/// </summary>
	private bool ScrapStarSystemImprovementsPreprocessor(OrderScrapStarSystemImprovements order)
	{
		// Accepts the GUID of a system or of one of its colonized planets, as long as the system
		// belongs to this empire.
		ColonizedStarSystem colonizedStarSystem = this.GetOwnColonizedStarSystem(order.StarSystemGUID);
		if (colonizedStarSystem == null)
		{
			this.LogPreprocessorFailure(order, "Could not retrieve a system of the empire for #{2}", order.StarSystemGUID);
			return false;
		}
		if (order.ImprovementGUIDs == null || order.ImprovementGUIDs.Length == 0)
		{
			this.LogPreprocessorFailure(order, "No improvement to scrap in #{2}", order.StarSystemGUID);
			return false;
		}
		// All or nothing: one missing improvement, or one that is not destructible without Force,
		// refuses the whole order.
		for (int index = 0; index < order.ImprovementGUIDs.Length; index++)
		{
			StarSystemImprovement starSystemImprovement = DepartmentOfIndustry.FindStarSystemImprovement(colonizedStarSystem, order.ImprovementGUIDs[index]);
			if (starSystemImprovement == null)
			{
				this.LogPreprocessorFailure(order, "Could not retrieve improvement #{2}", order.ImprovementGUIDs[index]);
				return false;
			}
			if (!order.Force && !starSystemImprovement.IsDestructible())
			{
				this.LogPreprocessorFailure(order, "Improvement #{2} cannot be scrapped", order.ImprovementGUIDs[index]);
				return false;
			}
		}
		return true;
	}

	private IEnumerator ScrapStarSystemImprovementsProcessor(OrderScrapStarSystemImprovements order)
	{
		ColonizedStarSystem colonizedStarSystem = this.GetOwnColonizedStarSystem(order.StarSystemGUID);
		if (colonizedStarSystem == null)
		{
			this.LogProcessorFailure(order, "Could not retrieve a system of the empire for #{2}", order.StarSystemGUID);
			yield break;
		}
		DepartmentOfTheTreasury departmentOfTheTreasury = this.empire.GetAgency<DepartmentOfTheTreasury>();
		// Unlike the preprocessor, a missing improvement here is logged and skipped, so the others
		// are still scrapped.
		for (int index = 0; index < order.ImprovementGUIDs.Length; index++)
		{
			StarSystemImprovement starSystemImprovement = DepartmentOfIndustry.FindStarSystemImprovement(colonizedStarSystem, order.ImprovementGUIDs[index]);
			if (starSystemImprovement == null)
			{
				this.LogProcessorFailure(order, "Could not retrieve improvement #{2}", order.ImprovementGUIDs[index]);
				continue;
			}
			float scrapValue = DepartmentOfTheTreasury.GetScrapValue(this.empire, starSystemImprovement);
			// The event is raised while the improvement is still in the system.
			this.NotifyStarSystemImprovementScrapped(new StarSystemImprovementScrappedEventArgs(colonizedStarSystem, starSystemImprovement));
			colonizedStarSystem.RemoveStarSystemImprovement(starSystemImprovement, true);
			// Money is paid back only when the value is positive and the empire has a treasury.
			if (departmentOfTheTreasury != null && scrapValue > 0f)
			{
				departmentOfTheTreasury.TryTransferResources(this.empire.SimulationObject, DepartmentOfTheTreasury.Resources.EmpireMoney, scrapValue);
			}
		}
	}

	/// <summary>
	/// An expedition gets its own kind of construction: completing it marks it done so the queue
	/// does not complete it twice.
	/// </summary>
	private static Construction CreateConstruction(GameEntityGUID guid, ConstructibleElement constructibleElement, IConstructibleContext context, GameEntityGUID[] additionalGUIDs)
	{
		Construction construction;
		if (constructibleElement is PlanetCuriosityExpeditionDefinition && context is PlanetCuriosityExpeditionContext)
		{
			// An expedition construction is built from the definition and context only;
			// additionalGUIDs are not passed to it.
			construction = new PlanetCuriosityExpeditionConstruction(guid, (PlanetCuriosityExpeditionDefinition)constructibleElement, (PlanetCuriosityExpeditionContext)context);
		}
		else
		{
			construction = new Construction(guid, constructibleElement, context, additionalGUIDs);
		}
		// Missing costs or cost reductions become empty arrays, so later loops over them need no
		// null checks.
		construction.Costs = constructibleElement.Costs ?? new ICost[0];
		construction.CostReductions = constructibleElement.CostReductions ?? new CostReduction[0];
		construction.BuyoutCostModifier = constructibleElement.BuyoutCostModifier;
		// One empty stock per cost, named after its resource and in the same order. Two costs give
		// two stocks, each starting at 0.
		IStock[] stocks = new IStock[construction.Costs.Length];
		for (int index = 0; index < stocks.Length; index++)
		{
			stocks[index] = new ConstructionResourceStock(construction.Costs[index].ResourceName, 0f);
		}
		construction.CurrentStocks = stocks;
		return construction;
	}

	internal static ConstructibleElement FindConstructibleElement(StaticString name)
	{
		// A null or empty name finds nothing.
		if (StaticString.IsNullOrEmpty(name))
		{
			return null;
		}
		IConstructibleRepositoryService constructibleRepositoryService = Services.GetService<IConstructibleRepositoryService>();
		IConstructible constructible;
		// Sources are tried in turn: the repository service, then the ConstructibleElement
		// database, then the IndustryConstructibleElement database. The first hit wins.
		if (constructibleRepositoryService != null && constructibleRepositoryService.TryGetValue(name, out constructible) && constructible is ConstructibleElement)
		{
			return (ConstructibleElement)constructible;
		}
		ConstructibleElement constructibleElement;
		IDatabase<ConstructibleElement> constructibleDatabase = Databases.GetDatabase<ConstructibleElement>(false);
		if (constructibleDatabase != null && constructibleDatabase.TryGetValue(name, out constructibleElement))
		{
			return constructibleElement;
		}
		IndustryConstructibleElement industryConstructibleElement;
		IDatabase<IndustryConstructibleElement> industryDatabase = Databases.GetDatabase<IndustryConstructibleElement>(false);
		if (industryDatabase != null && industryDatabase.TryGetValue(name, out industryConstructibleElement))
		{
			return industryConstructibleElement;
		}
		return null;
	}

	internal static PlanetColonizationConstructibleElement FindPlanetColonizationConstructible(StaticString name)
	{
		PlanetColonizationConstructibleElement constructibleElement;
		IDatabase<PlanetColonizationConstructibleElement> database = Databases.GetDatabase<PlanetColonizationConstructibleElement>(false);
		// The colonization database comes first. Otherwise the general lookup is used, giving null
		// when its result is of another type.
		if (database != null && !StaticString.IsNullOrEmpty(name) && database.TryGetValue(name, out constructibleElement))
		{
			return constructibleElement;
		}
		return DepartmentOfIndustry.FindConstructibleElement(name) as PlanetColonizationConstructibleElement;
	}

	internal static PlanetCuriosityExpeditionDefinition FindExpeditionDefinition(Curiosity curiosity, StaticString name)
	{
		// Null when the curiosity's definition or its expedition list is missing; otherwise the
		// first entry with the name.
		if (curiosity.CuriosityDefinition == null || curiosity.CuriosityDefinition.PlanetCuriosityExpeditionDefinitions == null)
		{
			return null;
		}
		foreach (PlanetCuriosityExpeditionDefinition expeditionDefinition in curiosity.CuriosityDefinition.PlanetCuriosityExpeditionDefinitions)
		{
			if (expeditionDefinition != null && expeditionDefinition.Name == name)
			{
				return expeditionDefinition;
			}
		}
		return null;
	}

	private static StarSystemImprovement FindStarSystemImprovement(ColonizedStarSystem colonizedStarSystem, GameEntityGUID improvementGUID)
	{
		// A linear search of the system's improvements by GUID; null when none matches.
		foreach (StarSystemImprovement starSystemImprovement in colonizedStarSystem.StarSystemImprovements)
		{
			if (starSystemImprovement.GUID == improvementGUID)
			{
				return starSystemImprovement;
			}
		}
		return null;
	}

	/// <summary>
	/// The queue of the context, or for a colonized planet the queue of its system.
	/// </summary>
	private ConstructionQueue GetQueueOfContext(GameEntityGUID contextGUID)
	{
		// The context's own queue is used first; only when there is none does a colonized planet
		// fall back to its system's queue.
		ConstructionQueue constructionQueue = this.GetConstructionQueue(contextGUID);
		ColonizedPlanet colonizedPlanet;
		if (constructionQueue == null && this.TryGetEntity<ColonizedPlanet>(contextGUID, out colonizedPlanet) && colonizedPlanet.ColonizedStarSystem != null)
		{
			constructionQueue = this.GetConstructionQueue(colonizedPlanet.ColonizedStarSystem.GUID);
		}
		return constructionQueue;
	}

	private Construction GetPendingConstruction(GameEntityGUID contextGUID, GameEntityGUID constructionGUID)
	{
		ConstructionQueue constructionQueue = this.GetQueueOfContext(contextGUID);
		// Matched by the construction's GUID within the queue found for the context.
		return (constructionQueue != null) ? constructionQueue.Get(construction => construction.GUID == constructionGUID) : null;
	}

	/// <summary>
	/// The empire's system itself, or the system of one of its colonized planets.
	/// </summary>
	private ColonizedStarSystem GetOwnColonizedStarSystem(GameEntityGUID guid)
	{
		ColonizedStarSystem colonizedStarSystem;
		ColonizedPlanet colonizedPlanet;
		// A system GUID is tried first, then a planet GUID. Either way the system is returned only
		// when this empire owns it.
		if (!this.TryGetEntity<ColonizedStarSystem>(guid, out colonizedStarSystem) && this.TryGetEntity<ColonizedPlanet>(guid, out colonizedPlanet))
		{
			colonizedStarSystem = colonizedPlanet.ColonizedStarSystem;
		}
		return (colonizedStarSystem != null && colonizedStarSystem.Empire == this.empire) ? colonizedStarSystem : null;
	}

	private bool TryGetEntity<T>(GameEntityGUID guid, out T entity) where T : class
	{
		entity = null;
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		// Fails for a missing repository service, an invalid GUID or an unknown entity.
		if (gameEntityRepositoryService == null || !guid.IsValid || !gameEntityRepositoryService.TryGetValue(guid, out gameEntity))
		{
			return false;
		}
		// An entity of another type also fails, and leaves the out value null.
		entity = gameEntity as T;
		return entity != null;
	}

	private bool ReserveConstructionGUIDs(Order order, ConstructibleElement constructibleElement, System.Action<GameEntityGUID> setConstructionGUID, System.Action<GameEntityGUID[]> setAdditionalGUIDs)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		// Without a repository service this falls back to GameEntityGUID.Zero. The order is then
		// refused unless the result passes IsValid.
		GameEntityGUID constructionGUID = (gameEntityRepositoryService != null) ? gameEntityRepositoryService.GenerateGUID() : GameEntityGUID.Zero;
		if (!constructionGUID.IsValid)
		{
			this.LogPreprocessorFailure(order, "GUID generation failed");
			return false;
		}
		// The order's fields are written only after the main GUID is known to be valid.
		setConstructionGUID(constructionGUID);
		int count = constructibleElement.AdditionalGUIDsCount;
		// The element decides how many extra GUIDs to reserve: a count of 3 gives three GUIDs, and
		// 0 gives an empty array.
		setAdditionalGUIDs((count > 0) ? gameEntityRepositoryService.GenerateGUID(count) : new GameEntityGUID[0]);
		return true;
	}

	private void LogPreprocessorFailure(Order order, string reason, params object[] values)
	{
		// A refused order is logged as a warning; a failing processor is logged as an error.
		Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: " + reason, this.FailureArguments(order, values));
	}

	private void LogProcessorFailure(Order order, string reason, params object[] values)
	{
		Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: " + reason, this.FailureArguments(order, values));
	}

	private object[] FailureArguments(Order order, object[] values)
	{
		// The format arguments put the empire in {0} and the order's type in {1}, so each reason
		// numbers its own values from {2}. For example, "Could not retrieve planet #{2}" shows the
		// planet GUID.
		object[] arguments = new object[values.Length + 2];
		arguments[0] = this.empire;
		arguments[1] = order.GetType();
		values.CopyTo(arguments, 2);
		return arguments;
	}
}
