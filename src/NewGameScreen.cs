// The game's screen to set up a new game; it works on the session being set up.
using Cyrotor.Unity.Session;

public class NewGameScreen : GuiScreen
{
	public Session Session { get; set; }
}
