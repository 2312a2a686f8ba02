// Stand-in for the Unity engine: Mesh keeps its vertex data in memory; reading an array gives a copy, as the engine does.
namespace UnityEngine
{
	public class Mesh : Object
	{
		private Vector3[] verticesValue = new Vector3[0];
		private Vector3[] normalsValue = new Vector3[0];
		private Vector4[] tangentsValue = new Vector4[0];
		private Vector2[] uvValue = new Vector2[0];
		private Color[] colorsValue = new Color[0];
		private int[] trianglesValue = new int[0];

		public Bounds bounds
		{
			get
			{
				if (this.verticesValue.Length == 0)
				{
					return default(Bounds);
				}
				Bounds result = new Bounds(this.verticesValue[0], Vector3.zero);
				foreach (Vector3 vertex in this.verticesValue)
				{
					result.Encapsulate(vertex);
				}
				return result;
			}
		}

		public int vertexCount
		{
			get
			{
				return this.verticesValue.Length;
			}
		}

		public Vector3[] vertices
		{
			get
			{
				return (Vector3[])this.verticesValue.Clone();
			}
			set
			{
				this.verticesValue = (Vector3[])value.Clone();
			}
		}

		public Vector3[] normals
		{
			get
			{
				return (Vector3[])this.normalsValue.Clone();
			}
			set
			{
				this.normalsValue = (Vector3[])value.Clone();
			}
		}

		public Vector4[] tangents
		{
			get
			{
				return (Vector4[])this.tangentsValue.Clone();
			}
			set
			{
				this.tangentsValue = (Vector4[])value.Clone();
			}
		}

		public Vector2[] uv
		{
			get
			{
				return (Vector2[])this.uvValue.Clone();
			}
			set
			{
				this.uvValue = (Vector2[])value.Clone();
			}
		}

		public Color[] colors
		{
			get
			{
				return (Color[])this.colorsValue.Clone();
			}
			set
			{
				this.colorsValue = (Color[])value.Clone();
			}
		}

		public Color32[] colors32
		{
			get
			{
				Color32[] result = new Color32[this.colorsValue.Length];
				for (int index = 0; index < result.Length; index++)
				{
					result[index] = this.colorsValue[index];
				}
				return result;
			}
			set
			{
				this.colorsValue = new Color[value.Length];
				for (int index = 0; index < value.Length; index++)
				{
					this.colorsValue[index] = value[index];
				}
			}
		}

		public int[] triangles
		{
			get
			{
				return (int[])this.trianglesValue.Clone();
			}
			set
			{
				// This stub keeps any index list as given, where Unity's setter logs an error and
				// rejects a list whose length is not a multiple of three or that points past the
				// vertex count.
				this.trianglesValue = (int[])value.Clone();
			}
		}
	}
}
