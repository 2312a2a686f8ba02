/*
 * Fills one temporary-effect line from the GUI element registered under the effect's definition
 * name: a small icon, an optional label and a tooltip, both text fields localized with the
 * remaining turn count. When no element is registered, it logs a warning and hides the line.
 */
using UnityEngine;

public class MinorRelationModifierLine : TemporaryEffectLine
{
	public override void Refresh(TemporaryEffect temporaryEffect, Empire affectedEmpire = null, AgeTransform tooltipAnchor = null, AgeTooltipAnchorMode anchorMode = AgeTooltipAnchorMode.BestFit)
	{
		Cyrotor.Unity.Gui.GuiElement guiElement = Gui.GetGuiElement(temporaryEffect.Definition.Name);
		if (guiElement != null)
		{
			base.AgeTransform.Visible = true;
			Icon.Image = Gui.GetTexture(guiElement, Gui.ImageSize.Small);
			if (Label != null)
			{
				Label.Text = Gui.Localize(guiElement.Title, temporaryEffect.RemainingTurns);
			}
			Tooltip.Content = Gui.Localize(guiElement.Description, temporaryEffect.RemainingTurns);
		}
		else
		{
			Gui.LogWarning("No GuiElement for temporary effect: " + temporaryEffect.Definition.Name);
			base.AgeTransform.Visible = false;
		}
	}
}
