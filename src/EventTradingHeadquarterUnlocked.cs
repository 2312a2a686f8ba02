using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised for an empire that may now found a trading company headquarters.
/// </summary>
public class EventTradingHeadquarterUnlocked : EmpireEvent
{
	public EventTradingHeadquarterUnlocked(Empire empire)
		: base(empire)
	{
	}
}
