// Stand-in for the framework's ways a property gathers the values of the same property on children.
namespace Cyrotor.Unity.Simulation
{
	public enum SimulationPropertyComposition
	{
		None,
		Sum,
		Average,
		Maximum,
		Minimum
	}
}
