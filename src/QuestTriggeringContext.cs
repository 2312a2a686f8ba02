using System.Xml.Serialization;

/// <summary>
/// How a quest is given: to one empire alone, or to several at once.
/// </summary>
public class QuestTriggeringContext
{
	[XmlAttribute("Type")]
	public QuestTriggeringContextType Type { get; set; }
}
