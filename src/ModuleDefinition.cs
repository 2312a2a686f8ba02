using System;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Simulation;

/// <summary>
/// A module that can be put in a slot of a ship design: its category, costs and the descriptors it
/// gives the module object.
/// </summary>
public class ModuleDefinition : ConstructibleElement
{
	public static readonly StaticString ModuleSimulationClass = new StaticString("ClassModule");

	private SimulationDescriptor[] descriptors;

	public ModuleDefinition()
	{
		this.DefaultClass = ModuleDefinition.ModuleSimulationClass;
	}

	[XmlAttribute("Category")]
	public string XmlSerializableCategory
	{
		get
		{
			return this.Category;
		}
		set
		{
			this.Category = value;
		}
	}

	/// <summary>
	/// The category as the enumeration; Support when the data names none it knows.
	/// </summary>
	[XmlIgnore]
	public ModuleCategory ModuleCategory
	{
		get
		{
			ModuleCategory category;
			if (this.Category != null && Enum.TryParse<ModuleCategory>(this.Category.ToString(), true, out category))
			{
				return category;
			}
			return ModuleCategory.Support;
		}
	}

	[XmlAttribute("Level")]
	public int Level { get; set; }

	[XmlAttribute("Family")]
	public string Family { get; set; }

	[XmlAttribute("Hidden")]
	public bool IsHidden { get; set; }

	[XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
	public SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }

	[XmlElement(Type = typeof(Cyrotor.Unity.Xml.XmlNamedReference), ElementName = "BattleActionReference")]
	public Cyrotor.Unity.Xml.XmlNamedReference[] XmlSerializableBattleActionReferences { get; set; }

	/// <summary>
	/// The battle actions the module gives in battle (named like a basic module's).
	/// </summary>
	public System.Collections.Generic.IEnumerable<BattleActionDefinition> GetBattleActions()
	{
		BattleActionDefinition[] battleActions = null;
		Cyrotor.Unity.Xml.XmlNamedReference.GetInstancesFromXmlReferences(this.XmlSerializableBattleActionReferences, ref battleActions);
		if (battleActions == null)
		{
			yield break;
		}
		for (int i = 0; i < battleActions.Length; i++)
		{
			yield return battleActions[i];
		}
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		if (this.XmlSerializableSimulationDescriptorReferences != null)
		{
			this.Descriptors = SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors) ?? new SimulationDescriptor[0];
		}
	}

	/// <summary>
	/// The module's descriptors as shown on a slot, grouped under the module's category.
	/// </summary>
	public System.Collections.Generic.List<ModuleDefinition.DescriptorEffectProviderWithCategory> CategorizedSimulationDescriptorsToDisplay
	{
		get
		{
			System.Collections.Generic.List<ModuleDefinition.DescriptorEffectProviderWithCategory> list = new System.Collections.Generic.List<ModuleDefinition.DescriptorEffectProviderWithCategory>();
			list.Add(new ModuleDefinition.DescriptorEffectProviderWithCategory(this.Category, this.DefaultClass, this.GetDescriptors()));
			return list;
		}
	}

	public class DescriptorEffectProviderWithCategory : IDescriptorEffectProvider
	{
		public DescriptorEffectProviderWithCategory(StaticString category, StaticString defaultClass, System.Collections.Generic.IEnumerable<SimulationDescriptor> descriptors)
		{
			this.Category = category;
			this.DefaultClass = defaultClass;
			this.descriptors = descriptors;
		}

		public StaticString Category { get; private set; }

		public StaticString DefaultClass { get; private set; }

		public System.Collections.Generic.IEnumerable<SimulationDescriptor> GetDescriptors()
		{
			return this.descriptors;
		}

		private readonly System.Collections.Generic.IEnumerable<SimulationDescriptor> descriptors;
	}
}
