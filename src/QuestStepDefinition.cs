using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// One step of a quest definition, named in its quest.
/// </summary>
public class QuestStepDefinition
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
