/// <summary>
/// What a report keeps of a ship that was hit, so it can still be shown once the ship is gone.
/// </summary>
public class DestroyedShipInfo
{
	public DestroyedShipInfo(Ship ship)
	{
		this.ShipDesign = ship.ShipDesign;
	}

	public ShipDesign ShipDesign { get; private set; }
}
