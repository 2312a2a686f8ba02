/*
 * Keeps a list of the empire's fleets docked at the action's node in step with that node.
 * ClientInitialize subscribes to the node's docking event and seeds the list from what is already
 * docked; later docking adds and removes keep it current. Each change is reported through
 * OnFleetArrived or OnFleetLeft, which subclasses override. The node is the one set through the
 * protected setter, or else the one the local context gives, and Load fails when neither gives
 * one. Subscriptions remember the node they were made on, so Unsubscribe (from ClientFinalize and
 * Release) detaches from that same node even if GameNode has changed since.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Unity.Game;

/// <summary>
/// An empire action bound to a node: it follows the empire's fleets docked there (they carry it
/// out) and is cancelled by its subclasses when none is left.
/// </summary>
public abstract class EmpireLocalAction : EmpireAction
{
	/// <summary>
	/// Holds only this action's empire's fleets, each once; it is filled in ClientInitialize and by
	/// the docking event, and cleared in Release.
	/// </summary>
	private readonly List<Fleet> fleets = new List<Fleet>();

	/// <summary>
	/// Non-null means the handlers are attached, which makes Subscribe do nothing until Unsubscribe
	/// clears it.
	/// </summary>
	private GameNode subscribedGameNode;

	private StarSystemNode subscribedStarSystemNode;

	/// <summary>
	/// When set, it takes precedence over the node the context would give.
	/// </summary>
	private GameNode gameNode;

	protected EmpireLocalAction(ulong entityActionID, EmpireLocalActionDefinition definition, Empire empire, EntityActionContext context)
		: base(entityActionID, definition, empire, context)
	{
	}

	protected EmpireLocalAction()
	{
	}

	/// <summary>
	/// The fleet action that initiated this one, when a fleet did.
	/// </summary>
	public IEntityActionContext_InitiatedAction Context_InitiatedAction
	{
		get
		{
			return this.Context as IEntityActionContext_InitiatedAction;
		}
	}

	public GameNode GameNode
	{
		get
		{
			if (this.gameNode != null)
			{
				return this.gameNode;
			}
			// Used only when no node was set; a context that is not local gives null.
			ILocalEntityActionContext localContext = this.Context as ILocalEntityActionContext;
			return (localContext != null) ? localContext.GetGameNode() : null;
		}
		protected set
		{
			this.gameNode = value;
		}
	}

	public StarSystemNode StarSystemNode
	{
		get
		{
			return this.GameNode as StarSystemNode;
		}
	}

	/// <summary>
	/// The empire's fleets docked at the node.
	/// </summary>
	public IEnumerable<Fleet> Fleets
	{
		get
		{
			return this.fleets;
		}
	}

	public bool HasValidFleets
	{
		get
		{
			// True as soon as one tracked fleet is neither destroyed nor empty; an empty list
			// gives false.
			for (int index = 0; index < this.fleets.Count; index++)
			{
				if (!this.fleets[index].IsDestroyed && !this.fleets[index].IsEmpty)
				{
					return true;
				}
			}
			return false;
		}
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		// An action whose node cannot be found fails to load.
		return this.GameNode != null;
	}

	public override void Release()
	{
		// Detaching before clearing stops a docking event from refilling a list that is being
		// released.
		this.Unsubscribe();
		this.fleets.Clear();
		base.Release();
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		// Subscribing first, together with the Contains check below, means a fleet seen both by
		// the event and by this scan is added and announced once.
		this.Subscribe();
		if (this.GameNode == null)
		{
			return;
		}
		foreach (IGameEntity entity in this.GameNode.GetDockedEntities())
		{
			Fleet fleet = entity as Fleet;
			if (fleet != null && fleet.Empire == this.Empire && !this.fleets.Contains(fleet))
			{
				this.fleets.Add(fleet);
				this.OnFleetArrived(fleet);
			}
		}
	}

	protected override void ClientFinalize()
	{
		this.Unsubscribe();
		base.ClientFinalize();
	}

	protected virtual void OnFleetArrived(Fleet fleet)
	{
	}

	protected virtual void OnFleetLeft(Fleet fleet)
	{
	}

	/// <summary>
	/// The star system of the node was colonized or lost.
	/// </summary>
	protected virtual void StarSystemNode_OnColonizationChanged(object sender)
	{
	}

	private void Subscribe()
	{
		if (this.subscribedGameNode != null || this.GameNode == null)
		{
			return;
		}
		this.subscribedGameNode = this.GameNode;
		this.subscribedGameNode.OnDockedEntitiesCollectionChanged += this.GameNode_OnDockedEntitiesCollectionChanged;
		// StarSystemNode is GameNode cast to a star system node, so other node kinds get no
		// colonization handler.
		this.subscribedStarSystemNode = this.StarSystemNode;
		if (this.subscribedStarSystemNode != null)
		{
			this.subscribedStarSystemNode.OnColonizationChanged += this.StarSystemNode_OnColonizationChanged;
		}
	}

	private void Unsubscribe()
	{
		if (this.subscribedGameNode == null)
		{
			return;
		}
		this.subscribedGameNode.OnDockedEntitiesCollectionChanged -= this.GameNode_OnDockedEntitiesCollectionChanged;
		this.subscribedGameNode = null;
		if (this.subscribedStarSystemNode != null)
		{
			this.subscribedStarSystemNode.OnColonizationChanged -= this.StarSystemNode_OnColonizationChanged;
			this.subscribedStarSystemNode = null;
		}
	}

	private void GameNode_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		Fleet fleet = e.Element as Fleet;
		// Entities that are not fleets, and fleets of other empires, are ignored.
		if (fleet == null || fleet.Empire != this.Empire)
		{
			return;
		}
		if (e.Action == CollectionChangeAction.Add && !this.fleets.Contains(fleet))
		{
			this.fleets.Add(fleet);
			this.OnFleetArrived(fleet);
		}
		else if (e.Action == CollectionChangeAction.Remove && this.fleets.Remove(fleet))
		{
			this.OnFleetLeft(fleet);
		}
	}
}
