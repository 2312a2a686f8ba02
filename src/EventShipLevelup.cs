/// <summary>
/// Carries only the empire and the ship.
/// </summary>
public class EventShipLevelup : EventOnShip
{
	public EventShipLevelup(Empire empire, Ship ship) : base(empire, ship)
	{
	}
}
