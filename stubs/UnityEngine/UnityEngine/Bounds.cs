// Stand-in for the Unity engine: Bounds, an axis-aligned box computed for real.
namespace UnityEngine
{
	using System;

	[Serializable]
	public struct Bounds
	{
		private Vector3 centerValue;
		private Vector3 extentsValue;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.centerValue = center;
			this.extentsValue = size * 0.5f;
		}

		public Vector3 center
		{
			get
			{
				return this.centerValue;
			}
			set
			{
				this.centerValue = value;
			}
		}

		public Vector3 size
		{
			get
			{
				return this.extentsValue * 2f;
			}
			set
			{
				this.extentsValue = value * 0.5f;
			}
		}

		public Vector3 extents
		{
			get
			{
				return this.extentsValue;
			}
			set
			{
				this.extentsValue = value;
			}
		}

		public Vector3 min
		{
			get
			{
				return this.centerValue - this.extentsValue;
			}
			set
			{
				this.SetMinMax(value, this.max);
			}
		}

		public Vector3 max
		{
			get
			{
				return this.centerValue + this.extentsValue;
			}
			set
			{
				this.SetMinMax(this.min, value);
			}
		}

		public void SetMinMax(Vector3 min, Vector3 max)
		{
			this.extentsValue = (max - min) * 0.5f;
			this.centerValue = min + this.extentsValue;
		}

		public void Encapsulate(Vector3 point)
		{
			this.SetMinMax(Vector3.Min(this.min, point), Vector3.Max(this.max, point));
		}

		public void Encapsulate(Bounds bounds)
		{
			this.Encapsulate(bounds.min);
			this.Encapsulate(bounds.max);
		}

		public void Expand(float amount)
		{
			this.extentsValue += new Vector3(amount, amount, amount) * 0.5f;
		}

		public bool Contains(Vector3 point)
		{
			Vector3 min = this.min;
			Vector3 max = this.max;
			return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y && point.z >= min.z && point.z <= max.z;
		}

		public bool Intersects(Bounds bounds)
		{
			return this.min.x <= bounds.max.x && this.max.x >= bounds.min.x && this.min.y <= bounds.max.y && this.max.y >= bounds.min.y && this.min.z <= bounds.max.z && this.max.z >= bounds.min.z;
		}

		public override string ToString()
		{
			return string.Format("Center: {0}, Extents: {1}", this.centerValue, this.extentsValue);
		}
	}
}
