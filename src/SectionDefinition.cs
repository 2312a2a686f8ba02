using System.Xml.Serialization;

/// <summary>
/// One section of a ship layout; its index places it in the ship (the core section is 0).
/// </summary>
public class SectionDefinition
{
	[XmlAttribute("Index")]
	public int Index { get; set; }

	[XmlAttribute("Name")]
	public string Name { get; set; }
}
