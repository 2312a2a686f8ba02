// Stand-in for the Unity engine: Texture, image data on the graphics card; keeps its size and sampling settings.
namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width
		{
			get;
			set;
		}

		public virtual int height
		{
			get;
			set;
		}

		public FilterMode filterMode
		{
			get;
			set;
		}

		public TextureWrapMode wrapMode
		{
			get;
			set;
		}
	}
}
