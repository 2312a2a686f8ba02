/// <summary>
/// Tallies the results of an obliteration attack on a star system. Destroyed and damaged ships add
/// their command points to two separate totals. Each destroyed improvement or killed population
/// adds one to its count, ignoring the affinity. Release does nothing.
/// </summary>
public class ObliteratorAttackReport : ObliteratorReport
{
	public ObliteratorAttackReport(StarSystemNode starSystemNode, ObliterationDefense defense)
		: base(starSystemNode, defense)
	{
	}

	public int DestroyedCommandPoints { get; private set; }

	public int DamagedCommandPoints { get; private set; }

	public int DestroyedImprovements { get; private set; }

	public int KilledPopulations { get; private set; }

	#region IObliteratorReport Members

	public override void AddDestroyedShip(Ship ship)
	{
		this.DestroyedCommandPoints += ship.CommandPoints;
	}

	public override void AddDamagedShip(Ship ship)
	{
		this.DamagedCommandPoints += ship.CommandPoints;
	}

	public override void AddDestroyedImprovement(StarSystemImprovement improvement)
	{
		this.DestroyedImprovements++;
	}

	public override void AddKilledPopulation(Cyrotor.StaticString affinity)
	{
		this.KilledPopulations++;
	}

	public override void Release()
	{
	}

	#endregion
}
