/*
 * Carries the star system node an empire discovered and that node's exploration state before the
 * discovery, so handlers can tell what changed.
 */
using Cyrotor.Unity.Event;

/// <summary>
/// An empire discovered a star system node.
/// </summary>
public class EventStarSystemNodeDiscovered : EmpireEvent
{
	public EventStarSystemNodeDiscovered(Empire empire, StarSystemNode starSystemNode, EntityExploration.State previousState) : base(empire)
	{
		this.StarSystemNode = starSystemNode;
		this.PreviousState = previousState;
	}

	public StarSystemNode StarSystemNode { get; private set; }

	public EntityExploration.State PreviousState { get; private set; }
}
