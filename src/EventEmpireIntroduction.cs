/*
 * Marker event for an empire, with no payload of its own.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventEmpireIntroduction : EmpireEvent
{
  public EventEmpireIntroduction(Empire empire) : base(empire, new object[0]) { }
}
