/// <summary>
/// The galaxy label of one coordination request: sender empire, request type and message; it can
/// be dragged (CoordinationRequestDraggedItem copies what it shows).
/// </summary>
public class CoordinationRequestLabel : GuiBehaviour
{
	public AgePrimitiveImage SenderEmpireImage;

	public AgePrimitiveImage SenderBackgroundImage;

	public AgePrimitiveImage RequestTypeImage;

	public AgeControlTextField TextField;

	public AgeTransform BottomAnchor;

	public string CurrentLayerDescriptor { get; set; }

	public bool Hidden { get; set; }

	public bool CanShowRequestLabel()
	{
		return this.Hidden;
	}

	public void Show(bool fast = false)
	{
		this.Hidden = false;
		this.AgeTransform.Visible = true;
	}

	public void Hide(bool fast = false)
	{
		this.Hidden = true;
		this.AgeTransform.Visible = false;
	}
}
