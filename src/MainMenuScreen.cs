/// <summary>
/// The main menu screen; it shows the game version.
/// </summary>
public class MainMenuScreen : GuiScreen
{
	public GameVersionInfoItem GameVersionInfoItem;
}
