/// <summary>
/// The window showing the empire's deck of battle plays, opened from the play deck notifications.
/// </summary>
public class PlayCardDeckModalWindow : GuiModalWindow
{
}
