using Cyrotor.Unity.Event;

/// <summary>
/// Base for the notifications about a system captured by influence.
/// </summary>
public abstract class NotificationOnSystemInfluenceCapture : NotificationOnGameNode
{
	protected NotificationOnSystemInfluenceCapture()
	{
	}

	public override bool Bind(GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		if (!(gameEvent is EventOnSystemInfluenceCapture))
		{
			Gui.LogError("Cannot bind a '{0}' to an event of type '{1}'", this.GetType().ToString(), gameEvent.GetType().ToString());
			return false;
		}
		return true;
	}
}
