// Stand-in for the framework's GUI animation: Alpha modifier keeps the values set on it.
public class AgeModifierAlpha : AgeModifier
{

	public float StartAlpha { get; set; }

	public float EndAlpha { get; set; }
}
