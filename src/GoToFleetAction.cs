using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// Takes a fleet along a galaxy path, one lane at a time: each step is a move-to action ordered
/// by the server while the fleet has movement points left. The path cost is shared evenly between
/// the lanes. The action ends once the fleet stands on the destination.
/// </summary>
public class GoToFleetAction : FleetAction
{
	public static readonly StaticString FleetBaseTransitionTimeRegistryKey = new StaticString("Gameplay/Fleet/BaseTransitionTime");

	public static float FleetStartDelay = 0.5f;

	protected bool hasReachedDestination;

	private bool isMoveOrdered;

	private NodePosition moveOrderedFrom;

	public GoToFleetAction(ulong entityActionID, GoToFleetActionDefinition definition, Fleet fleet, EntityActionContext_GalaxyPath context) : base(entityActionID, definition, fleet, context)
	{
	}

	public GoToFleetAction()
	{
	}

	public override bool TerminateOnInterception
	{
		get
		{
			return true;
		}
	}

	public EntityActionContext_GalaxyPath Context_GalaxyPath
	{
		get
		{
			return this.Context as EntityActionContext_GalaxyPath;
		}
	}

	/// <summary>
	/// The fleet has been sent on its way (automatically or through Continue).
	/// </summary>
	public bool IsLocked { get; private set; }

	public bool IsAbleToMove
	{
		get
		{
			return !this.hasReachedDestination && this.Fleet != null && !this.Fleet.IsDestroyed && this.Fleet.CurrentMovementPoints > 0f;
		}
	}

	public bool IsReadyToMove
	{
		get
		{
			return this.IsLocked && this.IsAbleToMove && !this.isMoveOrdered && this.GetNextStepIndex() > 0 && this.Fleet.CurrentMovementPoints >= this.StepCost;
		}
	}

	private float StepCost
	{
		get
		{
			GalaxyPath path = this.Context_GalaxyPath.Path;
			int steps = (path.PathPositions == null) ? 0 : path.PathPositions.Length - 1;
			return (steps > 0) ? (path.PathCost / steps) : 0f;
		}
	}

	/// <summary>
	/// On the server, orders the move along the next lane when the fleet can make it; records the
	/// arrival once the fleet stands on the destination.
	/// </summary>
	public void Continue()
	{
		if (this.hasReachedDestination || this.Fleet == null || this.Fleet.IsDestroyed || this.Context_GalaxyPath == null)
		{
			return;
		}
		this.IsLocked = true;
		if (this.Fleet.IsMoving)
		{
			return;
		}
		// An ordered move that has not started yet is still on its way.
		if (this.isMoveOrdered && this.Fleet.NodePosition == this.moveOrderedFrom)
		{
			return;
		}
		this.isMoveOrdered = false;
		PlayerController server = this.Fleet.Empire.PlayerControllers.Server;
		if (this.Fleet.NodePosition == this.Context_GalaxyPath.Path.Destination)
		{
			this.hasReachedDestination = true;
			if (server != null)
			{
				this.ServerOnDestinationReached(server);
			}
			return;
		}
		if (server == null || !this.IsReadyToMove)
		{
			return;
		}
		int nextStepIndex = this.GetNextStepIndex();
		NodePosition start = this.Context_GalaxyPath.Path.PathPositions[nextStepIndex - 1];
		NodePosition goal = this.Context_GalaxyPath.Path.PathPositions[nextStepIndex];
		float speedMultiplier = FleetAction.FleetSpeedMultiplier;
		float transitionTime = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(GoToFleetAction.FleetBaseTransitionTimeRegistryKey, 1f);
		if (speedMultiplier > 0f)
		{
			transitionTime /= speedMultiplier;
		}
		double departure = Game.Time + GoToFleetAction.FleetStartDelay;
		EntityActionContext_Movement movement = new EntityActionContext_Movement(start, goal, this.StepCost, 0f, departure, 1f, departure + transitionTime);
		EntityActionDefinition moveToDefinition = EntityActionDefinition.GetEntityActionDefinition(MoveToFleetActionDefinition.ActionDefinitionReference);
		if (moveToDefinition == null)
		{
			return;
		}
		this.isMoveOrdered = true;
		this.moveOrderedFrom = this.Fleet.NodePosition;
		server.PostOrder(new OrderEntityAction(this.FleetEmpireIndex, moveToDefinition, this.Fleet, movement));
	}

	public override void ClientBeginTurn()
	{
		base.ClientBeginTurn();
		this.isMoveOrdered = false;
	}

	public override void ServerUpdate(PlayerController playerController)
	{
		base.ServerUpdate(playerController);
		if (this.hasReachedDestination)
		{
			this.SetAsWaitingForTerminationSignal();
			playerController.PostOrder(new OrderTerminateEntityAction(this.FleetEmpireIndex, this.Id));
		}
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.hasReachedDestination = serializer.SerializeAttribute<bool>("HasReachedDestination", this.hasReachedDestination);
		this.IsLocked = serializer.SerializeAttribute<bool>("IsLocked", this.IsLocked);
	}

	protected override void ClientStart()
	{
		base.ClientStart();
		if (this.Context_GalaxyPath != null && this.Context_GalaxyPath.StartAutomatically)
		{
			this.IsLocked = true;
		}
	}

	/// <summary>
	/// Called once, on the server, when the fleet stands on the destination.
	/// </summary>
	protected virtual void ServerOnDestinationReached(PlayerController playerController)
	{
	}

	/// <summary>
	/// Index in the path of the node after the one the fleet stands on; 0 when it is not on the path.
	/// </summary>
	private int GetNextStepIndex()
	{
		NodePosition[] positions = this.Context_GalaxyPath.Path.PathPositions;
		if (positions == null)
		{
			return 0;
		}
		for (int i = positions.Length - 2; i >= 0; i--)
		{
			if (positions[i] == this.Fleet.NodePosition)
			{
				return i + 1;
			}
		}
		return 0;
	}
}
