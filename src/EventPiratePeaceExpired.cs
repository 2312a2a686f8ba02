/*
 * Empire event that carries nothing beyond the empire; its argument array is empty.
 */
using Cyrotor.Unity.Event;

public class EventPiratePeaceExpired : EmpireEvent
{
	public EventPiratePeaceExpired(Empire empire) : base(empire, new object[0])
	{
	}
}
