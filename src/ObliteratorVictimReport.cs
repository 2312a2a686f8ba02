/*
 * Collects what an obliterator strike did to one star system: ship entries, definitions of
 * destroyed improvements, and a count of killed population per affinity. Every ship entry adds one
 * to its ShipDesign usage count, and Release removes each of those counts before emptying all
 * three collections. IsEmpty is true only when all three are empty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class ObliteratorVictimReport : ObliteratorReport
{
    public ObliteratorVictimReport(StarSystemNode starSystemNode, ObliterationDefense defense) : base(starSystemNode, defense) {}

    /// <summary>
    /// The wrapper is created once and cached; it is a view over the list, so entries added later
    /// still show through it.
    /// </summary>
    public ReadOnlyCollection<StarSystemImprovementDefinition> DestroyedImprovements
    {
        get
        {
            if (this.readOnlyDestroyedImprovements == null)
                this.readOnlyDestroyedImprovements = this.destroyedImprovements.AsReadOnly();
            return this.readOnlyDestroyedImprovements;
        }
    }

    public ReadOnlyCollection<DestroyedShipInfo> DamagedShips
    {
        get
        {
            if (this.readOnlyDamagedShips == null)
                this.readOnlyDamagedShips = this.damagedShips.AsReadOnly();
            return this.readOnlyDamagedShips;
        }
    }

    /// <summary>
    /// Returns the live dictionary, not a copy, so callers can change the counts.
    /// </summary>
    public Dictionary<StaticString, int> KilledPopulations => this.killedPopulations;

    public bool IsEmpty
    {
        get
        {
            if (this.damagedShips.Count > 0)
                return false;
            if (this.destroyedImprovements.Count > 0)
                return false;
            if (this.killedPopulations.Count > 0)
                return false;
            return true;
        }
    }

    /// <summary>
    /// Destroyed and damaged ships go into the same list in the same way, so entries do not record
    /// which call added them.
    /// </summary>
    public override void AddDestroyedShip(Ship ship)
    {
        this.damagedShips.Add(new DestroyedShipInfo(ship));
        ship.ShipDesign.UsageCount++;
    }

    public override void AddDamagedShip(Ship ship)
    {
        this.damagedShips.Add(new DestroyedShipInfo(ship));
        ship.ShipDesign.UsageCount++;
    }

    public override void AddDestroyedImprovement(StarSystemImprovement improvement)
    {
        this.destroyedImprovements.Add(improvement.StarSystemImprovementDefinition);
    }

    /// <summary>
    /// Starts a missing affinity at zero before incrementing, so recording one affinity twice
    /// leaves its count at 2.
    /// </summary>
    public override void AddKilledPopulation(StaticString affinity)
    {
        if (!this.killedPopulations.ContainsKey(affinity))
            this.killedPopulations[affinity] = 0;
        this.killedPopulations[affinity]++;
    }

    /// <summary>
    /// Usage counts are decremented before the list is cleared so each increment made by an Add
    /// call is undone exactly once; a second call finds empty collections and changes nothing.
    /// </summary>
    public override void Release()
    {
        for (int i = 0; i < this.damagedShips.Count; i++)
            this.damagedShips[i].ShipDesign.UsageCount--;
        this.damagedShips.Clear();
        this.destroyedImprovements.Clear();
        this.killedPopulations.Clear();
    }

    private ReadOnlyCollection<DestroyedShipInfo> readOnlyDamagedShips;
    private ReadOnlyCollection<StarSystemImprovementDefinition> readOnlyDestroyedImprovements;
    private List<DestroyedShipInfo> damagedShips = new List<DestroyedShipInfo>();
    private List<StarSystemImprovementDefinition> destroyedImprovements = new List<StarSystemImprovementDefinition>();
    private Dictionary<StaticString, int> killedPopulations = new Dictionary<StaticString, int>();
}
