using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised for an empire that revealed a star system node.
/// </summary>
public class EventStarSystemNodeRevealed : EmpireEvent
{
	public EventStarSystemNodeRevealed(Empire empire, StarSystemNode starSystemNode)
		: base(empire)
	{
		this.StarSystemNode = starSystemNode;
	}

	public StarSystemNode StarSystemNode { get; private set; }
}
