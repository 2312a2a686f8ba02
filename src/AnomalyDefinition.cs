using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A kind of planet anomaly: its quality and the descriptors it puts on the planet (and on the
/// colonized planet) it sits on.
/// </summary>
public class AnomalyDefinition : DatatableElement
{
	public AnomalyDefinition()
	{
		this.Descriptors = new SimulationDescriptor[0];
		this.EncounterEntities = new EncounterEntityDefinition[0];
		this.EncounterGlobalEffectDescriptors = new SimulationDescriptor[0];
	}

	public enum AnomalyQuality
	{
		Benign,
		Mixed,
		Moon,
		Remains
	}

	public AnomalyQuality Quality { get; set; }

	public SimulationDescriptor[] Descriptors { get; set; }

	/// <summary>
	/// Entities the anomaly adds to the encounters of its star system.
	/// </summary>
	public EncounterEntityDefinition[] EncounterEntities { get; set; }

	/// <summary>
	/// Descriptors the anomaly puts on every encounter of its star system.
	/// </summary>
	public SimulationDescriptor[] EncounterGlobalEffectDescriptors { get; set; }

	public bool Indestructible { get; set; }

	public void ApplyDescriptors(SimulationObjectWrapper target)
	{
		if (target == null)
		{
			return;
		}
		for (int index = 0; index < this.Descriptors.Length; index++)
		{
			if (this.Descriptors[index] != null)
			{
				target.AddDescriptor(this.Descriptors[index], false);
			}
		}
	}

	public void RemoveDescriptors(SimulationObjectWrapper target)
	{
		if (target == null)
		{
			return;
		}
		for (int index = 0; index < this.Descriptors.Length; index++)
		{
			if (this.Descriptors[index] != null)
			{
				target.RemoveDescriptor(this.Descriptors[index]);
			}
		}
	}
}
