using Cyrotor.Unity.Event;

/// <summary>
/// The empire's alliance is close to winning.
/// </summary>
public class EventAllianceVictoryImminent : EmpireEvent
{
	public EventAllianceVictoryImminent(Empire empire) : base(empire)
	{
	}
}
