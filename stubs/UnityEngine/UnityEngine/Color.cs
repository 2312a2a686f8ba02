// Stand-in for the Unity engine: Color, an RGBA float colour computed for real.
namespace UnityEngine
{
	using System;

	/// <summary>
	/// RGBA float colour with preset colours, a channel indexer that throws outside 0 to 3, clamped
	/// and unclamped lerp, HSV conversion and per-channel arithmetic. For example, RGBToHSV of (1,
	/// 0.5, 0) gives V 1, S 1 and hue 0.5 / 6, about 0.083. The == operator here compares the four
	/// floats exactly, while Unity's == treats colours whose difference is tiny as equal.
	/// </summary>
	[Serializable]
	public struct Color : IEquatable<Color>
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public Color(float r, float g, float b)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = 1f;
		}

		public static Color white
		{
			get
			{
				return new Color(1f, 1f, 1f, 1f);
			}
		}

		public static Color black
		{
			get
			{
				return new Color(0f, 0f, 0f, 1f);
			}
		}

		public static Color clear
		{
			get
			{
				return new Color(0f, 0f, 0f, 0f);
			}
		}

		public static Color red
		{
			get
			{
				return new Color(1f, 0f, 0f, 1f);
			}
		}

		public static Color green
		{
			get
			{
				return new Color(0f, 1f, 0f, 1f);
			}
		}

		public static Color blue
		{
			get
			{
				return new Color(0f, 0f, 1f, 1f);
			}
		}

		public static Color yellow
		{
			get
			{
				return new Color(1f, 0.921568632f, 0.0156862754f, 1f);
			}
		}

		public static Color cyan
		{
			get
			{
				return new Color(0f, 1f, 1f, 1f);
			}
		}

		public static Color magenta
		{
			get
			{
				return new Color(1f, 0f, 1f, 1f);
			}
		}

		public static Color grey
		{
			get
			{
				return new Color(0.5f, 0.5f, 0.5f, 1f);
			}
		}

		public static Color gray
		{
			get
			{
				return new Color(0.5f, 0.5f, 0.5f, 1f);
			}
		}

		public float this[int index]
		{
			get
			{
				switch (index)
				{
				case 0:
					return this.r;
				case 1:
					return this.g;
				case 2:
					return this.b;
				case 3:
					return this.a;
				default:
					throw new IndexOutOfRangeException("Invalid Color index.");
				}
			}
			set
			{
				switch (index)
				{
				case 0:
					this.r = value;
					break;
				case 1:
					this.g = value;
					break;
				case 2:
					this.b = value;
					break;
				case 3:
					this.a = value;
					break;
				default:
					throw new IndexOutOfRangeException("Invalid Color index.");
				}
			}
		}

		public float grayscale
		{
			get
			{
				return (0.299f * this.r) + (0.587f * this.g) + (0.114f * this.b);
			}
		}

		public float maxColorComponent
		{
			get
			{
				return Mathf.Max(Mathf.Max(this.r, this.g), this.b);
			}
		}

		public static Color Lerp(Color a, Color b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(a.r + ((b.r - a.r) * t), a.g + ((b.g - a.g) * t), a.b + ((b.b - a.b) * t), a.a + ((b.a - a.a) * t));
		}

		public static Color LerpUnclamped(Color a, Color b, float t)
		{
			return new Color(a.r + ((b.r - a.r) * t), a.g + ((b.g - a.g) * t), a.b + ((b.b - a.b) * t), a.a + ((b.a - a.a) * t));
		}

		public static void RGBToHSV(Color rgbColor, out float H, out float S, out float V)
		{
			float max = rgbColor.maxColorComponent;
			float min = Mathf.Min(Mathf.Min(rgbColor.r, rgbColor.g), rgbColor.b);
			float delta = max - min;
			V = max;
			S = (max > 0f) ? (delta / max) : 0f;
			if (delta <= 0f)
			{
				H = 0f;
				return;
			}
			float hue;
			if (max == rgbColor.r)
			{
				hue = (rgbColor.g - rgbColor.b) / delta;
			}
			else if (max == rgbColor.g)
			{
				hue = 2f + ((rgbColor.b - rgbColor.r) / delta);
			}
			else
			{
				hue = 4f + ((rgbColor.r - rgbColor.g) / delta);
			}
			hue /= 6f;
			if (hue < 0f)
			{
				hue += 1f;
			}
			H = hue;
		}

		public static Color HSVToRGB(float H, float S, float V)
		{
			if (S <= 0f)
			{
				return new Color(V, V, V, 1f);
			}
			float sector = Mathf.Repeat(H, 1f) * 6f;
			int index = Mathf.FloorToInt(sector) % 6;
			float fraction = sector - Mathf.Floor(sector);
			float p = V * (1f - S);
			float q = V * (1f - (S * fraction));
			float t = V * (1f - (S * (1f - fraction)));
			switch (index)
			{
			case 0:
				return new Color(V, t, p, 1f);
			case 1:
				return new Color(q, V, p, 1f);
			case 2:
				return new Color(p, V, t, 1f);
			case 3:
				return new Color(p, q, V, 1f);
			case 4:
				return new Color(t, p, V, 1f);
			default:
				return new Color(V, p, q, 1f);
			}
		}

		public static Color operator +(Color a, Color b)
		{
			return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
		}

		public static Color operator -(Color a, Color b)
		{
			return new Color(a.r - b.r, a.g - b.g, a.b - b.b, a.a - b.a);
		}

		public static Color operator *(Color a, Color b)
		{
			return new Color(a.r * b.r, a.g * b.g, a.b * b.b, a.a * b.a);
		}

		public static Color operator *(Color a, float b)
		{
			return new Color(a.r * b, a.g * b, a.b * b, a.a * b);
		}

		public static Color operator *(float b, Color a)
		{
			return new Color(a.r * b, a.g * b, a.b * b, a.a * b);
		}

		public static Color operator /(Color a, float b)
		{
			return new Color(a.r / b, a.g / b, a.b / b, a.a / b);
		}

		public static bool operator ==(Color lhs, Color rhs)
		{
			return lhs.r == rhs.r && lhs.g == rhs.g && lhs.b == rhs.b && lhs.a == rhs.a;
		}

		public static bool operator !=(Color lhs, Color rhs)
		{
			return !(lhs == rhs);
		}

		public override bool Equals(object other)
		{
			return other is Color && this.Equals((Color)other);
		}

		public bool Equals(Color other)
		{
			return this.r.Equals(other.r) && this.g.Equals(other.g) && this.b.Equals(other.b) && this.a.Equals(other.a);
		}

		public override int GetHashCode()
		{
			return this.r.GetHashCode() ^ (this.g.GetHashCode() << 2) ^ (this.b.GetHashCode() >> 2) ^ (this.a.GetHashCode() >> 1);
		}

		public override string ToString()
		{
			return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", this.r, this.g, this.b, this.a);
		}
	}
}
