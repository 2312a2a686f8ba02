// Stand-in for the framework's GUI: the renderer settings of a polyline; nothing is drawn.
using UnityEngine;

public class AgePolylineRenderer
{
	public Color Color { get; set; } = Color.white;

	public float Thickness { get; set; } = 1f;
}
