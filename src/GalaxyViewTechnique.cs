using System.Collections;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// A way of drawing the galaxy view; its ancillaries provide the rendering services. Loading binds
/// and loads them one after the other (by default, the ancillaries on its object); unloading undoes
/// it in reverse.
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

	public IEnumerator Load()
	{
		if (this.ancillaries.Length == 0)
		{
			this.ancillaries = this.GetComponents<GalaxyViewTechniqueAncillary>();
		}
		for (int index = 0; index < this.ancillaries.Length; index++)
		{
			GalaxyViewTechniqueAncillary ancillary = this.ancillaries[index] as GalaxyViewTechniqueAncillary;
			if (ancillary != null)
			{
				yield return ancillary.BindServices(Services.ServiceContainer);
				yield return ancillary.Load();
			}
		}
	}

	public void Unload()
	{
		for (int index = this.ancillaries.Length - 1; index >= 0; index--)
		{
			GalaxyViewTechniqueAncillary ancillary = this.ancillaries[index] as GalaxyViewTechniqueAncillary;
			if (ancillary != null && ancillary.Loaded)
			{
				ancillary.Unload();
				ancillary.UnbindServices(Services.ServiceContainer);
			}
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
