// Stand-in for the framework's GUI animation: Sector modifier keeps the values set on it.
public class AgeModifierSector : AgeModifier
{

	public float StartMinRadius { get; set; }

	public float EndMinRadius { get; set; }

	public float StartMaxRadius { get; set; }

	public float EndMaxRadius { get; set; }
}
