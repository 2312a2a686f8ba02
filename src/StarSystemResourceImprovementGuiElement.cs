/*
 * Extended GUI data with a resources description element and a HasVariablePopulationSymbol flag,
 * which is left out when false.
 */
using Cyrotor.Unity.Gui;
using System.ComponentModel;
using System.Xml.Serialization;

public class StarSystemResourceImprovementGuiElement : ExtendedGuiElement
{
	[XmlElement]
	public string ResourcesDescription
	{
		get;
		set;
	}

	[XmlAttribute]
	[DefaultValue(false)]
	public bool HasVariablePopulationSymbol
	{
		get;
		set;
	}
}
