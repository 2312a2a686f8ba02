using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// A planet construction that removes an anomaly (the source anomaly) from the planet.
/// </summary>
public class AnomalyReductionDefinition : ConstructibleElement
{
	public static readonly new StaticString ReadOnlyCategory = new StaticString("AnomalyReduction");

	public AnomalyReductionDefinition()
	{
		this.Category = AnomalyReductionDefinition.ReadOnlyCategory;
	}

	public StaticString SourceAnomalyReference { get; set; }

	public void ReduceAnomaly(Planet planet)
	{
		if (planet != null && !StaticString.IsNullOrEmpty(this.SourceAnomalyReference))
		{
			planet.RemoveAnomaly(this.SourceAnomalyReference);
		}
	}
}
