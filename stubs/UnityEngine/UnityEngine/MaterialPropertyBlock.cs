// Stand-in for the Unity engine: MaterialPropertyBlock, per-renderer shader values; keeps the values set.
namespace UnityEngine
{
	using System.Collections.Generic;

	public class MaterialPropertyBlock
	{
		private readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();

		public void SetVector(int nameID, Vector4 value)
		{
			this.vectors[nameID] = value;
		}

		public void SetColor(int nameID, Color value)
		{
			this.vectors[nameID] = value;
		}
	}
}
