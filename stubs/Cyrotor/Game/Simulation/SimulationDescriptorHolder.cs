// Stand-in for the framework's simulation: a descriptor together with the object it sits on.
namespace Cyrotor.Unity.Simulation
{
	public class SimulationDescriptorHolder
	{
		public SimulationDescriptorHolder(SimulationDescriptor descriptor, SimulationObject context)
		{
			this.Descriptor = descriptor;
			this.Context = context;
		}

		public SimulationObject Context { get; private set; }

		public SimulationDescriptor Descriptor { get; private set; }
	}
}
