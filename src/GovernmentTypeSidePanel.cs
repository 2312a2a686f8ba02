/*
 * Shows the bound senate's current government with its image, its tooltip and its feature effects,
 * plus a button that opens the government change window. Bind takes the senate and looks up
 * DepartmentOfDomesticAffairs from the senate's empire, so senate must not be null. Refresh
 * rebuilds everything each time from the government's definition name.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System;
using UnityEngine;

public class GovernmentTypeSidePanel : SidePanel
{
	public AgePrimitiveImage GovernmentTypeImage;

	public AgePrimitiveLabel GovernmentTypeLabel;

	public AgeTooltip GovernmentTypeTooltip;

	public PanelFeatureEffects PanelFeatureEffects;

	public AgeControlButton GovernmentChangeButton;

	public Senate Senate
	{
		get;
		private set;
	}

	public DepartmentOfDomesticAffairs DepartmentOfDomesticAffairs
	{
		get;
		private set;
	}

	public void Bind(Senate senate)
	{
		this.Senate = senate;
		this.DepartmentOfDomesticAffairs = senate.Empire.GetAgency<DepartmentOfDomesticAffairs>();
	}

	public void Unbind()
	{
		this.DepartmentOfDomesticAffairs = null;
		this.Senate = null;
	}

	protected override void Refresh()
	{
		base.Refresh();
		GuiGovernment guiGovernment = Gui.GuiWrapperProviderService.GetGuiGovernment(this.Senate.Government.Definition.Name);
		// When turns remain, the localized title is followed by bracketed tags around the
		// remaining turn count, for example the title and then 3 for three turns.
		if (this.Senate.Government.RemainingTurns > 0)
		{
			this.GovernmentTypeLabel.Text = string.Format("{0} [deltaValue]{1}[turnColored]", Gui.Localize(guiGovernment.Title), this.Senate.Government.RemainingTurns);
		}
		else
		{
			this.GovernmentTypeLabel.Text = guiGovernment.Title;
		}
		// One tooltip setup is built on the label and copied to the image, so both show the same
		// government tooltip with the empire as context.
		AgeTooltip ageTooltip = this.GovernmentTypeLabel.AgeTransform.AgeTooltip;
		ageTooltip.Class = guiGovernment.TooltipClass;
		ageTooltip.Content = guiGovernment.Name;
		ageTooltip.Target = guiGovernment;
		ageTooltip.Context = this.Senate.Empire;
		this.GovernmentTypeImage.Image = guiGovernment.GetImage(Gui.ImageSize.Large);
		this.GovernmentTypeImage.AgeTransform.AgeTooltip.Copy(ageTooltip);
		this.PanelFeatureEffects.AgeTransform.Visible = true;
		this.PanelFeatureEffects.Bind(guiGovernment.Definition.Name, guiGovernment.Definition, this.Senate.Empire);
		this.ContentGroup.ArrangeChildren(false);
		base.AgeTransform.Height = this.ContentGroup.Height;
		// A fixed government is the only failure checked here; it disables the button and folds
		// the failure reason into the button's description.
		FailureInfo failureInfo = null;
		if (this.Senate.Government.Definition.Fixed)
		{
			failureInfo = new FailureInfo(GovernmentDefinition.Tag.FailureFixed);
		}
		string description = "%ChangeGovernmentButtonDescription";
		if (failureInfo != null)
		{
			this.GovernmentChangeButton.Enable = false;
			description = Gui.FormatFailureInfo(description, failureInfo, Gui.Rounding.None);
		}
		else
		{
			this.GovernmentChangeButton.Enable = true;
		}
		this.GovernmentChangeButton.AgeTransform.AgeTooltip.Content = description;
	}

	private void OnChangeGovernmentCb(GameObject obj = null)
	{
		Gui.GuiService.ShowWindow<GovernmentModalWindow>(false);
	}

	private void OnPanelCb(GameObject gameObject = null)
	{
		if (GodGalaxyCursor.IsGuiInGodMode())
		{
			// In god mode, a click on the panel posts an order that unlocks one named technology
			// for the player empire.
			OrderUnlockTechnology order = new OrderUnlockTechnology(Gui.PlayerEmpire.Index, (StaticString)"TechnologyDefinitionEmpireDevelopment6");
			Gui.GetActivePlayerController().PostOrder(order);
		}
	}
}
