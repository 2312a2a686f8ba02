using UnityEngine;

/// <summary>
/// The probe bay shown at a star system in the galaxy view.
/// </summary>
public class GalaxyProbeBay : MonoBehaviour
{
	public bool Ignited { get; private set; }

	public void Ignite()
	{
		this.Ignited = true;
	}

	public void Release()
	{
		this.Ignited = false;
	}
}
