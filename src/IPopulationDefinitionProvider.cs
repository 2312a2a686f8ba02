/// <summary>
/// Gives the GUI definition of a population.
/// </summary>
public interface IPopulationDefinitionProvider
{
	GuiPopulationDefinition GuiPopulationDefinition { get; }
}
