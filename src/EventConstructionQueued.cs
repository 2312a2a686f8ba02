using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

/// <summary>
/// The empire queued a construction.
/// </summary>
public class EventConstructionQueued : EmpireEvent
{
	public EventConstructionQueued(Empire empire) : base(empire)
	{
	}
}
