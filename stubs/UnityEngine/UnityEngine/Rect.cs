// Stand-in for the Unity engine: Rect, a 2D rectangle computed for real.
namespace UnityEngine
{
	using System;

	[Serializable]
	public struct Rect : IEquatable<Rect>
	{
		private float xPosition;
		private float yPosition;
		private float widthValue;
		private float heightValue;

		public Rect(float x, float y, float width, float height)
		{
			this.xPosition = x;
			this.yPosition = y;
			this.widthValue = width;
			this.heightValue = height;
		}

		public Rect(Vector2 position, Vector2 size)
		{
			this.xPosition = position.x;
			this.yPosition = position.y;
			this.widthValue = size.x;
			this.heightValue = size.y;
		}

		public Rect(Rect source)
		{
			this = source;
		}

		public static Rect zero
		{
			get
			{
				return new Rect(0f, 0f, 0f, 0f);
			}
		}

		public float x
		{
			get
			{
				return this.xPosition;
			}
			set
			{
				this.xPosition = value;
			}
		}

		public float y
		{
			get
			{
				return this.yPosition;
			}
			set
			{
				this.yPosition = value;
			}
		}

		public float width
		{
			get
			{
				return this.widthValue;
			}
			set
			{
				this.widthValue = value;
			}
		}

		public float height
		{
			get
			{
				return this.heightValue;
			}
			set
			{
				this.heightValue = value;
			}
		}

		public Vector2 position
		{
			get
			{
				return new Vector2(this.xPosition, this.yPosition);
			}
			set
			{
				this.xPosition = value.x;
				this.yPosition = value.y;
			}
		}

		public Vector2 size
		{
			get
			{
				return new Vector2(this.widthValue, this.heightValue);
			}
			set
			{
				this.widthValue = value.x;
				this.heightValue = value.y;
			}
		}

		public Vector2 center
		{
			get
			{
				return new Vector2(this.xPosition + (this.widthValue / 2f), this.yPosition + (this.heightValue / 2f));
			}
			set
			{
				this.xPosition = value.x - (this.widthValue / 2f);
				this.yPosition = value.y - (this.heightValue / 2f);
			}
		}

		public Vector2 min
		{
			get
			{
				return new Vector2(this.xMin, this.yMin);
			}
		}

		public Vector2 max
		{
			get
			{
				return new Vector2(this.xMax, this.yMax);
			}
		}

		/// <summary>
		/// Here xMin and xMax take the smaller and larger of x and x + width, while Unity returns x
		/// and x + width as they are. With x 10 and width -4, this stub gives xMin 6 and xMax 10,
		/// where Unity gives 10 and 6. Contains and Overlaps read these properties, so they differ
		/// too: a point at x 8 is inside here but outside in Unity.
		/// </summary>
		public float xMin
		{
			get
			{
				return Mathf.Min(this.xPosition, this.xPosition + this.widthValue);
			}
			set
			{
				float oldMax = this.xMax;
				this.xPosition = value;
				this.widthValue = oldMax - this.xPosition;
			}
		}

		public float yMin
		{
			get
			{
				return Mathf.Min(this.yPosition, this.yPosition + this.heightValue);
			}
			set
			{
				float oldMax = this.yMax;
				this.yPosition = value;
				this.heightValue = oldMax - this.yPosition;
			}
		}

		public float xMax
		{
			get
			{
				return Mathf.Max(this.xPosition, this.xPosition + this.widthValue);
			}
			set
			{
				this.widthValue = value - this.xPosition;
			}
		}

		public float yMax
		{
			get
			{
				return Mathf.Max(this.yPosition, this.yPosition + this.heightValue);
			}
			set
			{
				this.heightValue = value - this.yPosition;
			}
		}

		public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax)
		{
			return new Rect(xmin, ymin, xmax - xmin, ymax - ymin);
		}

		public void Set(float x, float y, float width, float height)
		{
			this.xPosition = x;
			this.yPosition = y;
			this.widthValue = width;
			this.heightValue = height;
		}

		public bool Contains(Vector2 point)
		{
			return point.x >= this.xMin && point.x < this.xMax && point.y >= this.yMin && point.y < this.yMax;
		}

		public bool Contains(Vector3 point)
		{
			return this.Contains(new Vector2(point.x, point.y));
		}

		public bool Overlaps(Rect other)
		{
			return other.xMax > this.xMin && other.xMin < this.xMax && other.yMax > this.yMin && other.yMin < this.yMax;
		}

		public static bool operator ==(Rect lhs, Rect rhs)
		{
			return lhs.xPosition == rhs.xPosition && lhs.yPosition == rhs.yPosition && lhs.widthValue == rhs.widthValue && lhs.heightValue == rhs.heightValue;
		}

		public static bool operator !=(Rect lhs, Rect rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object other)
		{
			return other is Rect && this.Equals((Rect)other);
		}

		public bool Equals(Rect other)
		{
			return this == other;
		}

		public override int GetHashCode()
		{
			return this.xPosition.GetHashCode() ^ (this.widthValue.GetHashCode() << 2) ^ (this.yPosition.GetHashCode() >> 2) ^ (this.heightValue.GetHashCode() >> 1);
		}

		public override string ToString()
		{
			return string.Format("(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", this.xPosition, this.yPosition, this.widthValue, this.heightValue);
		}
	}
}
