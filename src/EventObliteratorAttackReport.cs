/*
 * Damage report event for an obliterator strike from the attacker's side. It keeps the per-victim
 * reports and exposes the attack totals.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Game;

public class EventObliteratorAttackReport : EventDamageReport
{
    /// <summary>
    /// The victim dictionary is stored by reference, not copied.
    /// </summary>
    public EventObliteratorAttackReport(Empire empire, Empire instigator, ObliteratorAttackReport obliteratorAttackReport, Dictionary<int, ObliteratorVictimReport> victimReports) : base(empire, instigator, obliteratorAttackReport)
    {
        this.VictimReports = victimReports;
    }

    public Dictionary<int, ObliteratorVictimReport> VictimReports { get; private set; }

    /// <summary>
    /// Read through the node of the stored report, so it reflects that node's GUID at read time.
    /// </summary>
    public ulong GameNodeGuid
    {
        get
        {
            return this.DamageReport.GameNode.GUID;
        }
    }

    /// <summary>
    /// Each count property downcasts DamageReport with as on every read. A report of any other type
    /// would make the member access throw a NullReferenceException. The values come straight from
    /// the report and are not recounted here.
    /// </summary>
    public int DestroyedCommandPoints
    {
        get
        {
            return (this.DamageReport as ObliteratorAttackReport).DestroyedCommandPoints;
        }
    }

    public int DamagedCommandPoints
    {
        get
        {
            return (this.DamageReport as ObliteratorAttackReport).DamagedCommandPoints;
        }
    }

    public int DestroyedImprovements
    {
        get
        {
            return (this.DamageReport as ObliteratorAttackReport).DestroyedImprovements;
        }
    }

    public int KilledPopulations
    {
        get
        {
            return (this.DamageReport as ObliteratorAttackReport).KilledPopulations;
        }
    }
}
