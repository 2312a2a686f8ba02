/*
 * Empire event reporting a change in a minor empire's influence state relative to the receiving
 * empire.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class EventMinorEmpireUnderInfluence : EmpireEvent
{
    public EventMinorEmpireUnderInfluence(Empire empire, MinorEmpire minorEmpire, bool isUnderInfluence) : base(empire)
    {
        this.MinorEmpire = minorEmpire;
        // One event type covers both directions; true means it entered influence and false means
        // it left.
        this.IsUnderInfluence = isUnderInfluence;
    }

    public MinorEmpire MinorEmpire { get; private set; }
    public bool IsUnderInfluence { get; private set; }
}
