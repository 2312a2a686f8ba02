using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// A set of objectives inside a quest step, named in its step.
/// </summary>
public class QuestObjectiveSetDefinition
{
	[XmlIgnore]
	public StaticString Name { get; private set; }

	[XmlAttribute("Name")]
	public string XmlSerializableName
	{
		get
		{
			return this.Name;
		}
		set
		{
			this.Name = value;
		}
	}
}
