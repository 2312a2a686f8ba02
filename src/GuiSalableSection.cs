/*
 * Builds the trade-panel section that lists which resources of one tradable category the player
 * can sell. RefreshGuiTradables must run before GetFullTitle, because GuiTradables stays null
 * until that call. The refresh reuses the list, emptying it and then filling it with one
 * GuiSalableResource for each existing player resource whose type matches the section's gui
 * element. IsValid checks the category definition's prerequisites against an empire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;

public class GuiSalableSection : GuiWrapper, IGuiTradableSection
{
	public GuiSalableSection(TradableCategory tradableCategory, StaticString sectionName)
		: base(sectionName)
	{
		this.TradableCategory = tradableCategory;
		Gui.AssertNotNull(this.TradableCategory);

		// The base constructor resolves guiElement from the section name, and this section needs
		// it to be a TradableSectionGuiElement.
		this.TradableSectionGuiElement = guiElement as TradableSectionGuiElement;
		Gui.AssertNotNull(this.TradableSectionGuiElement);
	}

	public override string Description
	{
		get
		{
			// The localization key is the element's description key with "Salable" appended.
			return Gui.Localize(this.TradableSectionGuiElement.Description + "Salable");
		}
	}

	public override string Category
	{
		get
		{
			return "CategoryTradableCategory";
		}
	}

	public TradableSectionGuiElement TradableSectionGuiElement { get; set; }

	public TradableCategory TradableCategory { get; set; }

	public System.Collections.Generic.List<IGuiTradable> GuiTradables { get; set; }
	
	public bool IsValid(Empire empire, List<FailureInfo> failureInfos)
	{
		var prerequisiteContext = new PrerequisiteContext(empire.SimulationObject);
		// The empire's simulation object is registered under the interpreter context name so that
		// prerequisites can be evaluated against it.
		prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, empire.SimulationObject);

		// The definition is passed as both arguments, and any failures are added to failureInfos.
		bool result = PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(prerequisiteContext, this.TradableCategory.Definition, this.TradableCategory.Definition, failureInfos);
		if (!result)
		{
			return false;
		}

		return true;
	}

	public override string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
	{
		// The count in brackets covers only tradables with a positive quantity, so three listed
		// resources of which two are in stock give "(2)".
		return string.Format("{0} {1} ({2})", Gui.GetSymbolString(this.TradableSectionGuiElement), this.Title, this.GuiTradables.Count(match => match.Quantity > 0));
	}

	public void RefreshGuiTradables()
	{
		if (this.GuiTradables == null)
		{
			this.GuiTradables = new System.Collections.Generic.List<IGuiTradable>();
		}
		else
		{
			this.GuiTradables.Clear();
		}

		this.RefreshGuiSalableResources();
	}

	private void RefreshGuiSalableResources()
	{
		// With no resource type set, the list is left empty.
		if (string.IsNullOrEmpty(this.TradableSectionGuiElement.ResourceType)) { return; }

		foreach (GuiResource item in Gui.GuiWrapperProviderService.GuiResources)
		{
			// Resources the player empire does not have are skipped.
			if (!item.Exists(Gui.PlayerEmpire, true)) { continue; }

			if (item.ResourceType.ToString() == this.TradableSectionGuiElement.ResourceType)
			{
				this.GuiTradables.Add(new GuiSalableResource(item));
			}
		}
	}
}
