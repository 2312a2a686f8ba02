// Stand-in for the renderer of straight lines: it keeps the lines it is asked for and draws nothing.
using UnityEngine;

public class LineRendererService : ILineRendererService
{
	public int GetMaterialIndex(Material material)
	{
		return 0;
	}

	public LineToRender CreateLine(Vector3 position0, Vector3 position1, float width, Color color0, Color color1, int materialType)
	{
		return new LineToRender(position0, position1, width, color0, color1, materialType);
	}

	public void ShowLine(LineToRender lineToRender)
	{
		lineToRender.Visible = true;
	}

	public void HideLine(LineToRender lineToRender)
	{
		lineToRender.Visible = false;
	}

	public void ReleaseLine(LineToRender lineToRender)
	{
		lineToRender.Visible = false;
	}
}
