using UnityEngine;

/// <summary>
/// Where a squadron flies: a position and a facing.
/// </summary>
public class SquadronFormation : ISquadronFormation
{
	public Vector3 Position { get; set; }

	public Quaternion Rotation { get; set; }
}
