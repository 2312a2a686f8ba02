using UnityEngine;

/// <summary>
/// A way of drawing the galaxy view; its ancillaries provide the rendering services.
/// </summary>
public class GalaxyViewTechnique : MonoBehaviour
{
	[SerializeField]
	private MonoBehaviour[] ancillaries = new MonoBehaviour[0];

	public MonoBehaviour[] Ancillaries
	{
		get
		{
			return this.ancillaries;
		}
	}

	public T GetService<T>() where T : class
	{
		for (int index = 0; index < this.ancillaries.Length; index++)
		{
			T service = this.ancillaries[index] as T;
			if (service != null)
			{
				return service;
			}
		}

		return null;
	}
}
