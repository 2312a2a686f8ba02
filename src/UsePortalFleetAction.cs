/*
 * Drives a fleet's jump through a portal as a timed action. On the client, ClientInitialize starts
 * the move and prepares the portal, ClientStart records each ship's spent movement in
 * spentMovementByShip, and ClientTerminate writes those values back with the portal's cost added.
 * On the server, ServerUpdate (once the arrival time is reached) or ServerEndTurn (always) marks
 * the action as waiting and posts an OrderCompleteUsePortalFleetAction. ClientComplete ends the
 * move and, where the empire has a server controller, refreshes visibility and posts the order
 * that terminates the action. The dictionary is saved with the action, so a jump saved midway
 * keeps its recorded values.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation.Advanced;

/// <summary>
/// Moves a fleet through a portal from one node to another: the fleet is told when it prepares to
/// jump and when it has jumped, and each ship pays the movement cost on arrival.
/// </summary>
public class UsePortalFleetAction : FleetAction, global::Cyrotor.Serialization.ISerializable
{
	/// <summary>
	/// Keyed by ship GUID. It stays null until ClientStart fills it or a load restores it, and
	/// ClientTerminate skips the write-back while it is null.
	/// </summary>
	private Dictionary<GameEntityGUID, float> spentMovementByShip;

	public UsePortalFleetAction(ulong entityActionID, UsePortalFleetActionDefinition definition, Fleet fleet, EntityActionContext_Movement context) : base(entityActionID, definition, fleet, context)
	{
	}

	protected UsePortalFleetAction()
	{
	}

	public override bool SkipSerialization
	{
		get
		{
			return false;
		}
	}

	/// <summary>
	/// Uses an as-cast, so it is null when Context is not a movement context, and every member that
	/// reads it would then throw.
	/// </summary>
	public EntityActionContext_Movement Context_Movement
	{
		get
		{
			return this.Context as EntityActionContext_Movement;
		}
	}

	public override void SerializeAttributes(global::Cyrotor.Serialization.IAttributesSerializer serializer, global::Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(global::Cyrotor.Serialization.IElementsSerializer serializer, global::Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.spentMovementByShip = serializer.SerializeElement<GameEntityGUID, float>("SpentMovementByShip", this.spentMovementByShip);
	}

	/// <summary>
	/// Once the arrival time is reached, the server asks for the jump to be completed.
	/// </summary>
	public override void ServerUpdate(PlayerController playerController)
	{
		// The comparison is >=, so a time exactly equal to the estimated arrival completes the
		// jump.
		if (Game.Time >= this.Context_Movement.EstimatedTimeOfArrival)
		{
			base.SetAsWaitingForTerminationSignal();
			playerController.PostOrder(new OrderCompleteUsePortalFleetAction(this.FleetEmpireIndex, this.Id));
		}
	}

	/// <summary>
	/// A jump never outlasts the turn.
	/// </summary>
	public override void ServerEndTurn()
	{
		base.ServerEndTurn();
		base.SetAsWaitingForTerminationSignal();
		// ServerEndTurn has no controller parameter, so the order goes through the fleet empire's
		// server controller.
		this.Fleet.Empire.PlayerControllers.Server.PostOrder(new OrderCompleteUsePortalFleetAction(this.FleetEmpireIndex, this.Id));
	}

	public override void ClientEndTurn()
	{
		base.ClientEndTurn();
		Game.LogError("{0} #{1} is in state {2} at GameClientState_Turn_End.", new object[]
		{
			base.GetType(),
			this.Id,
			this.State
		});
		// An action still alive when the client's turn ends is logged as an error and terminated
		// at once.
		this.TerminateAction();
	}

	public void ClientComplete()
	{
		this.Fleet.OnMoveToComplete(this.Context_Movement.StartPosition, this.Context_Movement.GoalPosition, this.Context_Movement.MovementProgressAtArrival);
		this.Fleet.PortalUsed(this.Context_Movement.StartPosition, this.Context_Movement.GoalPosition);
		// Without a server controller on the empire, only the fleet-side completion runs; no
		// visibility refresh or termination order is posted.
		if (this.Fleet.Empire.PlayerControllers.Server != null)
		{
			IVisibilityService service = Services.GetService<IVisibilityService>();
			Game.AssertNotNull(service);
			service.ForceRefresh(-1L, true);
			this.Fleet.Empire.PlayerControllers.Server.PostOrder(new OrderTerminateEntityAction(base.FleetEmpireIndex, this.Id));
		}
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		// Setting the previous position to the current one makes the move start from where the
		// fleet stands now.
		this.Fleet.ForcePreviousGalaxyPosition(this.Fleet.GalaxyPosition);
		this.Fleet.OnMoveToStart(this.Context_Movement);
		this.Fleet.PortalPrepare(this.Context_Movement.StartPosition, this.Context_Movement.GoalPosition);
	}

	protected override void ClientStart()
	{
		base.ClientStart();
		// The fleet is refreshed before the values are read, so the recorded spent movement is
		// current.
		this.Fleet.Refresh(false);
		this.spentMovementByShip = new Dictionary<GameEntityGUID, float>();
		foreach (Ship ship in this.Fleet.ShipsIncludingHero)
		{
			this.spentMovementByShip[ship.GUID] = ship.GetPropertyValue(SimulationProperties.Ship.SpentMovement);
		}
	}

	/// <summary>
	/// On arrival every ship that started the jump has spent its movement plus the portal's cost.
	/// </summary>
	protected override void ClientTerminate()
	{
		if (!this.Fleet.IsDestroyed)
		{
			this.Fleet.OnMoveToEnd(this.Context_Movement.StartPosition, this.Context_Movement.GoalPosition, this.Context_Movement.MovementProgressAtArrival);
			if (!this.Fleet.IsDestroyed && this.spentMovementByShip != null)
			{
				foreach (Ship ship in this.Fleet.ShipsIncludingHero)
				{
					float spentMovement;
					if (this.spentMovementByShip.TryGetValue(ship.GUID, out spentMovement))
					{
						// The cost is added to the value recorded at the start, not to the current
						// one. A ship that had spent 2 with a cost of 3 ends at 5. A ship absent
						// from the dictionary, such as one that joined after ClientStart, keeps
						// its value.
						ship.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, spentMovement + this.Context_Movement.MovementCost);
					}
				}

				this.Fleet.Refresh(false);
			}
		}

		// Runs even when the fleet is destroyed.
		base.ClientTerminate();
	}
}
