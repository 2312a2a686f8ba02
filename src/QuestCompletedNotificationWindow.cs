/// <summary>
/// Shows a quest that has ended with its title and description.
/// </summary>
public class QuestCompletedNotificationWindow : SimpleDescriptionNotificationWindow
{
}
