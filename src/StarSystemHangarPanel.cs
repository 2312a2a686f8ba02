/// <summary>
/// The hangar of a star system; the handler (the star system screen) answers what is done with
/// the garrisons shown.
/// </summary>
public class StarSystemHangarPanel : GuiPanel
{
	public AgeControlButton ExpandButton;

	public IGuiGarrisonsHandler GuiGarrisonsHandler { get; set; }
}
