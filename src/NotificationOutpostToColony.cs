using Cyrotor.Unity.Event;

/// <summary>
/// Tells that an outpost became a colony, shown on the system's node in its own window. Only
/// accepts EventOutpostTurnedToColony.
/// </summary>
public class NotificationOutpostToColony : NotificationOnGameNode
{
	public NotificationOutpostToColony()
	{
		base.NotificationWindow = Gui.GuiService.GetWindow<OutpostToColonyNotificationWindow>(true);
		Gui.AssertNotNull(base.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		if (!(gameEvent is EventOutpostTurnedToColony))
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[]
			{
				base.GetType().ToString(),
				gameEvent.GetType().ToString()
			});
			return false;
		}
		return true;
	}
}
