/// <summary>
/// Modal window for choosing a battle play in detail, opened from the battle setup notification.
/// </summary>
public class AdvancedEncounterPlayModalWindow : GuiModalWindow
{
	public NotificationBattleSetup NotificationBattleSetup { get; set; }
}
