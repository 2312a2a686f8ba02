/*
 * Empire event telling a receiving empire that an attacking major empire razed a minor empire. It
 * also records whether the receiver knew that minor empire.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventMinorEmpireRazed : EmpireEvent
{
    public EventMinorEmpireRazed(Empire receiver, MajorEmpire attacker, MinorEmpire minorEmpire, bool empireWasKnown) : base(receiver)
    {
        this.Attacker = attacker;
        this.MinorEmpire = minorEmpire;
        this.EmpireWasKnown = empireWasKnown;
    }

    public MajorEmpire Attacker { get; private set; }
    public MinorEmpire MinorEmpire { get; private set; }
    public bool EmpireWasKnown { get; private set; }
}
