using Cyrotor.Unity.Framework;

/// <summary>
/// What the path renderer needs to draw a fleet's path: its movement data, where the drawn path
/// starts, and its movement points when the move started.
/// </summary>
public class PathfindingRendererData
{
	public PathfindingRendererData() : this(new PathfindingData(), null, -1f)
	{
	}

	public PathfindingRendererData(PathfindingData pathFindingData, GalaxyPosition? startPosition, float movementPointAtMoveStart)
	{
		this.PathFindingData = pathFindingData;
		this.StartPosition = startPosition;
		this.MovementPointAtMoveStart = movementPointAtMoveStart;
	}

	public PathfindingData PathFindingData { get; private set; }

	public GalaxyPosition? StartPosition { get; private set; }

	public float MovementPointAtMoveStart { get; private set; }
}
