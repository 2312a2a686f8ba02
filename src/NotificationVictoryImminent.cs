/*
 * Puts a victory-imminent warning in the information notification window. Bind accepts only an
 * EventEmpireVictoryImminent once the base binding succeeds, and logs an error and returns false
 * for any other event.
 */
using Cyrotor.Unity.Event;

/// <summary>
/// Warns that an empire is close to winning.
/// </summary>
public class NotificationVictoryImminent : GuiNotification
{
	public NotificationVictoryImminent()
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
		if (!(gameEvent is EventEmpireVictoryImminent))
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		return true;
	}
}
