/*
 * Empire event with no data, where the null is cast to object[] to pick that base overload.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventLowEmpireManpower : EmpireEvent
{
	public EventLowEmpireManpower(Cyrotor.Unity.Game.Empire empire) : base(empire, (object[])null) { }
}
