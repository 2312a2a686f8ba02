/*
 * Puts a pirate-elimination event in the information notification window; binding needs the base
 * binding to succeed and the event to be an EventPirateEmpireEliminated.
 */
using Cyrotor.Unity.Event;

/// <summary>
/// Tells that a pirate empire was eliminated.
/// </summary>
public class NotificationPirateEmpireEliminated : GuiNotification
{
	public NotificationPirateEmpireEliminated()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(this.NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		if (!(gameEvent is EventPirateEmpireEliminated))
		{
			// A mismatched event is logged with both type names, then refused.
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		return true;
	}
}
