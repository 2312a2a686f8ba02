using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised when a time bubble runs out.
/// </summary>
public class EventTimeBubbleExpired : EmpireEvent
{
	public EventTimeBubbleExpired(Empire empire, Empire instigator, GameNode gameNode, TimeBubble timeBubble)
		: base(empire, instigator, new object[0])
	{
		this.GameNode = gameNode;
		this.TimeBubble = timeBubble;
	}

	public GameNode GameNode { get; private set; }

	public TimeBubble TimeBubble { get; private set; }
}
