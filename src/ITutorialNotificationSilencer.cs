/*
 * Service silencing notifications by name, queried per instance or per notification type T, with a
 * clear-all reset.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface ITutorialNotificationSilencer : IService
{
	void SetNotificationSilent(StaticString notificationName, bool silent);

	void ClearSilentNotifications();

	bool IsSilenced(GuiNotification notificationName);

	bool IsSilenced<T>() where T : GuiNotification;
}
