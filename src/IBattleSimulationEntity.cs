using UnityEngine;

/// <summary>
/// An entity of the server's battle simulation: where it is, at any time of the phase.
/// </summary>
public interface IBattleSimulationEntity : IEncounterEntity, IEncounterEntityGroup
{
	Vector3 Position { get; }

	Quaternion Rotation { get; }

	void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation);
}
