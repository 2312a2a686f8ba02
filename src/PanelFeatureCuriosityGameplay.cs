/*
 * Describes a curiosity's rewards, its difficulty beside the player's expedition power, and an
 * optional construction cost. The reward text comes from the GUI element of the curiosity's
 * displayed type.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class PanelFeatureCuriosityGameplay : GuiPanelFeature
{
	public AgePrimitiveLabel RewardsLabel;

	public AgePrimitiveLabel ExpeditionPowerLabel;

	public AgeTransform ConstructionCostGroup;

	public AgePrimitiveLabel ConstructionCostValue;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		ICuriosityProvider curiosityProvider = target as ICuriosityProvider;
		if (curiosityProvider == null)
		{
			FailAndHide("Target '{0}' is not a ICuriosityProvider.", this.target);
			return;
		}
		Curiosity curiosity = curiosityProvider.Curiosity;
		if (curiosity == null)
		{
			FailAndHide("Curiosity is null.", this.target);
			return;
		}
		CuriosityTypeGuiElement curiosityTypeGuiElement = Gui.GetGuiElement(curiosity.CuriosityDefinition.DisplayedType) as CuriosityTypeGuiElement;
		Gui.AssertNotNull(curiosityTypeGuiElement);
		RewardsLabel.Text = Gui.Localize(curiosityTypeGuiElement.RewardsDescription);
		// Expedition power is rounded to the nearest integer before display.
		int expeditionPower = Mathf.RoundToInt(Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.ExpeditionPower));
		string expeditionPowerText = curiosity.CuriosityDefinition.Difficulty.ToString() + " (";
		// Text reads "difficulty (power)". The power gets the Error color only when the player
		// cannot search the curiosity and its displayed type is not the guardian curiosity type,
		// e.g. "3 (2)" with 2 tinted.
		expeditionPowerText = ((!curiosity.CanBeSearched(Gui.PlayerEmpire, null, null) && curiosity.CuriosityDefinition.DisplayedType != GuardiansManager.GuardianCuriosityType) ? (expeditionPowerText + Gui.ColorizeText(expeditionPower.ToString(), Gui.GetColor("Error"))) : (expeditionPowerText + expeditionPower));
		expeditionPowerText += ")";
		ExpeditionPowerLabel.Text = expeditionPowerText;
		string constructionCost = curiosityProvider.ConstructionCost;
		// A null or empty construction cost hides the cost group.
		ConstructionCostGroup.Visible = !string.IsNullOrEmpty(constructionCost);
		if (ConstructionCostGroup.Visible)
		{
			ConstructionCostValue.Text = constructionCost;
		}
		base.AgeTransform.ArrangeChildren(false);
	}
}
