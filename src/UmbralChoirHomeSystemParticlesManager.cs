using UnityEngine;

/// <summary>
/// The particle effect around an Umbral Choir home system; its strength follows the system's
/// power.
/// </summary>
public class UmbralChoirHomeSystemParticlesManager : MonoBehaviour
{
	/// <summary>
	/// Power at which the effect is at its strongest.
	/// </summary>
	public float MaximumPower = 1f;

	public float Strength { get; private set; }

	public void Refresh(float power)
	{
		this.Strength = (this.MaximumPower > 0f) ? Mathf.Clamp01(power / this.MaximumPower) : 0f;
	}
}
