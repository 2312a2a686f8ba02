using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// One happiness status of a set: it holds while the happiness value is within [MinValue,
/// MaxValue) (a negative bound is open), and gives its descriptors to the happy one.
/// </summary>
public class HappinessStatusDefinition : DatatableElement
{
	public HappinessStatusDefinition()
	{
		this.MinValue = -1f;
		this.MaxValue = -1f;
		this.Descriptors = new SimulationDescriptor[0];
	}

	public int Index { get; set; }

	public float MinValue { get; set; }

	public float MaxValue { get; set; }

	public SimulationDescriptor[] Descriptors { get; set; }

	public SimulationDescriptor[] GetDescriptors()
	{
		return this.Descriptors;
	}
}
