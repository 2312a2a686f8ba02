/*
 * Carries a change of diplomatic state between the event's empire and OtherEmpire: the new and
 * previous state names, the initiating empire and a NotifyGUI flag. The constructor fixes all of
 * them, since every setter is private.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventDiplomaticRelationChange : EmpireEvent
{
  public EventDiplomaticRelationChange(Empire empire, Empire otherEmpire, Cyrotor.StaticString newStateName, Cyrotor.StaticString previousStateName, bool notifyGUI, Empire initiator) : base(empire, new object[0])
  {
    this.OtherEmpire = otherEmpire;
    this.NewStateName = newStateName;
    this.PreviousStateName = previousStateName;
    this.NotifyGUI = notifyGUI;
    this.InitiatorEmpire = initiator;
  }

  public Empire OtherEmpire { get; private set; }

  public Empire InitiatorEmpire { get; private set; }

  public Cyrotor.StaticString NewStateName { get; private set; }

  public Cyrotor.StaticString PreviousStateName { get; private set; }

  public bool NotifyGUI { get; private set; }
}
