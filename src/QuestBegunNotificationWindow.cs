/// <summary>
/// Shows a quest that has begun with its title and description.
/// </summary>
public class QuestBegunNotificationWindow : SimpleDescriptionNotificationWindow
{
}
