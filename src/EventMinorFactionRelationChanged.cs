/*
 * Empire event raised for a major empire when its relation with a minor empire changes. The
 * current relation is looked up on demand.
 */
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventMinorFactionRelationChanged : EmpireEvent
{
    public EventMinorFactionRelationChanged(MajorEmpire majorEmpire, MinorEmpire minorEmpire) : base(majorEmpire)
    {
        this.OtherEmpire = minorEmpire;
    }

    public MinorEmpire OtherEmpire { get; private set; }

    /// <summary>
    /// The relation is read from the minor empire's foreign affairs department at call time, not
    /// captured when the event is created. The as casts give null for a non-minor relation.
    /// </summary>
    public MinorDiplomaticRelation GetDiplomaticRelation()
    {
        DepartmentOfForeignAffairs agency = OtherEmpire.GetAgency<DepartmentOfForeignAffairs>();
        return agency.GetDiplomaticRelation(base.Empire as Empire) as MinorDiplomaticRelation;
    }
}
