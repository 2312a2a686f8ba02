// Stand-in for Corale.Colore, the keyboard-lighting SDK: Color, an RGB colour for the lighting devices (no device is lit).
namespace Corale.Colore.Core
{
	using System;

	public struct Color
	{
		private readonly byte red;
		private readonly byte green;
		private readonly byte blue;

		public Color(byte red, byte green, byte blue)
		{
			this.red = red;
			this.green = green;
			this.blue = blue;
		}

		public Color(double red, double green, double blue)
			: this(Color.ToByte(red), Color.ToByte(green), Color.ToByte(blue))
		{
		}

		public byte Red
		{
			get
			{
				return this.red;
			}
		}

		public byte Green
		{
			get
			{
				return this.green;
			}
		}

		public byte Blue
		{
			get
			{
				return this.blue;
			}
		}

		private static byte ToByte(double value)
		{
			return (byte)Math.Round(Math.Max(0.0, Math.Min(1.0, value)) * 255.0);
		}
	}
}
