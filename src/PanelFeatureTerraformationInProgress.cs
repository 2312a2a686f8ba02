/*
 * Writes a localized description of a terraformation or restoration in progress, naming the
 * planet, the terraformation's alternate title and the leader of the empire carrying it out. The
 * panel is hidden when there is no action in progress or its state is past Main. The remaining
 * turn count is appended only when the acting empire is the player's own.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;


public class PanelFeatureTerraformationInProgress : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		ITerraformationInProgressProvider terraformationInProgressProvider = target as ITerraformationInProgressProvider;
		if (terraformationInProgressProvider == null)
		{
			this.FailAndHide("Target is not ITerraformationInProgressProvider.", new object[0]);
			return;
		}
		// States past Main (terminating or finalized) hide the panel; Main or earlier states show the progress text.
		if (terraformationInProgressProvider == null || terraformationInProgressProvider.TerraformationInProgress == null || terraformationInProgressProvider.TerraformationInProgress.State > EntityActionState.Main)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(terraformationInProgressProvider.TerraformationInProgress.Empire);
		Gui.AssertNotNull(guiEmpire);
		IGuiConstructible guiConstructible = Gui.GuiWrapperProviderService.InstantiateIGuiConstructible(terraformationInProgressProvider.TerraformationInProgress.PlanetTerraformationDefinition);
		Gui.AssertNotNull(guiConstructible);
		// The restoration wording is chosen when the action was initiated by a restoration fleet
		// action definition; any other initiator gets the terraformation wording.
		bool isRestoration = terraformationInProgressProvider.TerraformationInProgress.Context_InitiatedAction.InitiateActionDefinition is InitiateRestorationEmpireActionFleetActionDefinition;
		string descriptionText = Gui.Localize((!isRestoration) ? "%PlanetTerraformWithJuggernautInProgressDescription" : "%PlanetRestoreWithJuggernautInProgressDescription", new object[]
		{
			Gui.HighlightText(terraformationInProgressProvider.Title),
			Gui.HighlightText(Gui.Localize(guiConstructible.AltTitle)),
			guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle")
		});
		// Empires are compared by Index. For example, with 4 turns left, the player's own text
		// gains a new line with the remaining-turns title followed by the highlighted "4[turn]".
		if (guiEmpire.Index == Gui.PlayerEmpire.Index)
		{
			descriptionText = string.Concat(new string[]
			{
				descriptionText,
				"\n",
				Gui.Localize("%PanelFeatureRemainingTurnsTitle"),
				" ",
				Gui.HighlightText(terraformationInProgressProvider.TerraformationInProgress.GetRemainingTurns().ToString() + "[turn]")
			});
		}
		this.Description.Text = descriptionText;
		base.AgeTransform.ArrangeChildren(false);
	}

	public AgePrimitiveLabel Description;
}
