// Stand-in for the framework's GUI: a scroll view keeps the state set on it.
public class AgeControlScrollView : AgeControl
{

	public AgeTransform Viewport { get; set; }

	public AgeTransform VirtualArea { get; set; }

	public AgeControlScrollBar VerticalScrollBar { get; set; }

	public float ScrollPosition { get; set; }

	public void OnPositionRecomputed()
	{
	}

	public void ResetUp()
	{
		this.ScrollPosition = 0f;
	}

	public void ResetDown()
	{
		this.ScrollPosition = 1f;
	}
}
