// Stand-in for the renderer of curved lines (paths, diplomatic links): it keeps the lines it is asked for and draws nothing.
using UnityEngine;

public class CurvedLineRendererService : ICurvedLineRendererService
{
	public int GetMaterialIndex(Material material)
	{
		return 0;
	}

	public CurvedLineToRender CreateLine(Vector3 position0, Vector3 handle0, Vector3 position1, Vector3 handle1, float width, Color color0, Color color1, int materialType)
	{
		return this.CreateLine(position0, 0f, handle0, position1, 0f, handle1, width, color0, color1, materialType);
	}

	public CurvedLineToRender CreateLine(Vector3 position0, float cumulativeDistance0, Vector3 handle0, Vector3 position1, float cumulativeDistance1, Vector3 handle1, float width, Color color0, Color color1, int materialType)
	{
		CurvedLineToRender curvedLineToRender = new CurvedLineToRender();
		curvedLineToRender.Init(position0, cumulativeDistance0, handle0, position1, cumulativeDistance1, handle1, width, color0, color1, materialType);
		return curvedLineToRender;
	}

	public void ShowLine(CurvedLineToRender curvedLineToRender)
	{
		curvedLineToRender.Visible = true;
	}

	public void HideLine(CurvedLineToRender curvedLineToRender)
	{
		curvedLineToRender.Visible = false;
	}

	public void ReleaseLine(CurvedLineToRender curvedLineToRender)
	{
		curvedLineToRender.Visible = false;
	}
}
