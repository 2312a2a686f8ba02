/// <summary>
/// Ship event that also carries the garrison, set once at construction.
/// </summary>
public class EventShipLockedInGarrisonRecovered : EventOnShip
{
	public EventShipLockedInGarrisonRecovered(Empire empire, Ship ship, Garrison garrison) : base(empire, ship)
	{
		this.Garrison = garrison;
	}

	public Garrison Garrison { get; private set; }
}
