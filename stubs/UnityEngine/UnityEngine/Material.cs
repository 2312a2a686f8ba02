// Stand-in for the Unity engine: Material keeps the shader values and keywords set on it; nothing is drawn.
namespace UnityEngine
{
	using System.Collections.Generic;

	/// <summary>
	/// HasProperty is true only for values set on this material, unlike Unity, which asks the
	/// shader.
	/// </summary>
	public class Material : Object
	{
		private readonly Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
		private readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
		private readonly HashSet<string> keywords = new HashSet<string>();

		public void SetVector(int nameID, Vector4 value)
		{
			this.vectors[nameID] = value;
		}

		public void SetVector(string name, Vector4 value)
		{
			this.SetVector(Shader.PropertyToID(name), value);
		}

		public void SetColor(int nameID, Color value)
		{
			this.vectors[nameID] = value;
		}

		public void SetTexture(int nameID, Texture value)
		{
			this.textures[nameID] = value;
		}

		public Texture GetTexture(int nameID)
		{
			Texture texture;
			this.textures.TryGetValue(nameID, out texture);
			return texture;
		}

		public bool HasProperty(int nameID)
		{
			return this.vectors.ContainsKey(nameID) || this.textures.ContainsKey(nameID);
		}

		public void EnableKeyword(string keyword)
		{
			this.keywords.Add(keyword);
		}
	}
}
