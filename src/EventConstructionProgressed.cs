using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

/// <summary>
/// A construction of the empire went forward.
/// </summary>
public class EventConstructionProgressed : EmpireEvent
{
	public EventConstructionProgressed(Empire empire) : base(empire)
	{
	}
}
