// Stand-in for the Unity engine: Quaternion, rotations computed for real (Unity's ZXY Euler order, degrees).
namespace UnityEngine
{
	using System;

	[Serializable]
	public struct Quaternion : IEquatable<Quaternion>
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity
		{
			get
			{
				return new Quaternion(0f, 0f, 0f, 1f);
			}
		}

		public Vector3 eulerAngles
		{
			get
			{
				return Quaternion.ToEuler(this);
			}
			set
			{
				this = Quaternion.Euler(value);
			}
		}

		public Quaternion normalized
		{
			get
			{
				return Quaternion.Normalize(this);
			}
		}

		public static Quaternion Normalize(Quaternion q)
		{
			float magnitude = Mathf.Sqrt(Quaternion.Dot(q, q));
			if (magnitude < Mathf.Epsilon)
			{
				return Quaternion.identity;
			}
			return new Quaternion(q.x / magnitude, q.y / magnitude, q.z / magnitude, q.w / magnitude);
		}

		public static float Dot(Quaternion a, Quaternion b)
		{
			return (a.x * b.x) + (a.y * b.y) + (a.z * b.z) + (a.w * b.w);
		}

		public static float Angle(Quaternion a, Quaternion b)
		{
			float dot = Mathf.Min(Mathf.Abs(Quaternion.Dot(a, b)), 1f);
			return (dot > 0.999999f) ? 0f : (Mathf.Acos(dot) * 2f * Mathf.Rad2Deg);
		}

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			Vector3 normalizedAxis = axis.normalized;
			float halfAngle = angle * Mathf.Deg2Rad * 0.5f;
			float sine = Mathf.Sin(halfAngle);
			return new Quaternion(normalizedAxis.x * sine, normalizedAxis.y * sine, normalizedAxis.z * sine, Mathf.Cos(halfAngle));
		}

		public static Quaternion Euler(float x, float y, float z)
		{
			return Quaternion.AngleAxis(y, Vector3.up) * Quaternion.AngleAxis(x, Vector3.right) * Quaternion.AngleAxis(z, Vector3.forward);
		}

		public static Quaternion Euler(Vector3 euler)
		{
			return Quaternion.Euler(euler.x, euler.y, euler.z);
		}

		public static Quaternion Inverse(Quaternion rotation)
		{
			float sqrMagnitude = Quaternion.Dot(rotation, rotation);
			if (sqrMagnitude < Mathf.Epsilon)
			{
				return Quaternion.identity;
			}
			return new Quaternion(-rotation.x / sqrMagnitude, -rotation.y / sqrMagnitude, -rotation.z / sqrMagnitude, rotation.w / sqrMagnitude);
		}

		public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
		{
			Vector3 from = fromDirection.normalized;
			Vector3 to = toDirection.normalized;
			float dot = Vector3.Dot(from, to);
			if (dot >= 0.999999f)
			{
				return Quaternion.identity;
			}
			if (dot <= -0.999999f)
			{
				Vector3 axis = Vector3.Cross(Vector3.right, from);
				if (axis.sqrMagnitude < 1E-06f)
				{
					axis = Vector3.Cross(Vector3.up, from);
				}
				return Quaternion.AngleAxis(180f, axis);
			}
			Vector3 cross = Vector3.Cross(from, to);
			return Quaternion.Normalize(new Quaternion(cross.x, cross.y, cross.z, 1f + dot));
		}

		public static Quaternion LookRotation(Vector3 forward)
		{
			return Quaternion.LookRotation(forward, Vector3.up);
		}

		public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
		{
			Vector3 f = forward.normalized;
			// A zero forward gives identity with no message in this stub, where Unity also logs
			// that the look rotation viewing vector is zero.
			if (f.sqrMagnitude < Mathf.Epsilon)
			{
				return Quaternion.identity;
			}
			Vector3 r = Vector3.Cross(upwards, f);
			if (r.sqrMagnitude < 1E-10f)
			{
				return Quaternion.FromToRotation(Vector3.forward, f);
			}
			r.Normalize();
			Vector3 u = Vector3.Cross(f, r);
			float trace = r.x + u.y + f.z;
			Quaternion result;
			if (trace > 0f)
			{
				float s = Mathf.Sqrt(trace + 1f) * 2f;
				result = new Quaternion((u.z - f.y) / s, (f.x - r.z) / s, (r.y - u.x) / s, 0.25f * s);
			}
			else if (r.x > u.y && r.x > f.z)
			{
				float s = Mathf.Sqrt(1f + r.x - u.y - f.z) * 2f;
				result = new Quaternion(0.25f * s, (u.x + r.y) / s, (f.x + r.z) / s, (u.z - f.y) / s);
			}
			else if (u.y > f.z)
			{
				float s = Mathf.Sqrt(1f + u.y - r.x - f.z) * 2f;
				result = new Quaternion((u.x + r.y) / s, 0.25f * s, (f.y + u.z) / s, (f.x - r.z) / s);
			}
			else
			{
				float s = Mathf.Sqrt(1f + f.z - r.x - u.y) * 2f;
				result = new Quaternion((f.x + r.z) / s, (f.y + u.z) / s, 0.25f * s, (r.y - u.x) / s);
			}
			return Quaternion.Normalize(result);
		}

		public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			return Quaternion.SlerpUnclamped(a, b, Mathf.Clamp01(t));
		}

		public static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
		{
			float dot = Quaternion.Dot(a, b);
			if (dot < 0f)
			{
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
				dot = -dot;
			}
			if (dot > 0.9995f)
			{
				return Quaternion.Lerp(a, b, t);
			}
			float theta = Mathf.Acos(dot);
			float sineTheta = Mathf.Sin(theta);
			float weightA = Mathf.Sin((1f - t) * theta) / sineTheta;
			float weightB = Mathf.Sin(t * theta) / sineTheta;
			return new Quaternion((a.x * weightA) + (b.x * weightB), (a.y * weightA) + (b.y * weightB), (a.z * weightA) + (b.z * weightB), (a.w * weightA) + (b.w * weightB));
		}

		public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
		{
			t = Mathf.Clamp01(t);
			if (Quaternion.Dot(a, b) < 0f)
			{
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			}
			return Quaternion.Normalize(new Quaternion(a.x + ((b.x - a.x) * t), a.y + ((b.y - a.y) * t), a.z + ((b.z - a.z) * t), a.w + ((b.w - a.w) * t)));
		}

		public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
		{
			float angle = Quaternion.Angle(from, to);
			if (angle == 0f)
			{
				return to;
			}
			return Quaternion.SlerpUnclamped(from, to, Mathf.Min(1f, maxDegreesDelta / angle));
		}

		public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
		{
			return new Quaternion(
				(lhs.w * rhs.x) + (lhs.x * rhs.w) + (lhs.y * rhs.z) - (lhs.z * rhs.y),
				(lhs.w * rhs.y) + (lhs.y * rhs.w) + (lhs.z * rhs.x) - (lhs.x * rhs.z),
				(lhs.w * rhs.z) + (lhs.z * rhs.w) + (lhs.x * rhs.y) - (lhs.y * rhs.x),
				(lhs.w * rhs.w) - (lhs.x * rhs.x) - (lhs.y * rhs.y) - (lhs.z * rhs.z));
		}

		public static Vector3 operator *(Quaternion rotation, Vector3 point)
		{
			float x2 = rotation.x * 2f;
			float y2 = rotation.y * 2f;
			float z2 = rotation.z * 2f;
			float xx = rotation.x * x2;
			float yy = rotation.y * y2;
			float zz = rotation.z * z2;
			float xy = rotation.x * y2;
			float xz = rotation.x * z2;
			float yz = rotation.y * z2;
			float wx = rotation.w * x2;
			float wy = rotation.w * y2;
			float wz = rotation.w * z2;
			Vector3 result;
			result.x = ((1f - (yy + zz)) * point.x) + ((xy - wz) * point.y) + ((xz + wy) * point.z);
			result.y = ((xy + wz) * point.x) + ((1f - (xx + zz)) * point.y) + ((yz - wx) * point.z);
			result.z = ((xz - wy) * point.x) + ((yz + wx) * point.y) + ((1f - (xx + yy)) * point.z);
			return result;
		}

		public static bool operator ==(Quaternion lhs, Quaternion rhs)
		{
			return Quaternion.Dot(lhs, rhs) > 0.999999f;
		}

		public static bool operator !=(Quaternion lhs, Quaternion rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object other)
		{
			return other is Quaternion && this.Equals((Quaternion)other);
		}

		public bool Equals(Quaternion other)
		{
			return this.x.Equals(other.x) && this.y.Equals(other.y) && this.z.Equals(other.z) && this.w.Equals(other.w);
		}

		public override int GetHashCode()
		{
			return this.x.GetHashCode() ^ (this.y.GetHashCode() << 2) ^ (this.z.GetHashCode() >> 2) ^ (this.w.GetHashCode() >> 1);
		}

		public override string ToString()
		{
			return string.Format("({0:F1}, {1:F1}, {2:F1}, {3:F1})", this.x, this.y, this.z, this.w);
		}

		private static Vector3 ToEuler(Quaternion q)
		{
			// Inverse of Euler(): rotation = Ry * Rx * Rz.
			float sinX = 2f * ((q.w * q.x) - (q.y * q.z));
			float angleX;
			float angleY;
			float angleZ;
			if (Mathf.Abs(sinX) >= 0.99999f)
			{
				angleX = (sinX > 0f) ? 90f : -90f;
				angleY = Mathf.Atan2(2f * ((q.w * q.y) - (q.x * q.z)), 1f - (2f * ((q.y * q.y) + (q.z * q.z)))) * Mathf.Rad2Deg;
				angleZ = 0f;
			}
			else
			{
				angleX = Mathf.Asin(sinX) * Mathf.Rad2Deg;
				angleY = Mathf.Atan2(2f * ((q.w * q.y) + (q.x * q.z)), 1f - (2f * ((q.x * q.x) + (q.y * q.y)))) * Mathf.Rad2Deg;
				angleZ = Mathf.Atan2(2f * ((q.w * q.z) + (q.x * q.y)), 1f - (2f * ((q.x * q.x) + (q.z * q.z)))) * Mathf.Rad2Deg;
			}
			return new Vector3(Quaternion.NormalizeAngle(angleX), Quaternion.NormalizeAngle(angleY), Quaternion.NormalizeAngle(angleZ));
		}

		private static float NormalizeAngle(float angle)
		{
			angle %= 360f;
			if (angle < 0f)
			{
				angle += 360f;
			}
			return angle;
		}
	}
}
