/*
 * Adds named references to unlocked plays, one UnlockedPlay element each.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Xml;
using System.Xml.Serialization;

public class PlayDeckGuiElement : ExtendedGuiElement
{
	[XmlElement("UnlockedPlay")]
	public XmlNamedReference[] UnlockedPlays
	{
		get;
		set;
	}
}
