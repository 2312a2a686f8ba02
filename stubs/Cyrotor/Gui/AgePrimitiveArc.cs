// Stand-in for the framework's GUI: an arc keeps its angles and thickness; nothing is drawn.
using UnityEngine;

public class AgePrimitiveArc : AgePrimitive
{
	public float MinAngle { get; set; }

	public float MaxAngle { get; set; }

	public float MinRadius { get; set; }

	public float MaxRadius { get; set; }

	public float Radius { get; set; }

	public float Thickness { get; set; }

	public Texture2D Image { get; set; }
}
