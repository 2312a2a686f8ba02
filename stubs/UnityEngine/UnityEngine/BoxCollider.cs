// Stand-in for the Unity engine: BoxCollider, a box physics shape; keeps its size.
namespace UnityEngine
{
	public class BoxCollider : Collider
	{
		public Vector3 size
		{
			get;
			set;
		}
	}
}
