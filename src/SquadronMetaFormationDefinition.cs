using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// A formation the squadrons of a ship fly around it, for the ships meeting its prerequisites.
/// </summary>
public class SquadronMetaFormationDefinition : DatatableElement, IPrerequisiteProvider
{
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	public Prerequisite[] XmlSerializablePrerequisites { get; protected set; }

	[XmlIgnore]
	public Prerequisite[] Prerequisites
	{
		get
		{
			return this.XmlSerializablePrerequisites;
		}
	}

	/// <summary>
	/// Distance from the ship at which the squadrons gather.
	/// </summary>
	[XmlAttribute("Radius")]
	public float Radius { get; set; }

	public bool IsValid(PrerequisiteContext context)
	{
		if (this.Prerequisites == null)
		{
			return true;
		}

		for (int i = 0; i < this.Prerequisites.Length; i++)
		{
			if (!this.Prerequisites[i].Check(context))
			{
				return false;
			}
		}

		return true;
	}
}
