// Stand-in for the Unity engine: RenderTexture, a texture drawn into; plain.
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
	}
}
