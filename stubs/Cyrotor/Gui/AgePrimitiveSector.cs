// Stand-in for the framework's GUI: a ring sector keeps its angles and radii; nothing is drawn.
using UnityEngine;

public class AgePrimitiveSector : AgePrimitive
{
	public float MinAngle { get; set; }

	public float MaxAngle { get; set; }

	public float MinRadius { get; set; }

	public float MaxRadius { get; set; }

	public float Radius { get; set; }

	public float Thickness { get; set; }

	public Texture2D Image { get; set; }

	// Whether a point, relative to the sector's centre, lies between its radii and angles.
	public bool Contains(Vector2 point)
	{
		float radius = point.magnitude;
		if (radius < this.MinRadius || radius > this.MaxRadius)
		{
			return false;
		}

		float angle = Mathf.Atan2(point.y, point.x) * Mathf.Rad2Deg;
		if (angle < 0f)
		{
			angle += 360f;
		}

		return angle >= this.MinAngle && angle <= this.MaxAngle;
	}
}
