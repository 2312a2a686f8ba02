using UnityEngine;

/// <summary>
/// Something the battle cameras can follow.
/// </summary>
public interface ICameraTarget
{
	Vector3 Position { get; }

	Quaternion Rotation { get; }
}
