/*
 * Service holding active tutorial keys with add, remove and clear operations and a change event.
 * It can also force an auto popup for a notification.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Framework;

public interface ITutorialManagementService : IService
{
	event EventHandler KeyCollectionUpdated;

	StaticString[] ActiveKeys { get; }

	void AddKey(StaticString key);

	bool RemoveKey(StaticString key);

	void ClearKey(StaticString key);

	bool ForceAutoPopup(GuiNotification notification);
}
