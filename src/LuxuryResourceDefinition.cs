/*
 * A resource definition with an XML Level attribute that defaults to 1.
 */
using System.Xml.Serialization;

public class LuxuryResourceDefinition : ResourceDefinition
{
	[XmlAttribute("Level")]
	public int Level
	{
		get;
		private set;
	}

	public LuxuryResourceDefinition()
	{
		this.Level = 1;
	}
}
