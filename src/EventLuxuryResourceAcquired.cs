/*
 * Resource event that forwards the empire and resource name and adds nothing else.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventLuxuryResourceAcquired : EventOnResource
{
	public EventLuxuryResourceAcquired(Empire empire, StaticString resourceName) : base(empire, resourceName) { }
}
