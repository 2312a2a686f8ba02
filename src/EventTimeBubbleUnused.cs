using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised for an empire that has a time bubble left to use.
/// </summary>
public class EventTimeBubbleUnused : EmpireEvent
{
	public EventTimeBubbleUnused(Empire empire)
		: base(empire)
	{
	}
}
