/*
 * Scan view window data holding caption groups and checkbox lines read from repeated elements,
 * with a lookup of a group by name. Together with FindItem on the group, this gives a two-step
 * lookup of a caption item.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System;
using System.Xml.Serialization;

public class ScanViewWindowGuiElement : GuiElement
{
	[XmlElement(ElementName = "ScanViewCaptionGroupGuiElement", Type = typeof(ScanViewCaptionGroupGuiElement))]
	public ScanViewCaptionGroupGuiElement[] ScanViewCaptionGroupGuiElements
	{
		get;
		set;
	}

	[XmlElement(ElementName = "ScanViewCheckboxLineGuiElement", Type = typeof(ScanViewCheckboxLineGuiElement))]
	public ScanViewCheckboxLineGuiElement[] ScanViewCheckboxLineGuiElements
	{
		get;
		set;
	}

	/// <summary>
	/// Returns the first group whose Name matches, or null.
	/// </summary>
	public ScanViewCaptionGroupGuiElement FindGroup(StaticString name)
	{
		if (this.ScanViewCaptionGroupGuiElements != null)
		{
			for (int i = 0; i < this.ScanViewCaptionGroupGuiElements.Length; i++)
			{
				if (this.ScanViewCaptionGroupGuiElements[i].Name == name)
				{
					return this.ScanViewCaptionGroupGuiElements[i];
				}
			}
		}
		return null;
	}
}
