// Stand-in for the Unity engine: Shader numbers property names and keeps the global shader values set; nothing is drawn.
namespace UnityEngine
{
	using System.Collections.Generic;

	public class Shader : Object
	{
		private static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();
		private static readonly Dictionary<int, Vector4> globalVectors = new Dictionary<int, Vector4>();

		public static int PropertyToID(string name)
		{
			int id;
			if (!Shader.propertyIds.TryGetValue(name, out id))
			{
				id = Shader.propertyIds.Count + 1;
				Shader.propertyIds.Add(name, id);
			}
			return id;
		}

		public static void SetGlobalVector(int nameID, Vector4 value)
		{
			Shader.globalVectors[nameID] = value;
		}

		public static void SetGlobalColor(int nameID, Color value)
		{
			Shader.globalVectors[nameID] = value;
		}
	}
}
