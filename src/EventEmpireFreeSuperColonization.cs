/*
 * Marker event that carries nothing beyond the empire it concerns.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventEmpireFreeSuperColonization : EmpireEvent
{
  public EventEmpireFreeSuperColonization(Empire empire) : base(empire, new object[0])
  {
  }
}
