using UnityEngine;

/// <summary>
/// Sits on a planet type change effect; the model swap waits DelayBeforeTypeChange seconds for it.
/// </summary>
public class GalaxyPlanetTypeChangeFxCompanion : MonoBehaviour
{
	public float DelayBeforeTypeChange;
}
