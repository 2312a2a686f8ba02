// Stand-in for the framework's GUI: lines a button's size up with its text.
public class GuiButtonAligner : GuiBehaviour
{
	public AgePrimitiveLabel ButtonText;

	public void Align()
	{
		if (this.ButtonText != null && this.ButtonText.AgeTransform != null)
		{
			this.AgeTransform.Width = this.ButtonText.ComputeTextWidth(this.ButtonText.Text) + this.ButtonText.AgeTransform.PixelMarginLeft + this.ButtonText.AgeTransform.PixelMarginRight;
		}
	}
}
