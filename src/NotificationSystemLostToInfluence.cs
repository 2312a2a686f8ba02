using Cyrotor.Unity.Event;
using Cyrotor.Unity.Gui;

/// <summary>
/// Influence-capture notification for a system lost to influence, shown in the information window.
/// Bind only adds a check that the event is an EventSystemLostToInfluence, logging and failing
/// otherwise. Text and data come from the base class.
/// </summary>
public class NotificationSystemLostToInfluence : NotificationOnSystemInfluenceCapture
{
	public NotificationSystemLostToInfluence()
		: base()
	{
		NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(NotificationWindow);
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventSystemLostToInfluence eventSystemLostToInfluence = gameEvent as EventSystemLostToInfluence;
		if (eventSystemLostToInfluence == null)
		{
			global::Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", new object[2]
			{
				((object)this).GetType().ToString(),
				((object)gameEvent).GetType().ToString()
			});
			return false;
		}
		return true;
	}
}
