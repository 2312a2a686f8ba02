// Stand-in for the Unity engine: TextureWrapMode, how a texture is sampled past its edges.
namespace UnityEngine
{
	public enum TextureWrapMode
	{
		Repeat,
		Clamp
	}
}
