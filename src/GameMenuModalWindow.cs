/// <summary>
/// The in-game menu (save, load, options, quit) opened from the end-turn window.
/// </summary>
public class GameMenuModalWindow : GuiModalWindow
{
}
