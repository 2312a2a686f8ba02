/*
 * Resource event naming a luxury resource, with no state of its own.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventLuxuryDiscovered : EventOnResource
{
	public EventLuxuryDiscovered(Empire empire, StaticString resourceName) : base(empire, resourceName) { }
}
