// Stand-in for the Unity engine: FilterMode, how a texture is sampled between pixels.
namespace UnityEngine
{
	public enum FilterMode
	{
		Point,
		Bilinear,
		Trilinear
	}
}
