// Stand-in for the Cyrotor framework: a point on the galaxy plane (X, Y), which is the world's XZ plane.
using System;
using UnityEngine;

namespace Cyrotor.Unity.Framework
{
	public struct GalaxyPosition : IEquatable<GalaxyPosition>
	{
		public static readonly GalaxyPosition Zero = new GalaxyPosition(0f, 0f);

		public float X;

		public float Y;

		public GalaxyPosition(float x, float y)
		{
			this.X = x;
			this.Y = y;
		}

		public GalaxyPosition(Vector3 worldPosition)
		{
			this.X = worldPosition.x;
			this.Y = worldPosition.z;
		}

		public float SquareMagnitude
		{
			get { return (this.X * this.X) + (this.Y * this.Y); }
		}

		public float Magnitude
		{
			get { return (float)Math.Sqrt(this.SquareMagnitude); }
		}

		public GalaxyPosition Normalized
		{
			get
			{
				float magnitude = this.Magnitude;
				return magnitude > 1E-05f ? new GalaxyPosition(this.X / magnitude, this.Y / magnitude) : GalaxyPosition.Zero;
			}
		}

		public static float Distance(GalaxyPosition a, GalaxyPosition b)
		{
			return (a - b).Magnitude;
		}

		public static implicit operator Vector3(GalaxyPosition position)
		{
			return new Vector3(position.X, 0f, position.Y);
		}

		public static implicit operator GalaxyPosition(Vector3 worldPosition)
		{
			return new GalaxyPosition(worldPosition);
		}

		public static implicit operator Vector2(GalaxyPosition position)
		{
			return new Vector2(position.X, position.Y);
		}

		public static GalaxyPosition operator +(GalaxyPosition a, GalaxyPosition b)
		{
			return new GalaxyPosition(a.X + b.X, a.Y + b.Y);
		}

		public static GalaxyPosition operator -(GalaxyPosition a, GalaxyPosition b)
		{
			return new GalaxyPosition(a.X - b.X, a.Y - b.Y);
		}

		public static GalaxyPosition operator -(GalaxyPosition a, Vector3 b)
		{
			return a - (GalaxyPosition)b;
		}

		public static GalaxyPosition operator -(GalaxyPosition a)
		{
			return new GalaxyPosition(-a.X, -a.Y);
		}

		public static GalaxyPosition operator *(GalaxyPosition a, float factor)
		{
			return new GalaxyPosition(a.X * factor, a.Y * factor);
		}

		public static GalaxyPosition operator *(float factor, GalaxyPosition a)
		{
			return new GalaxyPosition(a.X * factor, a.Y * factor);
		}

		public static GalaxyPosition operator /(GalaxyPosition a, float divisor)
		{
			return new GalaxyPosition(a.X / divisor, a.Y / divisor);
		}

		public static bool operator ==(GalaxyPosition a, GalaxyPosition b)
		{
			return a.X == b.X && a.Y == b.Y;
		}

		public static bool operator !=(GalaxyPosition a, GalaxyPosition b)
		{
			return !(a == b);
		}

		public bool Equals(GalaxyPosition other)
		{
			return this == other;
		}

		public override bool Equals(object obj)
		{
			return obj is GalaxyPosition && this == (GalaxyPosition)obj;
		}

		public override int GetHashCode()
		{
			return this.X.GetHashCode() ^ (this.Y.GetHashCode() << 2);
		}

		public override string ToString()
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0}, {1})", this.X, this.Y);
		}
	}
}
