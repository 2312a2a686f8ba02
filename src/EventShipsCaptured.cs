using Cyrotor.Unity.Event;

/// <summary>
/// An empire's ships were captured by another empire in a battle.
/// </summary>
public class EventShipsCaptured : EmpireEvent
{
	public EventShipsCaptured(Empire empire, Empire instigator) : base(empire, instigator, null)
	{
	}
}
