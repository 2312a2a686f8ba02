// Stand-in for the framework's FloatExtensions: number formatting and rounding helpers.
using System;
using System.Globalization;

namespace Cyrotor.Extensions
{
	public static class FloatExtensions
	{
		public static string ToString(this float value, int decimals, bool percent = false, bool signed = false)
		{
			if (percent)
			{
				value *= 100f;
			}

			decimals = Math.Max(0, decimals);
			double rounded = Math.Round((double)value, decimals, MidpointRounding.AwayFromZero);
			string text = rounded.ToString("F" + decimals, CultureInfo.InvariantCulture);
			if (signed && rounded > 0d)
			{
				text = "+" + text;
			}

			if (percent)
			{
				text += "%";
			}

			return text;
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
