using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// One rank of a ground troop type's upgrade chain: what it costs, what it needs, and the
/// descriptors the empire gets once it is bought.
/// </summary>
public class ManpowerUpgradeDefinition : DatatableElement, IPrerequisiteProvider, IDescriptorEffectProvider
{
	public ManpowerUpgradeDefinition()
	{
		this.Costs = new ICost[0];
		this.Prerequisites = new Prerequisite[0];
	}

	private SimulationDescriptor[] descriptors;

	public enum State
	{
		Locked,
		Available,
		AutoUnlocked,
		Unlocked
	}

	[XmlElement(Type = typeof(ConstructionCost), ElementName = "Cost")]
	public ICost[] Costs { get; set; }

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }

	[XmlIgnore]
	public SimulationDescriptor[] Descriptors
	{
		get
		{
			return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.descriptors);
		}
	}

	public Prerequisite[] Prerequisites { get; set; }

	[XmlIgnore]
	public StaticString DefaultClass
	{
		get
		{
			return Empire.SimulationObjectClass;
		}
	}

	public IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return this.Descriptors;
	}

	/// <summary>
	/// An upgrade is unlocked once the empire holds every one of its descriptors.
	/// </summary>
	public bool IsUnlocked(Empire empire)
	{
		if (empire == null || this.Descriptors == null || this.Descriptors.Length == 0)
		{
			return false;
		}

		for (int i = 0; i < this.Descriptors.Length; i++)
		{
			if (empire.SimulationObject == null || empire.SimulationObject.GetDescriptorByName(this.Descriptors[i].Name) == null)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// A prerequisite naming a descriptor of tentatively bought upgrades counts as met, so an upgrade
	/// chain can be previewed in order. Upgrades with nothing to pay unlock by themselves.
	/// </summary>
	public State ComputeState(Empire empire, HashSet<StaticString> tmpUnlockedDescriptors)
	{
		if (this.IsUnlocked(empire))
		{
			return State.Unlocked;
		}

		if (this.Prerequisites != null)
		{
			PrerequisiteContext context = new PrerequisiteContext(empire.SimulationObject);
			for (int i = 0; i < this.Prerequisites.Length; i++)
			{
				Prerequisite prerequisite = this.Prerequisites[i];
				if (tmpUnlockedDescriptors != null && prerequisite.PrerequisiteContent != null && tmpUnlockedDescriptors.Contains(new StaticString(prerequisite.PrerequisiteContent)))
				{
					continue;
				}

				if (!PrerequisiteHelper.CheckPrerequisite(context, prerequisite))
				{
					return State.Locked;
				}
			}
		}

		if (this.Costs == null || this.Costs.Length == 0)
		{
			return State.AutoUnlocked;
		}

		return State.Available;
	}
}
