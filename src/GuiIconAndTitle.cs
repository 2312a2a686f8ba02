/// <summary>
/// A widget made of an icon, a title and a tooltip, bound to what it shows through an optional
/// value controller.
/// </summary>
public class GuiIconAndTitle : GuiBehaviour
{
	public AgePrimitiveImage Icon;

	public AgePrimitiveLabel Title;

	public AgeTooltip Tooltip;

	public GuiValueController ValueController { get; private set; }

	public virtual void Bind(GuiValueController valueController = null)
	{
		this.ValueController = valueController;
	}

	public virtual void Unbind()
	{
		this.ValueController = null;
	}
}
