// Stand-in for the Unity engine: Ray, an origin and a normalized direction.
namespace UnityEngine
{
	public struct Ray
	{
		private Vector3 originValue;
		private Vector3 directionValue;

		public Ray(Vector3 origin, Vector3 direction)
		{
			this.originValue = origin;
			this.directionValue = direction.normalized;
		}

		public Vector3 origin
		{
			get
			{
				return this.originValue;
			}
			set
			{
				this.originValue = value;
			}
		}

		public Vector3 direction
		{
			get
			{
				return this.directionValue;
			}
			set
			{
				this.directionValue = value.normalized;
			}
		}

		public Vector3 GetPoint(float distance)
		{
			return this.originValue + (this.directionValue * distance);
		}
	}
}
