using UnityEngine;

/// <summary>
/// A straight line drawn by the line renderer service, between two positions with a color at each end.
/// </summary>
public class LineToRender
{
	public Vector4 Data;

	public Color32 Color0;

	public Color32 Color1;

	public LineToRender(Vector3 position0, Vector3 position1, float width, Color color0, Color color1, int materialType)
	{
		this.Position0 = position0;
		this.Position1 = position1;
		this.Width = width;
		this.Color0 = color0;
		this.Color1 = color1;
		this.MaterialType = materialType;
	}

	public Vector3 Position0 { get; set; }

	public Vector3 Position1 { get; set; }

	public float Width { get; set; }

	public int MaterialType { get; set; }

	public bool Visible { get; set; }

	public ILineToRenderPickUtility LineToRenderPickUtility { get; set; }

	public void SetColors(Color color0, Color color1)
	{
		this.Color0 = color0;
		this.Color1 = color1;
	}

	/// <summary>
	/// Distance in pixels from the point to the line as seen by the camera, or -1 when the line is
	/// behind the camera.
	/// </summary>
	public float DistanceToPickPoint(Camera camera, Vector3 screenPoint)
	{
		Vector3 start = camera.WorldToScreenPoint(this.Position0);
		Vector3 end = camera.WorldToScreenPoint(this.Position1);
		if (start.z < 0f || end.z < 0f)
		{
			return -1f;
		}

		Vector2 segment = new Vector2(end.x - start.x, end.y - start.y);
		Vector2 toPoint = new Vector2(screenPoint.x - start.x, screenPoint.y - start.y);
		float lengthSquared = segment.sqrMagnitude;
		float lerp = lengthSquared > 0f ? Mathf.Clamp01(Vector2.Dot(toPoint, segment) / lengthSquared) : 0f;
		return (toPoint - segment * lerp).magnitude;
	}
}
