/*
 * Holds the empire's construction queues, keyed by the GUID of the entity they build for, and
 * listeners per constructible kind. Queues are created with AddQueueTo or registered with
 * BindQueueTo. They are dropped with RemoveQueueFrom, which cancels their contents first, or with
 * UnbindQueueFrom, which leaves the contents alone. ClearConstructionQueue and
 * ClientCancelConstruction set the Cancelled state and then call OnConstructionChange, which calls
 * the listeners registered for the element's exact type and sends a cancellation event. Queues are
 * saved with the empire and checked after loading, and GetConstructibles with its filters lists
 * what a context may build by category.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The empire's industry: one construction queue per context (star system, exploited system,
/// ...), and the listeners told when a construction of a given kind changes.
/// </summary>
public partial class DepartmentOfIndustry : Agency
{
	public static readonly StaticString TerraformationTechnologyReferenceName = new StaticString("TechnologyTerraformation");

	/// <summary>
	/// One queue per context GUID; a bound queue may sit under several GUIDs, which the turn pass
	/// deduplicates.
	/// </summary>
	private readonly Dictionary<GameEntityGUID, ConstructionQueue> constructionQueues = new Dictionary<GameEntityGUID, ConstructionQueue>();

	/// <summary>
	/// Keyed by the constructible element's runtime type; each value is a combined multicast
	/// delegate.
	/// </summary>
	private readonly Dictionary<Type, ConstructionChangeEventHandler> constructionChangeEventHandlers = new Dictionary<Type, ConstructionChangeEventHandler>();

	public DepartmentOfIndustry(Empire empire)
		: base(empire)
	{
	}

	public delegate void ConstructionChangeEventHandler(object sender, ConstructionChangeEventArgs e);

	public delegate void ConstructionEventHandler(object sender, Construction construction);

	public event EventHandler<ResourceSpentOnConstructionEventArgs> ResourceSpentOnConstruction;

	public event EventHandler<StarSystemImprovementScrappedEventArgs> StarSystemImprovementScrapped;

	public event ConstructionEventHandler RequestConstructionQueueEntityActionsTermination;

	/// <summary>
	/// Terraformation opens with its technology (the empire gets its tag once it is researched).
	/// </summary>
	public bool TerraformationGameplayUnlocked
	{
		get
		{
			// An empire without a simulation object reads as locked before its tags are queried.
			return this.empire != null && this.empire.SimulationObject != null && this.empire.GetTags().Contains(DepartmentOfIndustry.TerraformationTechnologyReferenceName);
		}
	}

	protected override IEnumerator OnInitialize()
	{
		// Drives the base initialization to its end, forwarding each yielded value, before the
		// pass is registered.
		IEnumerator enumerator = base.OnInitialize();
		while (enumerator.MoveNext())
		{
			yield return enumerator.Current;
		}
		this.RegisterPasses();
	}

	// Each context's queue comes back with the empire, with its pending constructions.
	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		serializer.SerializeElement<GameEntityGUID, ConstructionQueue>("ConstructionQueues", this.constructionQueues);
	}

	// A loaded construction whose element or context is gone is dropped.
	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
		// Constructions are restored only after the base load; each queue is walked on a copy
		// because failed entries are removed inside the loop.
		yield return base.OnLoadGame(game);
		foreach (ConstructionQueue constructionQueue in this.constructionQueues.Values)
		{
			foreach (Construction construction in new List<Construction>(constructionQueue.PendingConstructions))
			{
				construction.OnLoad();
				construction.OnLoadGame((Game)game);
				if (construction.ConstructibleElement == null || construction.ConstructionContext == null)
				{
					Diagnostics.LogError("Construction #{0} of {1} failed to load.", new object[] { construction.GUID, this.empire });
					constructionQueue.Remove(construction);
				}
			}
		}
	}

	public void AddConstructionChangeEventHandler<T>(ConstructionChangeEventHandler handler) where T : IConstructible
	{
		ConstructionChangeEventHandler handlers;
		// For a new type TryGetValue leaves handlers null, and combining null with the handler
		// gives just the handler.
		this.constructionChangeEventHandlers.TryGetValue(typeof(T), out handlers);
		this.constructionChangeEventHandlers[typeof(T)] = handlers + handler;
	}

	public void RemoveConstructionChangeEventHandler<T>(ConstructionChangeEventHandler handler) where T : IConstructible
	{
		ConstructionChangeEventHandler handlers;
		if (this.constructionChangeEventHandlers.TryGetValue(typeof(T), out handlers))
		{
			// Removing the last handler stores null, which OnConstructionChange tests for before
			// calling.
			this.constructionChangeEventHandlers[typeof(T)] = handlers - handler;
		}
	}

	public void AddQueueTo<T>(T context) where T : IGameEntity
	{
		// An existing queue is kept, so repeated calls for the same context do nothing.
		if (context != null && !this.constructionQueues.ContainsKey(context.GUID))
		{
			this.constructionQueues.Add(context.GUID, new ConstructionQueue());
		}
	}

	/// <summary>
	/// Registers a queue the context already owns (e.g. a mothership's) under the context.
	/// </summary>
	public void BindQueueTo<T>(T context, Empire owner, ConstructionQueue constructionQueue) where T : IGameEntity
	{
		if (context != null && constructionQueue != null)
		{
			// Replaces any queue already under this GUID without cancelling the replaced queue's
			// constructions.
			this.constructionQueues[context.GUID] = constructionQueue;
		}
	}

	public void RemoveQueueFrom<T>(T context) where T : IGameEntity
	{
		ConstructionQueue constructionQueue;
		if (context != null && this.constructionQueues.TryGetValue(context.GUID, out constructionQueue))
		{
			// Cancels the contents before the queue is dropped, so listeners hear of every
			// construction it held.
			this.ClearConstructionQueue(constructionQueue, null);
			this.constructionQueues.Remove(context.GUID);
		}
	}

	public void UnbindQueueFrom<T>(T context) where T : IGameEntity
	{
		if (context != null)
		{
			// Unlike RemoveQueueFrom, no construction is cancelled: the queue object is only
			// detached from this context.
			this.constructionQueues.Remove(context.GUID);
		}
	}

	public ConstructionQueue GetConstructionQueue(IGameEntity context)
	{
		return (context != null) ? this.GetConstructionQueue(context.GUID) : null;
	}

	public ConstructionQueue GetConstructionQueue(GameEntityGUID contextGUID)
	{
		ConstructionQueue constructionQueue;
		return this.constructionQueues.TryGetValue(contextGUID, out constructionQueue) ? constructionQueue : null;
	}

	public void ClearConstructionQueue<T>(T context, Construction keptConstruction) where T : IGameEntity
	{
		this.ClearConstructionQueue(this.GetConstructionQueue(context), keptConstruction);
	}

	/// <summary>
	/// Empties the queue, except the construction given (the one that asked for the clearing).
	/// </summary>
	public void ClearConstructionQueue(ConstructionQueue constructionQueue, Construction keptConstruction)
	{
		if (constructionQueue == null)
		{
			return;
		}
		// A copy, because Remove changes PendingConstructions during the loop.
		List<Construction> constructions = new List<Construction>(constructionQueue.PendingConstructions);
		for (int index = 0; index < constructions.Count; index++)
		{
			Construction construction = constructions[index];
			if (construction == keptConstruction)
			{
				continue;
			}
			constructionQueue.Remove(construction);
			// Taken out of the queue before its state changes, so listeners see it already gone
			// from the queue.
			construction.State = Construction.States.Cancelled;
			this.OnConstructionChange(ConstructionChangeEventAction.Cancelled, construction);
		}
	}

	public void ClientCancelConstruction(Construction construction, IGameEntity stockLocation)
	{
		if (construction == null)
		{
			return;
		}
		// RequestConstructionQueueEntityActionsTermination listeners are told before the
		// construction leaves its queue.
		construction.IsCancelRequested = true;
		if (this.RequestConstructionQueueEntityActionsTermination != null)
		{
			this.RequestConstructionQueueEntityActionsTermination(this, construction);
		}
		// Only the first queue holding it is changed; the construction is still cancelled and
		// announced when no queue held it.
		foreach (ConstructionQueue constructionQueue in this.constructionQueues.Values)
		{
			if (constructionQueue.Remove(construction))
			{
				break;
			}
		}
		construction.State = Construction.States.Cancelled;
		this.OnConstructionChange(ConstructionChangeEventAction.Cancelled, construction);
	}

	/// <summary>
	/// Moves every construction of one queue into another (a system replacing another one).
	/// </summary>
	public void TransferConstructions(ConstructionQueue source, ConstructionQueue destination, List<IGameEntity> sourceEntities, List<IGameEntity> destinationEntities)
	{
		if (source == null || destination == null || source == destination)
		{
			return;
		}
		// Constructions move one at a time until the source is empty; the source queue object
		// itself stays registered.
		while (source.Count > 0)
		{
			destination.Enqueue(source.Dequeue());
		}
	}

	public IEnumerable<IConstructible> GetConstructibles(IGameEntity context, StaticString[] categories, params string[] flags)
	{
		// A star system also builds the ships of the empire's designs.
		DepartmentOfDefense departmentOfDefense = this.empire.GetAgency<DepartmentOfDefense>();
		// Ship designs come first, and only for a colonized star system; hidden designs are
		// skipped.
		if (context is ColonizedStarSystem && departmentOfDefense != null)
		{
			foreach (ShipDesign shipDesign in departmentOfDefense.AvailableShipDesigns)
			{
				if (!shipDesign.Hidden && DepartmentOfIndustry.IsInCategories(shipDesign, categories))
				{
					yield return shipDesign;
				}
			}
		}
		// Without the database only the ship designs, if any, are yielded.
		IDatabase<ConstructibleElement> database = Databases.GetDatabase<ConstructibleElement>(false);
		if (database == null)
		{
			yield break;
		}
		foreach (ConstructibleElement constructibleElement in database.GetValues())
		{
			// Elements that are not IConstructible are skipped.
			IConstructible constructible = constructibleElement as IConstructible;
			if (constructible != null && DepartmentOfIndustry.IsInCategories(constructibleElement, categories))
			{
				yield return constructible;
			}
		}
	}

	public IEnumerable<IConstructible> GetAvailableConstructibles(IGameEntity context, StaticString[] categories, params string[] flags)
	{
		foreach (IConstructible constructible in this.GetConstructibles(context, categories, flags))
		{
			ConstructibleElement constructibleElement = constructible as ConstructibleElement;
			// Drops elements already queued at this context, compared by reference in IsQueued.
			if (constructibleElement != null && !this.IsQueued(context, constructibleElement))
			{
				yield return constructible;
			}
		}
	}

	public bool HasAvailableConstructibles(IGameEntity context, StaticString[] categories, params string[] flags)
	{
		// Returns at the first result, so the lazy enumeration is not run to its end.
		foreach (IConstructible constructible in this.GetAvailableConstructibles(context, categories, flags))
		{
			return true;
		}
		return false;
	}

	public void NotifyResourceSpentOnConstruction(Construction construction, StaticString resourceName, float amount)
	{
		if (this.ResourceSpentOnConstruction != null)
		{
			this.ResourceSpentOnConstruction(this, new ResourceSpentOnConstructionEventArgs(construction, resourceName, amount));
		}
	}

	public void NotifyStarSystemImprovementScrapped(StarSystemImprovementScrappedEventArgs e)
	{
		if (this.StarSystemImprovementScrapped != null)
		{
			this.StarSystemImprovementScrapped(this, e);
		}
	}

	/// <summary>
	/// Tells the listeners of the construction's exact kind what happened to it: listeners register
	/// each derived kind they handle (a trade company headquarters beside the plain system
	/// improvement), so a base kind's listener must not hear a derived kind.
	/// </summary>
	public void OnConstructionChange(ConstructionChangeEventAction action, Construction construction)
	{
		if (construction == null || construction.ConstructibleElement == null)
		{
			return;
		}
		ConstructionChangeEventArgs e = new ConstructionChangeEventArgs(action, construction);
		ConstructionChangeEventHandler handlers;
		// The lookup uses the exact runtime type, with no walk up the base types.
		if (this.constructionChangeEventHandlers.TryGetValue(construction.ConstructibleElement.GetType(), out handlers) && handlers != null)
		{
			handlers(this, e);
		}
		// Only cancellations also go out as a game event; completions are announced by the turn
		// pass.
		if (action == ConstructionChangeEventAction.Cancelled)
		{
			IEventService eventService = Services.GetService<IEventService>();
			if (eventService != null)
			{
				eventService.Notify(new EventConstructionCancelled(this.empire, construction));
			}
		}
	}

	private bool IsQueued(IGameEntity context, ConstructibleElement constructibleElement)
	{
		ConstructionQueue constructionQueue = this.GetConstructionQueue(context);
		return constructionQueue != null && constructionQueue.Exists(construction => construction.ConstructibleElement == constructibleElement);
	}

	private static bool IsInCategories(ConstructibleElement constructibleElement, StaticString[] categories)
	{
		// No categories means no filter, so every element matches.
		if (categories == null || categories.Length == 0)
		{
			return true;
		}
		for (int index = 0; index < categories.Length; index++)
		{
			// Example: categories {A, B} keep an element of category B and drop one of category C.
			if (constructibleElement.Category == categories[index])
			{
				return true;
			}
		}
		return false;
	}
}
