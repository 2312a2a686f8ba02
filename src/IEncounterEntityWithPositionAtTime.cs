using UnityEngine;

/// <summary>
/// A battle entity whose place can be asked for at any time of the battle's replay.
/// </summary>
public interface IEncounterEntityWithPositionAtTime
{
	Vector3 Position { get; }

	Quaternion Rotation { get; }

	void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation, bool ignoreAlterations = false, uint actionId = 0u);
}
