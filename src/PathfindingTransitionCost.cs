/// <summary>
/// Holds a transition's float cost, its method and whether movement refills on arrival. The values
/// are fixed after construction, and the chained this() lets the constructor assign the
/// auto-properties.
/// </summary>
public struct PathfindingTransitionCost
{
	public PathfindingTransitionCost(float cost, PathfindingTransitionMethod method, bool refillMovementOnArrival)
		: this()
	{
		Cost = cost;
		Method = method;
		RefillMovementOnArrival = refillMovementOnArrival;
	}

	public float Cost { get; private set; }

	public PathfindingTransitionMethod Method { get; private set; }

	public bool RefillMovementOnArrival { get; private set; }
}
