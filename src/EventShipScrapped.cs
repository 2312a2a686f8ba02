using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised for an empire that scrapped a ship.
/// </summary>
public class EventShipScrapped : EmpireEvent
{
	public EventShipScrapped(Empire empire, Ship ship)
		: base(empire)
	{
		this.Ship = ship;
	}

	public Ship Ship { get; private set; }
}
