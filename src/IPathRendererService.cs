/// <summary>
/// Draws the path a fleet follows or is about to follow.
/// </summary>
public interface IPathRendererService
{
	void ClearPathData();

	void ClearPathDataAndRenderPath(Movement movement, GalaxyPath path, PathfindingRendererData overrideData, Empire otherEmpire = null);

	void RenderPath(Movement movement, GalaxyPath path, PathfindingRendererData overrideData, Empire otherEmpire = null);
}
