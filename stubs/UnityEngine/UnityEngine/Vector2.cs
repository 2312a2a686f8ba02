// Stand-in for the Unity engine: Vector2, a 2D float vector computed for real.
namespace UnityEngine
{
	using System;

	/// <summary>
	/// A two-float value type with vector arithmetic in which == allows a small squared-distance
	/// tolerance, while Equals and GetHashCode compare the exact components, so two vectors can be
	/// == yet differ under Equals or in a hash set.
	/// </summary>
	[Serializable]
	public struct Vector2 : IEquatable<Vector2>
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero
		{
			get
			{
				return new Vector2(0f, 0f);
			}
		}

		public static Vector2 one
		{
			get
			{
				return new Vector2(1f, 1f);
			}
		}

		public static Vector2 up
		{
			get
			{
				return new Vector2(0f, 1f);
			}
		}

		public static Vector2 down
		{
			get
			{
				return new Vector2(0f, -1f);
			}
		}

		public static Vector2 left
		{
			get
			{
				return new Vector2(-1f, 0f);
			}
		}

		public static Vector2 right
		{
			get
			{
				return new Vector2(1f, 0f);
			}
		}

		public float this[int index]
		{
			get
			{
				switch (index)
				{
				case 0:
					return this.x;
				case 1:
					return this.y;
				default:
					throw new IndexOutOfRangeException("Invalid Vector2 index.");
				}
			}
			set
			{
				switch (index)
				{
				case 0:
					this.x = value;
					break;
				case 1:
					this.y = value;
					break;
				default:
					throw new IndexOutOfRangeException("Invalid Vector2 index.");
				}
			}
		}

		public float magnitude
		{
			get
			{
				return Mathf.Sqrt((this.x * this.x) + (this.y * this.y));
			}
		}

		public float sqrMagnitude
		{
			get
			{
				return (this.x * this.x) + (this.y * this.y);
			}
		}

		public Vector2 normalized
		{
			get
			{
				Vector2 result = new Vector2(this.x, this.y);
				result.Normalize();
				return result;
			}
		}

		public void Set(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public void Normalize()
		{
			float magnitude = this.magnitude;
			if (magnitude > 1E-05f)
			{
				this = this / magnitude;
			}
			else
			{
				this = Vector2.zero;
			}
		}

		public void Scale(Vector2 scale)
		{
			this.x *= scale.x;
			this.y *= scale.y;
		}

		public static Vector2 Scale(Vector2 a, Vector2 b)
		{
			return new Vector2(a.x * b.x, a.y * b.y);
		}

		public static float Dot(Vector2 a, Vector2 b)
		{
			return (a.x * b.x) + (a.y * b.y);
		}

		public static float Distance(Vector2 a, Vector2 b)
		{
			return (a - b).magnitude;
		}

		public static float Angle(Vector2 from, Vector2 to)
		{
			float denominator = Mathf.Sqrt(from.sqrMagnitude * to.sqrMagnitude);
			if (denominator < 1E-15f)
			{
				return 0f;
			}
			float cosine = Mathf.Clamp(Vector2.Dot(from, to) / denominator, -1f, 1f);
			return Mathf.Acos(cosine) * Mathf.Rad2Deg;
		}

		public static Vector2 Lerp(Vector2 a, Vector2 b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Vector2(a.x + ((b.x - a.x) * t), a.y + ((b.y - a.y) * t));
		}

		public static Vector2 Min(Vector2 a, Vector2 b)
		{
			return new Vector2(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y));
		}

		public static Vector2 Max(Vector2 a, Vector2 b)
		{
			return new Vector2(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
		}

		public static Vector2 operator +(Vector2 a, Vector2 b)
		{
			return new Vector2(a.x + b.x, a.y + b.y);
		}

		public static Vector2 operator -(Vector2 a, Vector2 b)
		{
			return new Vector2(a.x - b.x, a.y - b.y);
		}

		public static Vector2 operator -(Vector2 a)
		{
			return new Vector2(-a.x, -a.y);
		}

		public static Vector2 operator *(Vector2 a, float d)
		{
			return new Vector2(a.x * d, a.y * d);
		}

		public static Vector2 operator *(float d, Vector2 a)
		{
			return new Vector2(a.x * d, a.y * d);
		}

		public static Vector2 operator *(Vector2 a, Vector2 b)
		{
			return new Vector2(a.x * b.x, a.y * b.y);
		}

		public static Vector2 operator /(Vector2 a, float d)
		{
			return new Vector2(a.x / d, a.y / d);
		}

		public static bool operator ==(Vector2 lhs, Vector2 rhs)
		{
			return (lhs - rhs).sqrMagnitude < 9.99999944E-11f;
		}

		public static bool operator !=(Vector2 lhs, Vector2 rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object other)
		{
			return other is Vector2 && this.Equals((Vector2)other);
		}

		public bool Equals(Vector2 other)
		{
			return this.x.Equals(other.x) && this.y.Equals(other.y);
		}

		public override int GetHashCode()
		{
			return this.x.GetHashCode() ^ (this.y.GetHashCode() << 2);
		}

		public override string ToString()
		{
			return string.Format("({0:F1}, {1:F1})", this.x, this.y);
		}
	}
}
