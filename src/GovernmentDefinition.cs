using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A government an empire's senate can adopt, with the descriptors it gives while it rules; the anarchy
/// government bridges two governments.
/// </summary>
public class GovernmentDefinition : ConstructibleElement, IDescriptorEffectProvider
{
	public static readonly StaticString RequiredHappinessProperty = new StaticString("GovernmentRequiredHappiness");

	private SimulationDescriptor[] descriptors;

	public GovernmentDefinition()
	{
		this.AnarchyDuration = 1f;
	}

	public bool Fixed { get; set; }

	public bool Hidden { get; set; }

	public float RequiredHappiness { get; set; }

	public float AnarchyDuration { get; set; }

	public StaticString AnarchyGovernmentName { get; set; }

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] SimulationDescriptorReferences { get; set; }

	public GovernmentDefinition AnarchyGovernmentDefinition
	{
		get
		{
			IDatabase<GovernmentDefinition> database = Databases.GetDatabase<GovernmentDefinition>(false);
			GovernmentDefinition anarchy;
			if (database != null && !StaticString.IsNullOrEmpty(this.AnarchyGovernmentName) && database.TryGetValue(this.AnarchyGovernmentName, out anarchy))
			{
				return anarchy;
			}
			return null;
		}
	}

	public override IEnumerable<SimulationDescriptor> GetDescriptors()
	{
		return SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.SimulationDescriptorReferences, ref this.descriptors);
	}

	/// <summary>
	/// The empire's own value of the requirement when it has one, else the definition's.
	/// </summary>
	public float GetRequiredHappiness(Empire empire)
	{
		if (empire != null && empire.HasProperty(GovernmentDefinition.RequiredHappinessProperty))
		{
			return empire.GetPropertyValue(GovernmentDefinition.RequiredHappinessProperty);
		}
		return this.RequiredHappiness;
	}

	/// <summary>
	/// How many turns this anarchy lasts before the next government starts.
	/// </summary>
	public float ComputeDuration(Senate senate, GovernmentDefinition nextGovernment)
	{
		return this.AnarchyDuration;
	}

	public static class Tag
	{
		public static readonly StaticString Anarchy = new StaticString("GovernmentAnarchy");

		public static readonly StaticString FailureFixed = new StaticString("GovernmentFailureFixed");
	}
}
