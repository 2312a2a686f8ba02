// Stand-in for the Unity engine: TextureFormat, how a texture stores its pixels, with the engine's numbering.
namespace UnityEngine
{
	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4
	}
}
