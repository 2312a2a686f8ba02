// Stand-in for the framework's GUI animation: Position modifier keeps the values set on it.
public class AgeModifierPosition : AgeModifier
{

	public bool AnimateX { get; set; }

	public bool AnimateY { get; set; }

	public bool AnimateWidth { get; set; }

	public bool AnimateHeight { get; set; }

	public float StartX { get; set; }

	public float EndX { get; set; }

	public float StartY { get; set; }

	public float EndY { get; set; }

	public float StartWidth { get; set; }

	public float EndWidth { get; set; }

	public float StartHeight { get; set; }

	public float EndHeight { get; set; }
}
