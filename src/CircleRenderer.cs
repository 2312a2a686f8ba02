using UnityEngine;

/// <summary>
/// Draws a circle (an orbit, a guard feedback) around a center; the drawn circle is kept as state.
/// </summary>
public class CircleRenderer : MonoBehaviour
{
	[SerializeField]
	private float radius = 1f;

	[SerializeField]
	private float width = 0.05f;

	public Color32 Color { get; set; }

	public bool Hidden { get; set; }

	public Vector3 Center { get; private set; }

	public float Radius
	{
		get
		{
			return this.radius;
		}
	}

	public float Width
	{
		get
		{
			return this.width;
		}
		set
		{
			this.width = value;
		}
	}

	public void Draw(Vector3 center, float radius)
	{
		this.Center = center;
		this.radius = radius;
	}
}
