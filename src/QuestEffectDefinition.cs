using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// An effect a quest puts on the game for some turns (0: until removed).
/// </summary>
public class QuestEffectDefinition : DatatableElement
{
	[XmlAttribute("Duration")]
	[DefaultValue(0)]
	public int Duration { get; set; }
}
