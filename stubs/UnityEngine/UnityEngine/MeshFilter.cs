// Stand-in for the Unity engine: MeshFilter holds the mesh a renderer draws; reading mesh makes the filter's own copy, as the engine does.
namespace UnityEngine
{
	public class MeshFilter : Component
	{
		private Mesh sharedMeshValue;
		private bool ownsMesh;

		public Mesh sharedMesh
		{
			get
			{
				return this.sharedMeshValue;
			}
			set
			{
				this.sharedMeshValue = value;
				this.ownsMesh = false;
			}
		}

		public Mesh mesh
		{
			get
			{
				if (!this.ownsMesh)
				{
					this.sharedMeshValue = (this.sharedMeshValue != null) ? Object.Instantiate(this.sharedMeshValue) : new Mesh();
					this.ownsMesh = true;
				}
				return this.sharedMeshValue;
			}
			set
			{
				this.sharedMeshValue = value;
				this.ownsMesh = true;
			}
		}
	}
}
