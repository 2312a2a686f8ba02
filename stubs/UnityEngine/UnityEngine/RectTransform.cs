// Stand-in for the Unity engine: RectTransform, a UI rectangle transform; keeps its size.
namespace UnityEngine
{
	public class RectTransform : Transform
	{
		public Vector2 sizeDelta
		{
			get;
			set;
		}
	}
}
