/*
 * Lists the systems that lost roots connectivity. Bind rejects events with no system IDs and
 * otherwise keeps the event's list of system GUIDs, which is saved as elements named "SystemID".
 */
using System.Collections.Generic;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

public class NotificationLostRootsConnectivity : GuiNotification
{
	public List<GameEntityGUID> SystemIDs
	{
		get;
		private set;
	}

	public NotificationLostRootsConnectivity()
	{
		NotificationWindow = Gui.GuiService.GetWindow<LostRootsConnectivityNotificationWindow>(true);
		Gui.AssertNotNull(NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventLostRootsConnectivity eventLostRootsConnectivity = gameEvent as EventLostRootsConnectivity;
		if (eventLostRootsConnectivity == null)
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		// An empty list rejects the event, so Bind never accepts a notification with no systems.
		if (eventLostRootsConnectivity.SystemIDs.Count == 0)
		{
			return false;
		}
		SystemIDs = eventLostRootsConnectivity.SystemIDs;
		return true;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		SystemIDs = serializer.SerializeElement("SystemIDs", SystemIDs, "SystemID");
	}
}
