using Cyrotor;

/// <summary>
/// A line showing a number of people of one affinity (killed, conscripted, captured...).
/// </summary>
public class PopulationCount : GuiBehaviour
{
	public StaticString Affinity { get; private set; }

	public int Count { get; private set; }

	public void Bind(GroundBattleBattleReportPopulationCount populationCount)
	{
		this.Affinity = populationCount.Affinity;
		this.Count = populationCount.Count;
	}

	public void Bind(Population population)
	{
		this.Affinity = (population != null) ? population.Affinity : StaticString.Empty;
		this.Count = (population != null) ? 1 : 0;
	}
}
