using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// A game statistic the victory screen can graph; shown only for the empires meeting its
/// prerequisites.
/// </summary>
public class GameStatisticDefinition : DatatableElement, IPrerequisiteProvider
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
}
