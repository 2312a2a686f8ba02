/// <summary>
/// Ship event with no state beyond its empire and ship.
/// </summary>
public class EventShipConstructed : EventOnShip
{
	public EventShipConstructed(Empire empire, Ship ship) : base(empire, ship)
	{
	}
}
