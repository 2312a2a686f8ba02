using System.Xml.Serialization;

/// <summary>
/// The choice offered at a quest step: one item per objective set the player may pick.
/// </summary>
public class QuestStepChoiceDefinition
{
	[XmlElement("ChoiceItem")]
	public QuestStepChoiceItemDefinition[] ChoiceItems { get; set; }
}
