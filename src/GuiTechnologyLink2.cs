/*
 * Represents a drawn link between a source technology and a target technology. It takes its GUI
 * element from the link definition's SubCategory instead of its name, and it tolerates a missing
 * element because EnforceValidGuiElement is false.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiTechnologyLink2 : GuiWrapper
{
	public GuiTechnologyLink2(TechnologyLinkDefinition technologyLinkDefinition, GuiTechnology2 guiSource, GuiTechnology2 guiTarget) : base(technologyLinkDefinition.Name)
	{
		this.guiElement = Gui.GetGuiElement(technologyLinkDefinition.SubCategory);
		// The cast gives null for other element types, and the Color getter handles that case.
		this.extendedGuiElement = (this.guiElement as ExtendedGuiElement);
		this.TechnologyLinkDefinition = technologyLinkDefinition;
		this.SourceGuiTechnology = guiSource;
		this.TargetGuiTechnology = guiTarget;
	}

	public override bool EnforceValidGuiElement
	{
		get
		{
			return false;
		}
	}

	public TechnologyLinkDefinition TechnologyLinkDefinition { get; private set; }

	public GuiTechnology2 SourceGuiTechnology { get; private set; }

	public GuiTechnology2 TargetGuiTechnology { get; private set; }

	public override Color Color
	{
		get
		{
			// Falls back to white if the element is missing or not an ExtendedGuiElement.
			if (this.extendedGuiElement == null)
			{
				return Color.white;
			}
			return this.extendedGuiElement.Color;
		}
	}

	private ExtendedGuiElement extendedGuiElement;
}
