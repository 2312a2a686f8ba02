/*
 * Declares the service that holds the player empire's GUI notifications and controls which one is
 * shown. It raises PlayerEmpireNotificationsCollectionChanged when that collection changes, and it
 * offers navigation plus show, toggle, dismiss and hide operations.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor.Unity.Framework;

public interface IGuiNotificationService : IService
{
	event CollectionChangeEventHandler PlayerEmpireNotificationsCollectionChanged;

	GuiNotification CurrentGuiNotification { get; }

	bool CanShowNotifications { get; set; }

	/// <summary>
	/// This property is write-only, so callers can pause or resume popping but cannot read the
	/// current state back through this interface.
	/// </summary>
	bool PauseNotificationPopping { set; }

	List<GuiNotification> GetPlayerEmpireGuiNotifications();

	List<GuiNotification> GetPlayerEmpireScanGuiNotifications();

	int GetPlayerEmpireScanGuiNotificationsCount();

	GuiNotification GetNotification<T>();

	bool CanNavigateToNextNotification(GuiNotification fromNotification);

	bool CanNavigateToPreviousNotification(GuiNotification fromNotification);

	void NavigateToNextNotification(GuiNotification fromNotification);

	void NavigateToPreviousNotification(GuiNotification fromNotification);

	void ToggleGuiNotification(GuiNotification guiNotification, bool showNextUnread = false);

	void DismissGuiNotification(GuiNotification guiNotification, bool showNextUnread = false);

	void ShowGuiNotification(GuiNotification guiNotification);

	void HideAllGuiNotifications();

	void DismissAllGuiNotifications();

	void DismissScanNotificationsRelatedToOperation(HackingOperation hackingOperation);

	void ShowNextUnreadGuiNotification();
}
