// Stand-in for the framework's GUI: a scroll bar keeps its thumb transform.
public class AgeControlScrollBar : AgeControl
{
	public AgeTransform Thumb { get; set; }
}
