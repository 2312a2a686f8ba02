/*
 * Adds a TypeTitle element string to extended GUI data for a planet type.
 */
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class PlanetGameplayTypeGuiElement : ExtendedGuiElement
{
	[XmlElement]
	public string TypeTitle
	{
		get;
		private set;
	}
}
