/*
 * Fills one curiosity effect entry from a CuriosityEffectInfo: title, reward and category labels,
 * and a tooltip either anchored to the entry or following the mouse. The icon goes into the square
 * or the rectangular slot depending on the image's aspect ratio.
 */
using System;
using UnityEngine;

public class CuriosityEffectItem : GuiBehaviour
{
	public AgePrimitiveLabel TitleLabel;

	public AgePrimitiveLabel EffectLabel;

	public AgePrimitiveLabel EffectCategory;

	public AgePrimitiveImage EffectIconSquare;

	public AgePrimitiveImage EffectIconRectangle;

	public AgeTooltip Tooltip;

	public void Refresh(CuriosityEffectInfo effectInfo)
	{
		TitleLabel.Text = effectInfo.CategoryTitle;
		if (effectInfo.TooltipAnchored)
		{
			Tooltip.AnchorMode = AgeTooltipAnchorMode.RelativeToAnchorBounds;
			Tooltip.Anchor = base.AgeTransform;
		}
		else
		{
			Tooltip.AnchorMode = AgeTooltipAnchorMode.FollowMouse;
			Tooltip.Anchor = null;
		}
		Tooltip.Class = effectInfo.TooltipClass;
		Tooltip.Content = effectInfo.TooltipContent;
		Tooltip.Target = effectInfo.TooltipTarget;
		Tooltip.Context = Gui.PlayerEmpire;
		EffectLabel.Text = effectInfo.GetEffectRewardInfo();
		EffectCategory.Text = effectInfo.EffectTypeTitle;
		Texture2D image = effectInfo.Image;
		// A ratio within 0.1 of 1 counts as square. A 64×60 image gives about 1.07 and uses the
		// square slot. A 128×64 image gives 2 and uses the rectangle.
		if (Math.Abs(1f - image.width * 1f / image.height) < 0.1f)
		{
			EffectIconSquare.Visible = true;
			EffectIconSquare.Image = image;
			EffectIconRectangle.Visible = false;
		}
		else
		{
			EffectIconSquare.Visible = false;
			EffectIconRectangle.Visible = true;
			EffectIconRectangle.Image = image;
		}
	}
}
