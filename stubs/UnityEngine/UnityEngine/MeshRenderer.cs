// Stand-in for the Unity engine: MeshRenderer, draws a mesh; plain.
namespace UnityEngine
{
	public class MeshRenderer : Renderer
	{
	}
}
