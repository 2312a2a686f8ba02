/*
 * Builds an empire that registers eight departments on top of the agencies its base class creates:
 * defense, foreign affairs, industry, labour, interior, treasury, transportation and education.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;

public class BasicEmpire : Empire
{
    #region Constructors
    public BasicEmpire(GameEntityGUID guid, StaticString name, Faction faction, int colorIndex)
        : base(guid, name, faction, colorIndex)
    {
    }

    protected BasicEmpire()
    {
    }
    #endregion

    #region Methods
    protected override void CreateAgencies()
    {
        // The base set is created first, and the departments are then added in the order listed.
        base.CreateAgencies();
        this.AddAgency(new DepartmentOfDefense(this));
        this.AddAgency(new DepartmentOfForeignAffairs(this));
        this.AddAgency(new DepartmentOfIndustry(this));
        this.AddAgency(new DepartmentOfLabour(this));
        this.AddAgency(new DepartmentOfTheInterior(this));
        this.AddAgency(new DepartmentOfTheTreasury(this));
        this.AddAgency(new DepartmentOfTransportation(this));
        this.AddAgency(new DepartmentOfEducation(this));
    }
    #endregion
}
