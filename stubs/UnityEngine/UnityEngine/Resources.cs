// Stand-in for the Unity engine: Resources, asset loading from the build; no assets are here, so loads find nothing.
namespace UnityEngine
{
	public static class Resources
	{
		public static Object Load(string path)
		{
			return null;
		}

		public static T Load<T>(string path) where T : Object
		{
			return null;
		}
	}
}
