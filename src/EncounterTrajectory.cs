using UnityEngine;

/// <summary>
/// The path a flotilla follows during a battle, in arena coordinates.
/// </summary>
public class EncounterTrajectory
{
	private Vector3[] localPoints;

	public EncounterTrajectory(Vector3[] localPoints)
	{
		this.localPoints = localPoints ?? new Vector3[0];
		this.Points = (Vector3[])this.localPoints.Clone();
	}

	public Vector3[] Points { get; private set; }

	/// <summary>
	/// Places the path around the given origin.
	/// </summary>
	public void SetOrigin(Vector3 origin)
	{
		for (int i = 0; i < this.localPoints.Length; i++)
		{
			this.Points[i] = origin + this.localPoints[i];
		}
	}
}
