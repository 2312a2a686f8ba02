// Stand-in for the framework's GUI: a polyline keeps the state set on it; nothing is drawn.
using UnityEngine;

public class AgePrimitivePolyline : AgePrimitive
{

	public Vector2[] Points { get; private set; } = new Vector2[0];

	public AgePolylineRenderer PolylineRenderer { get; } = new AgePolylineRenderer();

	public void Resize(int count)
	{
		Vector2[] points = this.Points;
		System.Array.Resize(ref points, count);
		this.Points = points;
	}

	public void ApplyPoints(int count, float offset)
	{
	}
}
