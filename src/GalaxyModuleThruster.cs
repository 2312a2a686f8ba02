using UnityEngine;

/// <summary>
/// A thruster of a ship model: keeps the thrust it is told; nothing is drawn.
/// </summary>
public class GalaxyModuleThruster : GalaxyModule, IGalaxyModuleThruster
{
	public Vector3 ThrustDirection { get; private set; }

	public float ThrustRatio { get; private set; }

	public Vector3 RotationAxis { get; private set; }

	public float RotationRatio { get; private set; }

	public void SetThrustData(Vector3 thrustDirection, float thrustRatio)
	{
		this.ThrustDirection = thrustDirection;
		this.ThrustRatio = thrustRatio;
	}

	public void SetRotationalThrustData(Vector3 rotationAxis, float rotationRatio)
	{
		this.RotationAxis = rotationAxis;
		this.RotationRatio = rotationRatio;
	}
}
