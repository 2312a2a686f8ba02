// The game's empire screen, with tabs.
public class EmpireScreen : GuiScreen
{
	public enum TabName
	{
		SystemsList
	}

	public EmpireScreen.TabName CurrentTabName { get; set; }
}
