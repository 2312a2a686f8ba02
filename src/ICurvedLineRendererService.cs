using UnityEngine;

/// <summary>
/// Draws Bezier lines; a line is created once, then shown, hidden and released.
/// </summary>
public interface ICurvedLineRendererService
{
	int GetMaterialIndex(Material material);

	CurvedLineToRender CreateLine(Vector3 position0, Vector3 handle0, Vector3 position1, Vector3 handle1, float width, Color color0, Color color1, int materialType);

	CurvedLineToRender CreateLine(Vector3 position0, float cumulativeDistance0, Vector3 handle0, Vector3 position1, float cumulativeDistance1, Vector3 handle1, float width, Color color0, Color color1, int materialType);

	void ShowLine(CurvedLineToRender curvedLineToRender);

	void HideLine(CurvedLineToRender curvedLineToRender);

	void ReleaseLine(CurvedLineToRender curvedLineToRender);
}
