/*
 * A named group of caption items read from repeated ScanViewCaptionItemGuiElement elements, with a
 * lookup of an item by name.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System;
using System.Xml.Serialization;

public class ScanViewCaptionGroupGuiElement : GuiElement
{
	[XmlElement(ElementName = "ScanViewCaptionItemGuiElement", Type = typeof(ScanViewCaptionItemGuiElement))]
	public ScanViewCaptionItemGuiElement[] ScanViewCaptionItemGuiElements
	{
		get;
		set;
	}

	/// <summary>
	/// A linear scan that returns the first item whose Name equals name, or null when none matches
	/// or the array is missing.
	/// </summary>
	public ScanViewCaptionItemGuiElement FindItem(StaticString name)
	{
		if (this.ScanViewCaptionItemGuiElements != null)
		{
			for (int i = 0; i < this.ScanViewCaptionItemGuiElements.Length; i++)
			{
				if (this.ScanViewCaptionItemGuiElements[i].Name == name)
				{
					return this.ScanViewCaptionItemGuiElements[i];
				}
			}
		}
		return null;
	}
}
