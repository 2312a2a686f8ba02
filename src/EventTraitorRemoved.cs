using Cyrotor.Unity.Event;

/// <summary>
/// Traitor populations of an empire were removed from a system of another empire, the instigator.
/// </summary>
public class EventTraitorRemoved : EmpireEvent
{
	public EventTraitorRemoved(Empire empire, Empire instigator, GameNode gameNode, int count) : base(empire, instigator, null)
	{
		this.GameNode = gameNode;
		this.Count = count;
	}

	public GameNode GameNode { get; private set; }

	public int Count { get; private set; }
}
