// Stand-in for the framework's GUI animation: Color modifier keeps the values set on it.
using UnityEngine;

public class AgeModifierColor : AgeModifier
{

	public Color StartColor { get; set; }

	public Color EndColor { get; set; }
}
