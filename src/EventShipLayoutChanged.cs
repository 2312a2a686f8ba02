/// <summary>
/// Carries only the empire and the ship.
/// </summary>
public class EventShipLayoutChanged : EventOnShip
{
	public EventShipLayoutChanged(Empire empire, Ship ship) : base(empire, ship)
	{
	}
}
