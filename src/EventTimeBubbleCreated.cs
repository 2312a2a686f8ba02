using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised for the owner of a star system when a time bubble is put on its node.
/// </summary>
public class EventTimeBubbleCreated : EmpireEvent
{
	public EventTimeBubbleCreated(Empire empire, Empire instigator, GameNode gameNode, TimeBubble timeBubble)
		: base(empire, instigator, new object[0])
	{
		this.GameNode = gameNode;
		this.TimeBubble = timeBubble;
	}

	public GameNode GameNode { get; private set; }

	public TimeBubble TimeBubble { get; private set; }
}
