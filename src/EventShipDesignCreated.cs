/*
 * Empire event carrying the new ship design; the base gets an empty argument array.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventShipDesignCreated : EmpireEvent
{
	public EventShipDesignCreated(global::Empire empire, ShipDesign shipDesign) : base(empire, new object[0])
	{
		this.ShipDesign = shipDesign;
	}

	public ShipDesign ShipDesign { get; private set; }
}
