using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// One step of a quest definition, named in its quest.
/// </summary>
public class QuestStepDefinition
{
	[XmlIgnore]
	public StaticString Name { get; private set; }

	// Null for a step without a choice.
	[XmlElement("Choice")]
	public QuestStepChoiceDefinition Choice { get; set; }

	[XmlElement("ObjectiveSet")]
	public QuestObjectiveSetDefinition[] ObjectiveSets { get; set; }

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
