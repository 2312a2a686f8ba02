using UnityEngine;

/// <summary>
/// Draws straight lines; a line is created once, then shown, hidden and released.
/// </summary>
public interface ILineRendererService
{
	int GetMaterialIndex(Material material);

	LineToRender CreateLine(Vector3 position0, Vector3 position1, float width, Color color0, Color color1, int materialType);

	void ShowLine(LineToRender lineToRender);

	void HideLine(LineToRender lineToRender);

	void ReleaseLine(LineToRender lineToRender);
}
