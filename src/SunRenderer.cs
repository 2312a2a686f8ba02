using UnityEngine;

/// <summary>
/// Draws the sun of a star system and lights its planets: colours, light intensity, size, and how
/// fast planets revolve around it. Hidden until its system is shown.
/// </summary>
public class SunRenderer : MonoBehaviour
{
	public Color LightColor = Color.white;

	public Color OrbitColor = Color.white;

	public float LightIntensity = 1f;

	public float PlanetRevolutionSpeedMultiplier = 1f;

	public float Radius = 1f;

	private bool hidden = true;

	public bool Hidden
	{
		get
		{
			return this.hidden;
		}

		set
		{
			this.hidden = value;
			this.gameObject.SetActive(!value);
		}
	}

	/// <summary>
	/// Brings the sun up to date at once instead of on its next update.
	/// </summary>
	public void ForceUpdatePlanetoid()
	{
		this.transform.localScale = Vector3.one * this.Radius;
	}
}
