/*
 * Loading tip data with a DLCName attribute, which is left out on write when empty.
 */
using Cyrotor.Unity.Gui;
using System.ComponentModel;
using System.Xml.Serialization;

public class LoadingTipGuiElement : GuiElement
{
	[DefaultValue("")]
	[XmlAttribute("DLCName")]
	public string DLCName
	{
		get;
		set;
	}
}
