/// <summary>
/// Where a fleet action's extra cost is taken from.
/// </summary>
public enum ExtraCostLocation
{
	AllShips,
	OneShip,
	Mothership
}
