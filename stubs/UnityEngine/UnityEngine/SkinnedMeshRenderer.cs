// Stand-in for the Unity engine: SkinnedMeshRenderer, draws a skinned mesh; keeps its local bounds.
namespace UnityEngine
{
	public class SkinnedMeshRenderer : Renderer
	{
		public Bounds localBounds
		{
			get;
			set;
		}
	}
}
