/*
 * Adds a short law title, stored as a StaticString and serialized through a string mirror in a
 * ShortTitle element.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class LawGuiElement : GuiElement
{
	[XmlIgnore]
	public StaticString ShortTitle
	{
		get;
		private set;
	}

	[XmlElement("ShortTitle")]
	public string XmlSerializableShortTitle
	{
		get
		{
			return this.ShortTitle;
		}
		set
		{
			this.ShortTitle = value;
		}
	}
}
