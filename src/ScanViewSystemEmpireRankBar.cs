/*
 * Draws one bar of the empire rank graph, with an animated height, a ribbon, a circle and a
 * localized rank title. Bind sets the icon from a caption element once, Refresh applies a rank and
 * Reset hides the rank markers.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ScanViewSystemEmpireRankBar : GuiBehaviour
{
	public AgeModifierSet RankAnimation;
	public AgePrimitiveImage BarImage;
	public AgePrimitiveImage RibbonImage;
	public AgePrimitiveArc CircleImage;
	public AgePrimitiveLabel Rank;
	public AgePrimitiveImage Icon;

	public ScanViewCaptionItemGuiElement GuiElement { get; private set; }

	public void Bind(ScanViewCaptionItemGuiElement guiElement)
	{
		this.GuiElement = guiElement;
		this.Icon.Image = Gui.GetTexture(guiElement, Gui.ImageSize.Small);
		this.Icon.TintColor = guiElement.Color;
	}

	public void Refresh(int rank, int maxValue)
	{
		Gui.Log("[SystemDebug] Refresh ({0}/{1})", rank, maxValue);

		// Rank 0 is the best. For example, rank 2 out of 4 gives 0.5, and the bar animates to 50.
		// A maxValue of zero or less counts as a full bar.
		float value = maxValue > 0 ? (float)rank / (float)maxValue : 1f;

		// PercentTop is forced to 100 and used as the animation's start value, so each refresh
		// animates again from 100.
		this.RankAnimation.AgeTransform.PercentTop = 100f;
		AgeModifierItem item = this.RankAnimation.ModifierItems[0];
		item.SetValue(0, this.RankAnimation.AgeTransform.PercentTop);
		item.SetValue(1, 100 * value);
		item.StartAnimation();

		this.BarImage.Visible = value < 1f;

		// Rank 0 shows the ribbon and the circle, rank 1 shows only the ribbon, rank 2 shows only
		// the circle, and ranks 3 and above show neither.
		this.RibbonImage.Visible = rank < 2;

		this.CircleImage.AgeTransform.Visible = (rank < 3) && (rank != 1);

		this.Rank.Text = Gui.Localize(string.Format("%EmpireVictoryRank{0}Title", rank));
		// The title is always set from the rank, but it is only shown for ranks below 4.
		this.Rank.Visible = rank < 4;
	}

	public void Reset()
	{
		this.RibbonImage.Visible = false;
		this.CircleImage.AgeTransform.Visible = false;
		this.Rank.Visible = false;
	}
}
