/// <summary>
/// Ship event carrying only the empire and ship from its base.
/// </summary>
public class EventShipDestroyed : EventOnShip
{
	public EventShipDestroyed(Empire empire, Ship ship) : base(empire, ship)
	{
	}
}
