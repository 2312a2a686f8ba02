using UnityEngine;

/// <summary>
/// One circle handed to the circle renderer: where it stands, its size, its color and material, and whether it is shown.
/// </summary>
public class CircleToRender
{
	public Vector3 Position;

	public Vector3 Axis;

	public Vector3 OrthogonalAxis;

	public float Radius;

	public float Width;

	public Color Color;

	public int MaterialType;

	public PrimitiveLayer.Index LayerIndex;

	public bool Visible;
}
