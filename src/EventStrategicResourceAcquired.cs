using Cyrotor;
using Cyrotor.Unity.Event;

/// <summary>
/// Raised for an empire that got a strategic resource for the first time.
/// </summary>
public class EventStrategicResourceAcquired : EmpireEvent
{
	public EventStrategicResourceAcquired(Empire empire, StaticString resourceName)
		: base(empire)
	{
		this.ResourceName = resourceName;
	}

	public StaticString ResourceName { get; private set; }
}
