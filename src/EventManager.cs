/*
 * Game-level EventManager that derives from the framework one and has only an empty constructor.
 */
using Cyrotor.Unity.Event;

public class EventManager : Cyrotor.Unity.Event.EventManager
{
	public EventManager() { }
}
