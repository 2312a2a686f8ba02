// Stand-in for the framework's GUI animation: Arc modifier keeps the values set on it.
public class AgeModifierArc : AgeModifier
{

	public bool AnimateRadius { get; set; }

	public bool AnimateThickness { get; set; }

	public float StartRadius { get; set; }

	public float EndRadius { get; set; }

	public float StartThickness { get; set; }

	public float EndThickness { get; set; }
}
