// Stand-in for the Unity engine: Resources, asset loading from the build; no art is here, so a load finds only the blank placeholders that were added for its path.
namespace UnityEngine
{
	using System.Collections.Generic;

	public static class Resources
	{
		private static readonly Dictionary<string, Object> Assets = new Dictionary<string, Object>();

		// The build's placeholder for an asset path (a prefab holding its components).
		public static void Add(string path, Object asset)
		{
			Resources.Assets[path] = asset;
		}

		public static Object Load(string path)
		{
			Object asset;
			return (path != null && Resources.Assets.TryGetValue(path, out asset)) ? asset : null;
		}

		public static T Load<T>(string path) where T : Object
		{
			return Resources.Load(path) as T;
		}
	}
}
