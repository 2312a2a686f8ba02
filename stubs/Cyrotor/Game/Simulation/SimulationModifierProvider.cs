// Stand-in for the framework's simulation: one modifier and the descriptor holder it comes from.
namespace Cyrotor.Unity.Simulation
{
	public class SimulationModifierProvider
	{
		public SimulationModifierProvider(SimulationDescriptorHolder descriptorHolder, SimulationModifierDescriptor modifierDescriptor)
		{
			this.DescriptorHolder = descriptorHolder;
			this.ModifierDescriptor = modifierDescriptor;
		}

		public SimulationDescriptorHolder DescriptorHolder { get; private set; }

		public SimulationModifierDescriptor ModifierDescriptor { get; private set; }
	}
}
