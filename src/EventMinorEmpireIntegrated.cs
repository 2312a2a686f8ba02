/*
 * Empire event telling an owning empire that it integrated a minor empire.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;


public class EventMinorEmpireIntegrated : EmpireEvent
{
    public EventMinorEmpireIntegrated(Empire owner, MinorEmpire integrated)
        : base(owner)
    {
        this.IntegratedMinorEmpire = integrated;
    }

    public MinorEmpire IntegratedMinorEmpire { get; private set; }
}
