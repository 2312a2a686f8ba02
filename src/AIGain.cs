using System.Xml.Serialization;

/// <summary>
/// One gain for the AI: the resource it is counted in, whether it counts against, and its tags.
/// </summary>
public class AIGain
{
	[XmlAttribute("RessourceName")]
	public string RessourceName { get; set; }

	[XmlAttribute("Inverted")]
	public bool Inverted { get; set; }

	[XmlElement("Tag")]
	public string[] Tags { get; set; }
}
