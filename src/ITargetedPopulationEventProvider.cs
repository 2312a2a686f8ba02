/// <summary>
/// A population event provider bound to one specific population.
/// </summary>
public interface ITargetedPopulationEventProvider : IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	Population Population { get; }
}
