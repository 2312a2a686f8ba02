// Stand-in for the procedural geometry renderers' service: one renderer per name, made on first request.
using System.Collections.Generic;
using UnityEngine;

public class ProceduralGeometryRendererManager : MonoBehaviour
{
	private readonly Dictionary<string, object> renderers = new Dictionary<string, object>();

	public ProceduralGeometryRenderer<T> GetOrCreateRenderer<T>(string name, Material material) where T : struct
	{
		object renderer;
		if (!this.renderers.TryGetValue(name, out renderer))
		{
			renderer = new ProceduralGeometryRenderer<T>(name);
			this.renderers.Add(name, renderer);
		}
		return renderer as ProceduralGeometryRenderer<T>;
	}
}
