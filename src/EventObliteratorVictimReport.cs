/*
 * Damage report event for an obliterator strike from a victim's side. It derives its totals from
 * the victim report's collections.
 */
using System.Linq;
using Cyrotor.Unity.Game;

public class EventObliteratorVictimReport : EventDamageReport
{
    public EventObliteratorVictimReport(Empire empire, Empire instigator, ObliteratorVictimReport obliteratorVictimReport) : base(empire, instigator, obliteratorVictimReport)
    {
    }

    public ulong GameNodeGuid
    {
        get
        {
            return this.DamageReport.GameNode.GUID;
        }
    }

    /// <summary>
    /// Counts entries in DamagedShips, so damaged and destroyed ships are not told apart.
    /// </summary>
    public int DamagedOrDestroyedCommandPoints
    {
        get
        {
            return (this.DamageReport as ObliteratorVictimReport).DamagedShips.Count;
        }
    }

    public int DestroyedImprovements
    {
        get
        {
            return (this.DamageReport as ObliteratorVictimReport).DestroyedImprovements.Count;
        }
    }

    /// <summary>
    /// Sums the per-entry kill counts, so entries of 3 and 2 give 5, and an empty collection gives
    /// 0.
    /// </summary>
    public int KilledPopulations
    {
        get
        {
            return (this.DamageReport as ObliteratorVictimReport).KilledPopulations.Values.Sum();
        }
    }
}
