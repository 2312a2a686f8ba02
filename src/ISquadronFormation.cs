/*
 * Exposes a formation's position and rotation as a Unity vector and quaternion.
 */
using UnityEngine;

public interface ISquadronFormation
{
	Vector3 Position { get; }

	Quaternion Rotation { get; }
}
