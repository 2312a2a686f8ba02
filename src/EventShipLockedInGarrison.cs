/// <summary>
/// Ship event recording the garrison holding the ship and how long the lock lasts.
/// </summary>
public class EventShipLockedInGarrison : EventOnShip
{
	public EventShipLockedInGarrison(Empire empire, Ship ship, Garrison garrison, int lockDuration) : base(empire, ship)
	{
		this.Garrison = garrison;
		this.LockDuration = lockDuration;
	}

	public Garrison Garrison { get; private set; }

	public int LockDuration { get; private set; }
}
