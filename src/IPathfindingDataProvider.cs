/// <summary>
/// Something that moves through the galaxy and can say what the pathfinding must know about it.
/// </summary>
public interface IPathfindingDataProvider
{
	PathfindingData GeneratePathfindingData();
}
