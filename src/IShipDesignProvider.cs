/// <summary>
/// Exposes a single ship design for whatever consumer shows or uses it.
/// </summary>
public interface IShipDesignProvider
{
	ShipDesign ShipDesign { get; }
}
