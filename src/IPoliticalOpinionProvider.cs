/// <summary>
/// A population (or its definition) that holds opinions on politics, one definition per politics.
/// </summary>
public interface IPoliticalOpinionProvider
{
	PopulationPoliticsDefinition[] PopulationPoliticsDefinitions { get; }
}
