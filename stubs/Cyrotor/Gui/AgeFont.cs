// Stand-in for the framework's GUI font: measures text with a fixed advance per character; nothing is drawn.
using UnityEngine;

public class AgeFont : MonoBehaviour
{
	public const float CharacterAdvance = 7f;

	public float ComputeTextWidth(string text, int size, bool forceCaps, bool includeSpecialCharacters)
	{
		return (text == null) ? 0f : text.Length * AgeFont.CharacterAdvance * (size / 12f);
	}

	public float Ascender(int size)
	{
		return size * 0.8f;
	}
}
