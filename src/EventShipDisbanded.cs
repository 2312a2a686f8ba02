/// <summary>
/// Ship event that also records the hangar and fleet involved in the disbanding.
/// </summary>
public class EventShipDisbanded : EventOnShip
{
	public EventShipDisbanded(Empire empire, Ship ship, Hangar hangar, Fleet fleet) : base(empire, ship)
	{
		this.Hangar = hangar;
		this.Fleet = fleet;
	}

	public Fleet Fleet { get; private set; }

	public Hangar Hangar { get; private set; }
}
