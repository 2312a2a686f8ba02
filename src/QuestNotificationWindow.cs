/// <summary>
/// Base for the notification windows that show a quest; the quest comes from the shown quest
/// notification.
/// </summary>
public class QuestNotificationWindow : NotificationWindow
{
	public GuiQuest GuiQuest
	{
		get
		{
			NotificationQuest notificationQuest = this.GuiNotification as NotificationQuest;
			return (notificationQuest != null) ? notificationQuest.GuiQuest : null;
		}
	}
}
