using Cyrotor.Unity.Game;

/// <summary>
/// A system's construction queue has run out.
/// </summary>
public class EventConstructionQueueEmpty : EventOnColonizedStarSystem
{
	public EventConstructionQueueEmpty(Empire empire, ColonizedStarSystem colonizedStarSystem) : base(empire, colonizedStarSystem)
	{
	}
}
