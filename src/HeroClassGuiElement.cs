/*
 * Adds an AffectedBy string, read from an AffectedBy element, to extended GUI data.
 */
using Cyrotor.Unity.Gui;
using System.Xml.Serialization;

public class HeroClassGuiElement : ExtendedGuiElement, IHeroClassAffectingOddsProvider
{
	[XmlElement("AffectedBy")]
	public string AffectedBy
	{
		get;
		set;
	}
}
