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

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		if (this.XmlSerializableSimulationDescriptorReferences != null)
		{
			this.Descriptors = SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(this.XmlSerializableSimulationDescriptorReferences, ref this.descriptors) ?? new SimulationDescriptor[0];
		}
	}
}
