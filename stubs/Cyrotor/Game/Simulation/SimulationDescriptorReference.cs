// Stand-in for the framework's descriptor reference: a descriptor name resolved through the SimulationDescriptor database.
namespace Cyrotor.Unity.Simulation
{
	using System.Collections.Generic;
	using Cyrotor.Unity.Framework;

	public class SimulationDescriptorReference
	{
		public SimulationDescriptorReference()
		{
		}

		public SimulationDescriptorReference(string name)
		{
			this.Name = name;
		}

		public StaticString Name { get; set; }

		public static implicit operator StaticString(SimulationDescriptorReference reference)
		{
			return (reference != null) ? reference.Name : null;
		}

		public static SimulationDescriptor GetSimulationDescriptorFromXmlReference(SimulationDescriptorReference reference, ref SimulationDescriptor descriptor)
		{
			if (descriptor == null && reference != null)
			{
				descriptor = SimulationDescriptorReference.Resolve(reference.Name);
			}

			return descriptor;
		}

		/// <summary>
		/// Resolves the references once and keeps the result in the given cache; names missing from the database are left out.
		/// </summary>
		public static SimulationDescriptor[] GetSimulationDescriptorsFromXmlReferences(SimulationDescriptorReference[] references, ref SimulationDescriptor[] descriptors)
		{
			if (descriptors != null)
			{
				return descriptors;
			}

			List<SimulationDescriptor> list = new List<SimulationDescriptor>();
			if (references != null)
			{
				foreach (SimulationDescriptorReference reference in references)
				{
					SimulationDescriptor descriptor = (reference != null) ? SimulationDescriptorReference.Resolve(reference.Name) : null;
					if (descriptor != null)
					{
						list.Add(descriptor);
					}
				}
			}

			descriptors = list.ToArray();
			return descriptors;
		}

		public override string ToString()
		{
			return (string)this.Name;
		}

		private static SimulationDescriptor Resolve(StaticString name)
		{
			if (StaticString.IsNullOrEmpty(name))
			{
				return null;
			}

			IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
			SimulationDescriptor descriptor;
			if (database != null && database.TryGetValue(name, out descriptor))
			{
				return descriptor;
			}

			return null;
		}
	}
}
