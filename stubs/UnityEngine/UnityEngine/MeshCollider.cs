// Stand-in for the Unity engine: MeshCollider, a mesh physics shape; keeps its mesh.
namespace UnityEngine
{
	public class MeshCollider : Collider
	{
		public Mesh sharedMesh
		{
			get;
			set;
		}
	}
}
