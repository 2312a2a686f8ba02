// Stand-in for the framework's GUI: a scroll bar keeps its thumb transform, which is dragged.
public class AgeControlScrollBar : AgeControl
{
	private AgeTransform thumb;

	public AgeTransform Thumb
	{
		get
		{
			if (this.thumb == null)
			{
				UnityEngine.GameObject gameObject = new UnityEngine.GameObject("Thumb");
				gameObject.transform.parent = this.transform;
				this.thumb = gameObject.AddComponent<AgeTransform>();
				gameObject.AddComponent<AgeControlDragArea>();
			}

			return this.thumb;
		}
		set
		{
			this.thumb = value;
		}
	}
}
