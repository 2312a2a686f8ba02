/*
 * Marker event carrying nothing but the empire it concerns.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventFactionSwitched : EmpireEvent
{
  public EventFactionSwitched(Empire empire) : base(empire, new object[0])
  {
  }
}
