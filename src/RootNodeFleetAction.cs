/*
 * Runs a fleet's rooting of the game node it sits on, one step per client turn. Load binds the
 * node's Roots to the fleet's empire and marks them as being rooted, and it subscribes to fleet
 * composition changes and, for star system nodes, colonization changes. Each end turn adds the
 * fleet's rooting rate to RootingValue and terminates once the sum reaches 1. The action cancels
 * when the node leaves the empire's root network, when a colonizing empire is not a root friend,
 * or when the fleet's rate drops to zero. Cancel keeps partial progress registered for decay;
 * terminate completes the roots and raises EventRootsColonized.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class RootNodeFleetAction : FleetAction
{
	public static readonly StaticString ActionDefinitionReferenceName = "RootNodeFleetAction";

	private GameNode gameNode;

	private StarSystemNode starSystemNode;

	private DepartmentOfTheInterior departmentOfTheInterior;

	public override bool SkipSerialization
	{
		get
		{
			return false;
		}
	}

	public RootNodeFleetAction(ulong entityActionID, RootNodeFleetActionDefinition definition, Fleet initiator)
		: base(entityActionID, definition, initiator, null)
	{
	}

	protected RootNodeFleetAction()
	{
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		Game.AssertNotNull(base.Fleet);
		base.Fleet.CompositionChanged += Fleet_CompositionChanged;
		this.gameNode = base.Fleet.GetGameNode();
		Game.AssertNotNull(this.gameNode);
		// Cleared again in ClientFinalize, so the flag covers the whole time from Load until the
		// action ends, whether it is cancelled or terminated.
		this.gameNode.Roots.IsBeingRooted = true;
		this.gameNode.Roots.Bind(base.Fleet.Empire);
		// Only star system nodes raise colonization changes, so other node types skip that
		// subscription; Release relies on this field staying null in that case.
		this.starSystemNode = this.gameNode as StarSystemNode;
		if (this.starSystemNode != null)
		{
			this.starSystemNode.OnColonizationChanged += StarSystemNode_OnColonizationChanged;
		}
		this.departmentOfTheInterior = base.Fleet.Empire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(this.departmentOfTheInterior);
		return true;
	}

	public override void Release()
	{
		if (base.Fleet != null)
		{
			base.Fleet.CompositionChanged -= Fleet_CompositionChanged;
		}
		if (this.starSystemNode != null)
		{
			this.starSystemNode.OnColonizationChanged -= StarSystemNode_OnColonizationChanged;
			this.starSystemNode = null;
		}
		this.gameNode = null;
		base.Release();
	}

	public override void ClientBeginTurn()
	{
		base.ClientBeginTurn();
		if (!this.departmentOfTheInterior.IsNodeConnectedToRootNetwork(this.gameNode))
		{
			CancelAction();
		}
		else
		{
			// Checked only once the node is known to be connected, so a disconnected node is
			// cancelled without querying colonies.
			CancelIfNotRootFriend();
		}
	}

	public override void ClientEndTurn()
	{
		base.ClientEndTurn();
		// The roots were bound to this empire in Load; a different owner means someone else took
		// them while this action was running.
		Game.Assert(this.gameNode.Roots.Owner == base.Fleet.Empire, "{0}'s owner has changed but {1} is still ongoing.", this.gameNode.Roots, this);
		if (!this.departmentOfTheInterior.IsNodeConnectedToRootNetwork(this.gameNode))
		{
			CancelAction();
			return;
		}
		float rootingIncreasePerTurn = base.Fleet.GetPropertyValue(SimulationProperties.Fleet.RootingIncreasePerTurn);
		// Example: RootingValue 0.7 with a rate of 0.25 stores 0.95; on the next end turn 1.2
		// reaches the threshold and the action terminates, and ClientTerminate stores exactly 1
		// rather than the overshoot.
		float newRootingValue = this.gameNode.Roots.RootingValue + rootingIncreasePerTurn;
		if (newRootingValue >= 1f)
		{
			TerminateAction();
		}
		else
		{
			this.gameNode.Roots.SetRootingValue(newRootingValue);
		}
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		IContextualDiplomacyService service = Services.GetService<IContextualDiplomacyService>();
		Game.AssertNotNull(service);
		service.NotifyEntityActionChange(this);
	}

	protected override void ClientFinalize()
	{
		this.gameNode.Roots.IsBeingRooted = false;
		IContextualDiplomacyService service = Services.GetService<IContextualDiplomacyService>();
		Game.AssertNotNull(service);
		service.NotifyEntityActionChange(this);
		base.ClientFinalize();
	}

	protected override void ClientCancel()
	{
		// With no progress made there is nothing to register; with some progress the roots are
		// handed to the interior department so they can be tracked after the action ends.
		if (this.gameNode.Roots.RootingValue > 0f)
		{
			this.departmentOfTheInterior.Register(this.gameNode.Roots);
			// The first empire recorded is kept; a later cancel does not overwrite it.
			// ClientTerminate clears it when rooting completes.
			if (this.gameNode.Roots.EmpireWhoCausedDecay == null)
			{
				this.gameNode.Roots.EmpireWhoCausedDecay = base.Fleet.Empire;
			}
		}
		base.ClientCancel();
	}

	protected override void ClientTerminate()
	{
		this.gameNode.Roots.SetRootingValue(1f);
		this.gameNode.Roots.EmpireWhoCausedDecay = null;
		this.departmentOfTheInterior.Register(this.gameNode.Roots);
		IEventService service = Services.GetService<IEventService>();
		service.Notify(new EventRootsColonized(base.Fleet.Empire, this.gameNode));
		base.ClientTerminate();
	}

	private void CancelIfNotRootFriend()
	{
		IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(service);
		ColonizedStarSystem result;
		// A node with no colony passes; a colony blocks rooting only when its empire is not a root
		// friend of these roots.
		if (service.TryGetColony(this.gameNode.NodePosition, out result) && !this.gameNode.Roots.IsRootFriendWith(result.Empire))
		{
			CancelAction();
		}
	}

	private void StarSystemNode_OnColonizationChanged(object sender)
	{
		CancelIfNotRootFriend();
	}

	private void Fleet_CompositionChanged(object sender, EventArgs e)
	{
		float rootingIncreasePerTurn = base.Fleet.GetPropertyValue(SimulationProperties.Fleet.RootingIncreasePerTurn);
		// A rate of zero or less could never move RootingValue toward 1, so the action is
		// cancelled as soon as the fleet's makeup produces such a rate.
		if (rootingIncreasePerTurn <= float.Epsilon)
		{
			CancelAction();
		}
	}
}
