// Stand-in for the framework's FloatExtensions: number formatting and rounding helpers.
using System;
using System.Globalization;

namespace Cyrotor.Extensions
{
	public static class FloatExtensions
	{
		// raw: the plain number, as against a grouped one (1,234); colorize is drawn by the GUI, not here.
		public static string ToString(this float value, int decimals, bool raw = false, bool signed = false, bool colorize = false)
		{
			decimals = Math.Max(0, decimals);
			double rounded = Math.Round((double)value, decimals, MidpointRounding.AwayFromZero);
			string text = rounded.ToString((raw ? "F" : "N") + decimals, CultureInfo.InvariantCulture);
			if (signed && rounded > 0d)
			{
				text = "+" + text;
			}

			return text;
		}

		public static float Round(this float value)
		{
			return (float)Math.Round((double)value, MidpointRounding.AwayFromZero);
		}

		public static int ToInt(this float value)
		{
			return (int)Math.Round((double)value, MidpointRounding.AwayFromZero);
		}

		public static float FloorTowardZero(this float value)
		{
			return (float)Math.Truncate((double)value);
		}
	}
}
