/*
 * Pairs the provided simulation object with a property name.
 */
using Cyrotor;

public interface ISimulationObjectPropertyProvider : ISimulationObjectProvider
{
	StaticString PropertyName { get; }
}
