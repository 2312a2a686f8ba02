using UnityEngine;

/// <summary>
/// Draws circles (gauges) in the galaxy view; a circle is created once, then shown, hidden and released.
/// </summary>
public interface ICircleRendererService
{
	bool Loaded { get; }

	int GetOrAddMaterialType(Material material);

	CircleToRender CreateCircle(Vector3 position, Vector3 axis, Vector3 orthogonalAxis, float radius, float width, Color color, int materialType, PrimitiveLayer.Index layerIndex);

	void ShowCircle(CircleToRender circleToRender);

	void HideCircle(CircleToRender circleToRender);

	void ReleaseCircle(CircleToRender circleToRender);
}
