/// <summary>
/// Event on a star system node that also exposes a fleet through the fleet-event interface.
/// </summary>
public class EventRebellionRogueFleetCreated: EventOnStarSystemNode, IEventOnFleet
{
	public EventRebellionRogueFleetCreated(Cyrotor.Unity.Game.Empire empire, StarSystemNode node, Fleet fleet) : base(empire, node)
	{
		this.Fleet = fleet;
	}

	public Fleet Fleet { get; private set; }
}
