using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// A governor an empire can put in charge of a star system; offered only when its prerequisites
/// are met.
/// </summary>
public class SystemSupervisorDefinition : DatatableElement, IPrerequisiteProvider
{
	[XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
	[XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
	[XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
	public Prerequisite[] XmlSerializablePrerequisites { get; protected set; }

	[XmlIgnore]
	public Prerequisite[] Prerequisites
	{
		get
		{
			return this.XmlSerializablePrerequisites;
		}
	}
}
