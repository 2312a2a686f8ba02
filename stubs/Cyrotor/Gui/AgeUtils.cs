// Stand-in for the framework's GUI helpers: text, colour and scale utilities computed for real.
using System.Text;
using UnityEngine;

public static class AgeUtils
{
	private static readonly int[] RomanValues = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
	private static readonly string[] RomanSymbols = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

	public static float CurrentUpscaleFactor()
	{
		return 1f;
	}

	public static string ColorToHexaKey(Color color)
	{
		Color32 color32 = color;
		return string.Format("#{0:X2}{1:X2}{2:X2}#", color32.r, color32.g, color32.b);
	}

	public static string ToRoman(int number)
	{
		if (number <= 0)
		{
			return number.ToString();
		}

		StringBuilder builder = new StringBuilder();
		for (int index = 0; index < AgeUtils.RomanValues.Length; index++)
		{
			while (number >= AgeUtils.RomanValues[index])
			{
				builder.Append(AgeUtils.RomanSymbols[index]);
				number -= AgeUtils.RomanValues[index];
			}
		}

		return builder.ToString();
	}

	// Removes the #...# colour and tag markup from a line of text.
	public static void CleanLine(string line, ref StringBuilder result)
	{
		if (result == null)
		{
			result = new StringBuilder();
		}

		result.Length = 0;
		if (string.IsNullOrEmpty(line))
		{
			return;
		}

		bool inTag = false;
		foreach (char character in line)
		{
			if (character == '#')
			{
				inTag = !inTag;
			}
			else if (!inTag)
			{
				result.Append(character);
			}
		}
	}

	public static bool TruncateString(string text, AgePrimitiveLabel label, ref string result, char truncateCharacter = '.')
	{
		float width = (label != null && label.AgeTransform != null) ? label.AgeTransform.Width : 0f;
		return AgeUtils.Truncate(text, string.Empty, label, width, out result, truncateCharacter, label != null && label.ForceCaps);
	}

	public static bool TruncateStringWithSuffix(string text, string suffix, AgePrimitiveLabel label, out string result, char truncateCharacter = '.')
	{
		float width = (label != null && label.AgeTransform != null) ? label.AgeTransform.Width : 0f;
		return AgeUtils.Truncate(text, suffix, label, width, out result, truncateCharacter, label != null && label.ForceCaps);
	}

	public static bool TruncateStringWithSuffix(string text, string suffix, AgePrimitiveLabel label, float width, out string result, char truncateCharacter = '.', bool forceCaps = false)
	{
		return AgeUtils.Truncate(text, suffix, label, width, out result, truncateCharacter, forceCaps);
	}

	private static bool Truncate(string text, string suffix, AgePrimitiveLabel label, float width, out string result, char truncateCharacter, bool forceCaps)
	{
		text = text ?? string.Empty;
		suffix = suffix ?? string.Empty;
		result = text + suffix;
		if (label == null || width <= 0f || label.ComputeTextWidth(result, false, forceCaps) <= width)
		{
			return false;
		}

		string ellipsis = new string(truncateCharacter, 3);
		for (int length = text.Length - 1; length >= 0; length--)
		{
			result = text.Substring(0, length) + ellipsis + suffix;
			if (label.ComputeTextWidth(result, false, forceCaps) <= width)
			{
				break;
			}
		}

		return true;
	}
}
