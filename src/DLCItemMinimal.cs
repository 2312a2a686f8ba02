/// <summary>
/// A downloadable content shown as an icon only, its tooltip telling about it.
/// </summary>
public class DLCItemMinimal : GuiBehaviour
{
	public AgePrimitiveImage Icon;

	public AgeTooltip Tooltip;

	public void Refresh(GuiDLC guiDLC)
	{
		if (this.Icon != null)
		{
			this.Icon.Image = guiDLC.GetImage(Gui.ImageSize.Small);
		}

		if (this.Tooltip != null)
		{
			this.Tooltip.Class = guiDLC.TooltipClass;
			this.Tooltip.Content = guiDLC.Name;
			this.Tooltip.Target = guiDLC;
		}
	}
}
