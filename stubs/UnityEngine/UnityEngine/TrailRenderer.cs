// Stand-in for the Unity engine: TrailRenderer, draws a trail behind a moving object; there is no trail to clear.
namespace UnityEngine
{
	public class TrailRenderer : Renderer
	{
		public void Clear()
		{
		}
	}
}
