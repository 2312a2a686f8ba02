// Stand-in for the Unity engine: SphereCollider, a sphere physics shape; keeps its radius.
namespace UnityEngine
{
	public class SphereCollider : Collider
	{
		public float radius
		{
			get;
			set;
		}
	}
}
