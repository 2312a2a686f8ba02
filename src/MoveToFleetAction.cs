/*
 * Moves a fleet from a start to a goal position over real time and tracks the movement points its
 * ships spend. ClientStart records each ship's SpentMovement. ClientUpdate then advances the fleet
 * in proportion to elapsed time and sets each recorded ship's SpentMovement to its start value
 * plus that fraction of MovementCost. The server posts OrderCompleteMoveToFleetAction once the
 * estimated arrival time passes or the turn ends. ClientComplete then finishes the move and, where
 * a server controller exists, orders termination. ClientTerminate settles movement points: reset
 * to zero on nodes that refill them, otherwise set to the start value plus the full cost.
 */
using System.Linq;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class MoveToFleetAction : FleetAction, global::Cyrotor.Serialization.ISerializable
{
    public MoveToFleetAction(ulong entityActionID, MoveToFleetActionDefinition definition, Fleet fleet, EntityActionContext_Movement context) : base(entityActionID, definition, fleet, context)
    {
    }

    protected MoveToFleetAction()
    {
    }

    public override bool SkipSerialization
    {
        get
        {
            return false;
        }
    }

    public override void SerializeAttributes(global::Cyrotor.Serialization.IAttributesSerializer serializer, global::Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(global::Cyrotor.Serialization.IElementsSerializer serializer, global::Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // Keeps the per-ship start values with the action, since ClientUpdate and ClientTerminate
        // compute from them and ClientStart is otherwise the only place they are filled.
        this.spentMovementByShip = serializer.SerializeElement<GameEntityGUID, float>("SpentMovementByShip", this.spentMovementByShip);
    }

    public override bool TerminateOnInterception
    {
        get
        {
            return true;
        }
    }

    public EntityActionContext_Movement Context_Movement
    {
        get
        {
            return this.Context as EntityActionContext_Movement;
        }
    }

    public override void ServerUpdate(PlayerController playerController)
    {
        // Once game time reaches the estimated arrival, the action is marked as waiting for its
        // termination signal and then posts the completion order for the fleet's empire.
        if (Game.Time >= this.Context_Movement.EstimatedTimeOfArrival)
        {
            base.SetAsWaitingForTerminationSignal();
            Order order = new OrderCompleteMoveToFleetAction(this.FleetEmpireIndex, this.Id);
            playerController.PostOrder(order);
        }
    }

    public override void ServerEndTurn()
    {
        base.ServerEndTurn();
        // A server turn end completes the move however far the fleet has travelled, because no
        // time check is made here.
        base.SetAsWaitingForTerminationSignal();
        Order order = new OrderCompleteMoveToFleetAction(this.FleetEmpireIndex, this.Id);
        this.Fleet.Empire.PlayerControllers.Server.PostOrder(order);
    }

    public override void ClientEndTurn()
    {
        base.ClientEndTurn();
        // Reaching the client end of turn with this action still alive is logged as an error, and
        // the action is terminated anyway.
        Game.LogError("{0} #{1} is in state {2} at GameClientState_Turn_End.", new object[]
        {
            base.GetType(),
            this.Id,
            this.State
        });
        this.TerminateAction();
    }

    public void ClientComplete()
    {
        this.Fleet.OnMoveToComplete(this.Context_Movement.StartPosition, this.Context_Movement.GoalPosition, this.Context_Movement.MovementProgressAtArrival);
        // Only when the fleet's empire has a server controller does the client force a visibility
        // refresh and post the termination order.
        if (this.Fleet.Empire.PlayerControllers.Server != null)
        {
            IVisibilityService service = global::Cyrotor.Unity.Framework.Services.GetService<IVisibilityService>();
            Game.AssertNotNull(service);
            service.ForceRefresh(-1L, true);
            Order order = new OrderTerminateEntityAction(base.FleetEmpireIndex, this.Id);
            this.Fleet.Empire.PlayerControllers.Server.PostOrder(order);
        }
    }

    protected override void ClientTerminate()
    {
        // The fleet's destroyed state is checked both before and after OnMoveToEnd; movement
        // points change only for a surviving fleet that was not intercepted.
        if (!this.Fleet.IsDestroyed)
        {
            this.Fleet.OnMoveToEnd(this.Context_Movement.StartPosition, this.Context_Movement.GoalPosition, this.Context_Movement.MovementProgressAtArrival);
            if (!this.Fleet.IsDestroyed)
            {
                GameNode gameNode = this.Fleet.GetGameNode();
                if (!this.Fleet.HasBeenIntercepted)
                {
                    // On a node that refills movement, every ship, including the hero, gets
                    // SpentMovement 0, and an event reports the link between the start and goal
                    // positions.
                    if (gameNode != null && gameNode.RefillMovementPoints)
                    {
                        Ship[] shipsIncludingHero = this.Fleet.ShipsIncludingHero.ToArray();
                        for (int i = 0; i < shipsIncludingHero.Length; i++)
                        {
                            Ship ship = shipsIncludingHero[i];
                            ship.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, 0f);
                        }
                        this.Fleet.Refresh(false);
                        IGameService service = global::Cyrotor.Unity.Framework.Services.GetService<IGameService>();
                        Game.AssertNotNull(service);
                        Game game = service.Game as Game;
                        Game.AssertNotNull(game);
                        Galaxy galaxy = game.Galaxy;
                        Game.AssertNotNull(galaxy);
                        Link link = galaxy.GetLink(this.Context_Movement.StartPosition, this.Context_Movement.GoalPosition);
                        IEventService eventService = global::Cyrotor.Unity.Framework.Services.GetService<IEventService>();
                        Game.AssertNotNull(eventService);
                        eventService.Notify(new EventFleetMovementRefilledByTimeBubble(this.Fleet.Empire, this.Fleet, link));
                    }
                    else
                    {
                        // Otherwise each ship recorded at start ends at its start value plus the
                        // full MovementCost; for example, 2 spent plus cost 3 gives 5. Ships
                        // missing from the record keep their current value.
                        Game.AssertNotNull(this.spentMovementByShip);
                        Ship[] shipsIncludingHero2 = this.Fleet.ShipsIncludingHero.ToArray();
                        for (int j = 0; j < shipsIncludingHero2.Length; j++)
                        {
                            Ship ship2 = shipsIncludingHero2[j];
                            if (this.spentMovementByShip.ContainsKey(ship2.GUID))
                            {
                                ship2.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, this.spentMovementByShip[ship2.GUID] + this.Context_Movement.MovementCost);
                            }
                        }
                        this.Fleet.Refresh(false);
                    }
                }
            }
        }
        base.ClientTerminate();
    }

    protected override void ClientCancel()
    {
        base.ClientCancel();
        Game.Log("{0}'s MoveToFleetAction has been cancelled and will not properly set the fleet's position.", new object[]
        {
            this.Fleet
        });
    }

    protected override void ClientFinalize()
    {
        // Contextual diplomacy is told about the change before the base class finalizes the
        // action.
        IContextualDiplomacyService service = global::Cyrotor.Unity.Framework.Services.GetService<IContextualDiplomacyService>();
        Game.AssertNotNull(service);
        service.NotifyEntityActionChange(this);
        base.ClientFinalize();
    }

    protected override void ClientInitialize()
    {
        base.ClientInitialize();
        // The previous position is pinned to the current one before OnMoveToStart receives the
        // movement context.
        this.Fleet.ForcePreviousGalaxyPosition(this.Fleet.GalaxyPosition);
        this.Fleet.OnMoveToStart(this.Context_Movement);
    }

    protected override void ClientStart()
    {
        base.ClientStart();
        this.Fleet.Refresh(false);
        // Rebuilt at each start, capturing SpentMovement before any of this move's cost is added.
        this.spentMovementByShip = new Dictionary<GameEntityGUID, float>();
        Ship[] shipsIncludingHero = this.Fleet.ShipsIncludingHero.ToArray();
        for (int i = 0; i < shipsIncludingHero.Length; i++)
        {
            Ship ship = shipsIncludingHero[i];
            this.spentMovementByShip[ship.GUID] = ship.GetPropertyValue(SimulationProperties.Ship.SpentMovement);
        }
    }

    protected override void ClientUpdate()
    {
        base.ClientUpdate();
        // A destroyed fleet ends the action at once, while a docking fleet is left unmoved for
        // this update.
        if (this.Fleet.IsDestroyed)
        {
            this.TerminateAction();
            return;
        }
        if (this.Fleet.IsDocking)
        {
            return;
        }
        float elapsedTime = (float)(Game.Time - this.Context_Movement.EstimatedTimeOfDeparture);
        // Before the estimated departure time, nothing moves.
        if (elapsedTime < 0f)
        {
            return;
        }
        // A zero or negative travel duration jumps straight to progress 1. For example, with
        // departure 10, arrival 14 and time 12, progress is 2/4 = 0.5, so a ship that started at 1
        // with MovementCost 3 shows 2.5.
        float progress = 1f;
        float travelDuration = (float)(this.Context_Movement.EstimatedTimeOfArrival - this.Context_Movement.EstimatedTimeOfDeparture);
        if (travelDuration > 0f)
        {
            progress = elapsedTime / travelDuration;
            progress = UnityEngine.Mathf.Clamp01(progress);
        }
        Game.AssertNotNull(this.Fleet);
        this.Fleet.UpdateMovement(this.Context_Movement.MovementProgressAtDeparture, this.Context_Movement.MovementProgressAtArrival, progress);
        Game.AssertNotNull(this.spentMovementByShip);
        Ship[] shipsIncludingHero = this.Fleet.ShipsIncludingHero.ToArray();
        for (int i = 0; i < shipsIncludingHero.Length; i++)
        {
            Ship ship = shipsIncludingHero[i];
            if (this.spentMovementByShip.ContainsKey(ship.GUID))
            {
                ship.SetPropertyBaseValue(SimulationProperties.Ship.SpentMovement, this.spentMovementByShip[ship.GUID] + progress * this.Context_Movement.MovementCost);
            }
        }
        this.Fleet.Refresh(false);
    }

    /// <summary>
    /// Maps ship GUIDs to SpentMovement at the start of the move; it stays null until ClientStart
    /// or deserialization fills it.
    /// </summary>
    private Dictionary<GameEntityGUID, float> spentMovementByShip;
}
