using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A diplomatic pressure one empire puts on another: the descriptors it gives the initiator's and
/// the target's diplomatic simulation objects while it lasts.
/// </summary>
public class DiplomaticPressureEffectDefinition : DatatableElement
{
	public DiplomaticPressureEffectDefinition()
	{
		this.DescriptorsOnInitiator = new SimulationDescriptor[0];
		this.DescriptorsOnTarget = new SimulationDescriptor[0];
	}

	public SimulationDescriptor[] DescriptorsOnInitiator { get; set; }

	public SimulationDescriptor[] DescriptorsOnTarget { get; set; }
}
