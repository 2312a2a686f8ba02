/*
 * Carries out a fleet's attack on a garrison as an entity action, on the server side. The first
 * ServerUpdate posts an encounter order when the defender, the fleet's node and a live fleet are
 * all present, and raises attack events for both sides. Then, whatever happened, it waits for
 * termination and posts the order that ends it.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

/// <summary>
/// A fleet attacks a garrison on its node: on its first server update it asks the server for an
/// encounter between the two, then ends.
/// </summary>
public class AttackFleetAction : FleetAction
{
	public static readonly StaticString ActionDefinitionReference = "AttackFleetAction";

	/// <summary>
	/// Set on the first update, so repeated ServerUpdate calls before termination post no second
	/// encounter or termination order.
	/// </summary>
	private bool encounterRequested;

	public AttackFleetAction(ulong entityActionID, AttackFleetActionDefinition definition, Fleet fleet, EntityActionContext_Garrison context) : base(entityActionID, definition, fleet, context)
	{
	}

	public AttackFleetAction()
	{
	}

	public EntityActionContext_Garrison Context_Garrison
	{
		get
		{
			return this.Context as EntityActionContext_Garrison;
		}
	}

	public override void ServerUpdate(PlayerController playerController)
	{
		base.ServerUpdate(playerController);
		if (this.encounterRequested)
		{
			return;
		}
		this.encounterRequested = true;
		// A context that is not a garrison context gives no defender, so no encounter is asked
		// for, but the action still terminates below.
		Garrison defender = (this.Context_Garrison != null) ? this.Context_Garrison.Garrison : null;
		GameNode orbit = this.Fleet.GetGameNode();
		if (defender != null && orbit != null && !this.Fleet.IsDestroyed)
		{
			playerController.PostOrder(new OrderCreateEncounter(this.Fleet, defender, orbit, GameEntityGUID.Zero));
			Fleet defenderFleet = defender as Fleet;
			IEventService eventService = Services.GetService<IEventService>();
			if (eventService != null)
			{
				// The privateering flag is true when either side is privateering, e.g. a privateer
				// fleet attacking a regular fleet.
				eventService.Notify(new EventFleetHasAttackedAnEnemy(this.Fleet.Empire, this.Fleet, defender.Empire, this.Fleet.IsPrivateering || (defenderFleet != null && defenderFleet.IsPrivateering)));
				if (defenderFleet != null)
				{
					// Only a fleet defender gets the got-attacked event; other garrisons get only
					// the attacker's event above.
					eventService.Notify(new EventFleetGotAttackedByAnEnemy(defender.Empire, defenderFleet));
				}
			}
		}
		// Reached on every first update, with or without an encounter, so the action always ends
		// after one server update.
		this.SetAsWaitingForTerminationSignal();
		playerController.PostOrder(new OrderTerminateEntityAction(this.FleetEmpireIndex, this.Id));
	}
}
