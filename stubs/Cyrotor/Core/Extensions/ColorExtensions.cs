// Stand-in for the framework's color extensions: the hexadecimal color key that rich text uses.
using UnityEngine;

namespace Cyrotor.Extensions
{
	public static class ColorExtensions
	{
		public static string ToAgeHexaKey(this Color color, bool withAlpha)
		{
			int red = Mathf.RoundToInt(Mathf.Clamp01(color.r) * 255f);
			int green = Mathf.RoundToInt(Mathf.Clamp01(color.g) * 255f);
			int blue = Mathf.RoundToInt(Mathf.Clamp01(color.b) * 255f);
			string key = "#" + red.ToString("X2") + green.ToString("X2") + blue.ToString("X2");
			if (withAlpha)
			{
				key += Mathf.RoundToInt(Mathf.Clamp01(color.a) * 255f).ToString("X2");
			}

			return key + "#";
		}
	}
}
