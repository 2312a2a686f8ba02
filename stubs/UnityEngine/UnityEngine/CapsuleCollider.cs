// Stand-in for the Unity engine: CapsuleCollider, a capsule physics shape; plain.
namespace UnityEngine
{
	public class CapsuleCollider : Collider
	{
	}
}
