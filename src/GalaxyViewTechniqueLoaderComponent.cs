using UnityEngine;

/// <summary>
/// Loads the view techniques of a scene; Loaded tells when it is done. Nothing is drawn here, so
/// there is nothing to load and it is done when it starts.
/// </summary>
public class GalaxyViewTechniqueLoaderComponent : MonoBehaviour
{
	public bool Loaded { get; private set; }

	public void Start()
	{
		this.Loaded = true;
	}
}
