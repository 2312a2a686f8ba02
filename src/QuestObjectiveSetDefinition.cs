using System.Xml.Serialization;
using Cyrotor;

/// <summary>
/// A set of objectives inside a quest step, named in its step.
/// </summary>
public class QuestObjectiveSetDefinition
{
	[XmlIgnore]
	public StaticString Name { get; private set; }

	// The objectives of the set, run on the game events until they succeed or fail; null when
	// the set has nothing to wait for.
	[XmlElement("ExecutionTree")]
	public QuestExecutionTreeController_Sequence ExecutionTree { get; set; }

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
