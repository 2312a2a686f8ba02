/*
 * Recipe slot GUI data with an integer Level read from an attribute.
 */
using Cyrotor.Unity.Gui;
using System;
using System.Xml.Serialization;

public class RecipeSlotGuiElement : GuiElement
{
	[XmlAttribute(AttributeName = "Level", Type = typeof(int))]
	public int Level
	{
		get;
		set;
	}
}
