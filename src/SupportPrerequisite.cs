using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Met when the senator of the named politics has at least the given support level. The senator
/// is looked for in the simulation tree of the context's empire: the object tagged or described
/// by the politics name that has a Support property.
/// </summary>
public class SupportPrerequisite : Prerequisite
{
	[XmlIgnore]
	public StaticString PoliticsName { get; private set; }

	[XmlAttribute("PoliticsName")]
	public string XmlSerializablePoliticsName
	{
		get
		{
			return (this.PoliticsName == null) ? null : this.PoliticsName.ToString();
		}

		set
		{
			this.PoliticsName = (value == null) ? null : new StaticString(value);
		}
	}

	[XmlAttribute("SupportLevel")]
	public int SupportLevel { get; set; }

	public override bool Check(PrerequisiteContext context)
	{
		bool met = false;
		if (context != null && context.SimulationObject != null && !StaticString.IsNullOrEmpty(this.PoliticsName))
		{
			SimulationObject root = context.SimulationObject;
			while (root.Parent != null)
			{
				root = root.Parent;
			}

			SimulationObject senator = SupportPrerequisite.FindSenator(root, this.PoliticsName);
			met = senator != null && senator.GetPropertyValue(SimulationProperties.Senator.Support) >= (float)this.SupportLevel;
		}

		return met != this.Inverted;
	}

	private static SimulationObject FindSenator(SimulationObject simulationObject, StaticString politicsName)
	{
		Stack<SimulationObject> pending = new Stack<SimulationObject>();
		pending.Push(simulationObject);
		while (pending.Count > 0)
		{
			SimulationObject current = pending.Pop();
			if (current.HasProperty(SimulationProperties.Senator.Support) && (current.HasTag(politicsName) || current.GetDescriptorByName(politicsName) != null))
			{
				return current;
			}

			for (int i = 0; i < current.Children.Count; i++)
			{
				pending.Push(current.Children[i]);
			}
		}

		return null;
	}
}
