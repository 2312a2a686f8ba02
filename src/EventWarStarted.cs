using Cyrotor.Unity.Event;

/// <summary>
/// A war started.
/// </summary>
public class EventWarStarted : GameEvent
{
	public EventWarStarted(WarInstance warInstance)
	{
		this.WarInstance = warInstance;
	}

	public WarInstance WarInstance { get; private set; }
}
