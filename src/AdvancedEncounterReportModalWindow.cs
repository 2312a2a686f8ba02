/// <summary>
/// Modal window with the detailed report of a battle, opened from the battle report notification.
/// </summary>
public class AdvancedEncounterReportModalWindow : GuiModalWindow
{
	public NotificationBattleReport NotificationBattleReport { get; set; }
}
