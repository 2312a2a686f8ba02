/*
 * Empire type for pirates: it adds an eliminated flag that is saved in data version 2 and later, a
 * power level read on each access from the pirates management service, and a
 * DepartmentOfDevelopment agency on top of the base agencies.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// Saves older than version 2 skip the flag, so PiratesEliminated keeps its current value, false on
/// a new instance.
/// </summary>
[SerializationVersion(2u)]
public class PirateEmpire : BasicEmpire
{
    public PirateEmpire(GameEntityGUID guid, StaticString name, Faction faction, int colorIndex) : base(guid, name, faction, colorIndex)
    {
    }

    protected PirateEmpire()
    {
    }

    public bool PiratesEliminated { get; set; }

    /// <summary>
    /// Not cached; the service is looked up each time the property is read.
    /// </summary>
    public int PowerLevel
    {
        get
        {
            IPiratesManagementService piratesManagementService = Services.GetService<IPiratesManagementService>();
            return piratesManagementService.PowerLevel.PowerLevel;
        }
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        uint version = versionProvider.GetVersionNumber();
        if (version >= 2u)
        {
            this.PiratesEliminated = serializer.SerializeAttribute<bool>("PiratesEliminated", this.PiratesEliminated);
        }
    }

    protected override void CreateAgencies()
    {
        base.CreateAgencies();
        this.AddAgency(new DepartmentOfDevelopment(this));
    }
}
