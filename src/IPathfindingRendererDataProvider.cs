/// <summary>
/// Produces the PathfindingRendererData that path drawing takes for this entity.
/// </summary>
public interface IPathfindingRendererDataProvider
{
	PathfindingRendererData GeneratePathfindingRendererData();
}
