/// <summary>
/// One star system of the system selection window: its name, and why it can't be picked when its
/// line is disabled.
/// </summary>
public class SystemSelectionLine : GuiBehaviour
{
	public AgePrimitiveLabel SystemName;

	public AgeTooltip Tooltip;

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public void Bind(ColonizedStarSystem colonizedStarSystem, bool valid, string failureDescription)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
		this.SystemName.Text = colonizedStarSystem.LocalizedName;
		this.AgeTransform.Enable = valid;
		this.Tooltip.Content = valid ? colonizedStarSystem.LocalizedName : failureDescription;
	}
}
