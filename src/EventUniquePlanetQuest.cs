using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

/// <summary>
/// A unique planet of the empire may start its quest.
/// </summary>
public class EventUniquePlanetQuest : EmpireEvent
{
	public EventUniquePlanetQuest(Empire empire) : base(empire)
	{
	}
}
