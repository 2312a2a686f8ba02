// The game's economy screen, with tabs.
public class EconomyScreen : GuiScreen
{
	public enum TabName
	{
		Economy
	}

	public EconomyScreen.TabName CurrentTabName { get; set; }
}
