using UnityEngine;

/// <summary>
/// A Bezier line drawn by the curved line renderer service: two positions, their handles, and the
/// distance already covered along a path at each end.
/// </summary>
public class CurvedLineToRender
{
	public Vector3 Position0;

	public Vector3 Handle0;

	public Vector3 Position1;

	public Vector3 Handle1;

	public float CumulativeDistance0;

	public float CumulativeDistance1;

	public float Width;

	public Color32 Color0;

	public Color32 Color1;

	public int MaterialType;

	public bool Visible;

	public void Init(Vector3 position0, Vector3 handle0, Vector3 position1, Vector3 handle1, float width, Color color0, Color color1, int materialType)
	{
		this.Init(position0, 0f, handle0, position1, 0f, handle1, width, color0, color1, materialType);
	}

	public void Init(Vector3 position0, float cumulativeDistance0, Vector3 handle0, Vector3 position1, float cumulativeDistance1, Vector3 handle1, float width, Color color0, Color color1, int materialType)
	{
		this.Position0 = position0;
		this.CumulativeDistance0 = cumulativeDistance0;
		this.Handle0 = handle0;
		this.Position1 = position1;
		this.CumulativeDistance1 = cumulativeDistance1;
		this.Handle1 = handle1;
		this.Width = width;
		this.Color0 = color0;
		this.Color1 = color1;
		this.MaterialType = materialType;
	}
}
