using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// An entity (an effect area, a citadel, ...) a node or an anomaly brings into the encounters
/// fought there: its kind and the descriptors it carries.
/// </summary>
public class EncounterEntityDefinition : DatatableElement
{
	public EncounterEntityDefinition()
	{
		this.Descriptors = new SimulationDescriptor[0];
	}

	public virtual EncounterEntityType Type
	{
		get
		{
			return EncounterEntityType.Undefined;
		}
	}

	public SimulationDescriptor[] Descriptors { get; set; }

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		for (int index = 0; index < this.Descriptors.Length; index++)
		{
			if (this.Descriptors[index] != null)
			{
				yield return this.Descriptors[index];
			}
		}
	}
}
