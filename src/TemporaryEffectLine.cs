/*
 * Fills one line of a temporary-effect list with an icon, an optional label and a tooltip, from
 * either a live effect or a bare GuiElement. Each overload hides the line and logs a warning when
 * no GuiElement is found. Icon and Tooltip must be assigned, while Label may be null.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class TemporaryEffectLine : GuiBehaviour
{
	public AgePrimitiveImage Icon;
	public AgePrimitiveLabel Label;
	public AgeTooltip Tooltip;

	public virtual void Refresh(TemporaryEffect temporaryEffect, Empire affectedEmpire, AgeTransform tooltipAnchor, AgeTooltipAnchorMode anchorMode = AgeTooltipAnchorMode.ClassicTooltip)
	{
		// The GuiElement is looked up by the effect definition's name with a "TemporaryEffect"
		// prefix. The wrapper on the next line is created before the null check.
		GuiElement guiElement = Gui.GetGuiElement("TemporaryEffect" + temporaryEffect.Definition.Name);
		GuiTemporaryEffect guiTemporaryEffect = new GuiTemporaryEffect(temporaryEffect.Definition, affectedEmpire, temporaryEffect, true);
		if (guiElement != null)
		{
			this.AgeTransform.Visible = true;
			this.Icon.Image = Gui.GetTexture(guiElement, Gui.ImageSize.Small, null);
			if (this.Label != null)
			{
				// The remaining turns are highlighted and passed as the first argument to the
				// localized title. With 3 turns, the title's {0} becomes the highlighted "3".
				string text = Gui.HighlightText(temporaryEffect.RemainingTurns.ToString());
				this.Label.Text = Gui.Localize(guiElement.Title, new object[]
				{
					text
				});
			}
			// This overload hands the tooltip a class, target and context to render. The other
			// overload sets plain Content only and leaves these untouched.
			this.Tooltip.Class = guiTemporaryEffect.TooltipClass;
			this.Tooltip.Target = guiTemporaryEffect;
			this.Tooltip.Context = temporaryEffect.Context;
			this.Tooltip.Anchor = tooltipAnchor;
			this.Tooltip.AnchorMode = anchorMode;
		}
		else
		{
			Gui.LogWarning("No GuiElement for temporary effect: " + temporaryEffect.Definition.Name);
			this.AgeTransform.Visible = false;
		}
	}

	public virtual void Refresh(GuiElement effectGuiElement)
	{
		if (effectGuiElement != null)
		{
			this.AgeTransform.Visible = true;
			this.Icon.Image = Gui.GetTexture(effectGuiElement, Gui.ImageSize.Small, null);
			if (this.Label != null)
			{
				this.Label.Text = Gui.Localize(effectGuiElement.Title, new object[0]);
			}
			this.Tooltip.Content = Gui.Localize(effectGuiElement.Description, new object[0]);
		}
		else
		{
			Gui.LogWarning("The GuiElement given in parameter is null");
			this.AgeTransform.Visible = false;
		}
	}
}
