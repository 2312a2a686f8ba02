/*
 * Base for damage reports on a star system struck by an obliterator; it keeps the
 * ObliterationDefense passed in and requires subclasses to record destroyed improvements and
 * killed population by affinity.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;

public abstract class ObliteratorReport : DamageReport
{
    public ObliteratorReport(StarSystemNode starSystemNode, ObliterationDefense defense) : base(starSystemNode)
    {
        this.Defense = defense;
    }

    public ObliterationDefense Defense { get; private set; }

    public abstract void AddDestroyedImprovement(StarSystemImprovement improvement);
    public abstract void AddKilledPopulation(StaticString affinity);
}
