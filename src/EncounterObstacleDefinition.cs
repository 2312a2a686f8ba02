using UnityEngine;

/// <summary>
/// An obstacle of an encounter arena: a sphere shots cannot cross.
/// </summary>
public class EncounterObstacleDefinition
{
	public Vector3 Position { get; set; }

	public float Radius { get; set; }

	/// <summary>
	/// True when the segment between the two points passes through the obstacle.
	/// </summary>
	public bool Intersects(Vector3 from, Vector3 to)
	{
		Vector3 segment = to - from;
		float lengthSquared = Vector3.Dot(segment, segment);
		float t = (lengthSquared > 0f) ? Mathf.Clamp01(Vector3.Dot(this.Position - from, segment) / lengthSquared) : 0f;
		Vector3 closest = from + segment * t;
		return (closest - this.Position).sqrMagnitude <= this.Radius * this.Radius;
	}
}
