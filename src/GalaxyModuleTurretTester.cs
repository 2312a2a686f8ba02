using UnityEngine;

/// <summary>
/// A tool that has a ship model's turrets fire at a target.
/// </summary>
public class GalaxyModuleTurretTester : MonoBehaviour
{
	public GalaxyTarget Target;
}
