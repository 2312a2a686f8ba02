/*
 * Empire event telling a receiving empire that a minor empire died. It records the major empire
 * that owned it and whether the receiver knew that empire.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventMinorEmpireDead : EmpireEvent
{
    public EventMinorEmpireDead(Empire receiver,MajorEmpire ownerEmpire, MinorEmpire deadEmpire, bool empireWasKnown) : base(receiver)
    {
        this.OwnerEmpire = ownerEmpire;
        this.DeadEmpire = deadEmpire;
        this.EmpireWasKnown = empireWasKnown;
    }

    public MajorEmpire OwnerEmpire { get; private set; }
    public MinorEmpire DeadEmpire { get; private set; }
    public bool EmpireWasKnown { get; private set; }
}
