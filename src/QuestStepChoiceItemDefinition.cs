using System.Xml.Serialization;

/// <summary>
/// One item of a quest step choice, pointing at an objective set of the step.
/// </summary>
public class QuestStepChoiceItemDefinition
{
	[XmlAttribute("ObjectiveSetIndex")]
	public int ObjectiveSetIndex { get; set; }
}
