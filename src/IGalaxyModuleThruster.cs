using UnityEngine;

/// <summary>
/// A thruster module: it is told the thrust direction and power, and the turning axis and power
/// (powers as ratios of the maximum).
/// </summary>
public interface IGalaxyModuleThruster
{
	void SetThrustData(Vector3 thrustDirection, float thrustRatio);

	void SetRotationalThrustData(Vector3 rotationAxis, float rotationRatio);
}
