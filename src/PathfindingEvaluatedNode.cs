/// <summary>
/// A node position paired with its evaluated distance.
/// </summary>
public struct PathfindingEvaluatedNode
{
	public NodePosition Position;

	public float Distance;
}
