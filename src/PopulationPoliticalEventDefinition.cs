/// <summary>
/// A population event that pushes the population towards a politics, with a power.
/// </summary>
public class PopulationPoliticalEventDefinition : PopulationEventDefinition
{
	public float Power { get; set; }

	public PoliticsDefinition PoliticsDefinition { get; set; }
}
