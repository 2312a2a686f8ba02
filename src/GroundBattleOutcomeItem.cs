/*
 * Displays one selectable ground battle outcome as a card with a title, image, description and
 * toggle. Refresh stores the outcome and checks it against the battle. The toggle and double-click
 * callbacks report that stored outcome to the enclosing outcome selection window and differ only
 * in the flag they pass.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GroundBattleOutcomeItem : GuiBehaviour
{
	public GroundBattleOutcomeDefinition GroundBattleOutcomeDefinition
	{
		get;
		private set;
	}

	public void Refresh(GroundBattleOutcomeDefinition outcome, GroundBattle groundBattle, bool toggledOn, bool cropLeft)
	{
		this.GroundBattleOutcomeDefinition = outcome;
		string description = outcome.GetDescription(groundBattle);
		// The list is reused between refreshes, so it is emptied before IsValid appends this
		// outcome's failures.
		this.failureInfos.Clear();
		if (!outcome.IsValid(groundBattle, this.failureInfos))
		{
			// An invalid outcome that carries the discard flag is hidden. Other invalid outcomes
			// stay visible, but their toggle is disabled and a tooltip lists their failures.
			if (FailureInfo.ContainsFlag(FailureInfo.DiscardFlag, this.failureInfos))
			{
				base.AgeTransform.Visible = false;
			}
			else
			{
				base.AgeTransform.Visible = true;
			}
			this.Toggle.Enable = false;
			base.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(string.Empty, this.failureInfos, Gui.Rounding.None);
		}
		else
		{
			base.AgeTransform.Visible = true;
			this.Toggle.Enable = true;
			// A valid outcome drops any tooltip left over from an earlier invalid state.
			base.AgeTransform.AgeTooltip.ReleaseData();
		}
		this.Description.Text = description;
		this.Title.Text = Gui.GetTitle(outcome.Name);
		this.Image.Image = Gui.GetTexture(outcome.Name, Gui.ImageSize.Large, null);
		this.Toggle.State = toggledOn;
		// With cropLeft, the corners shift by one pixel and both backgrounds use the left-cropped
		// texture.
		this.Corners.PixelMarginLeft = ((!cropLeft) ? 0f : 1f);
		this.HeaderBackground.Image = ((!cropLeft) ? this.NormalBackgroundTexture : this.LeftCroppedBackgroundTexture);
		this.DescriptionBackground.Image = ((!cropLeft) ? this.NormalBackgroundTexture : this.LeftCroppedBackgroundTexture);
	}

	public void Unbind()
	{
		this.GroundBattleOutcomeDefinition = null;
	}

	public void OnToggleCb(GameObject obj = null)
	{
		GroundBattleOutcomeSelectionNotificationWindow componentInParent = base.GetComponentInParent<GroundBattleOutcomeSelectionNotificationWindow>();
		Gui.AssertNotNull(componentInParent);
		componentInParent.OnSelectOutcome(this.GroundBattleOutcomeDefinition, false);
	}

	public void OnDoubleClickCb(GameObject obj = null)
	{
		GroundBattleOutcomeSelectionNotificationWindow componentInParent = base.GetComponentInParent<GroundBattleOutcomeSelectionNotificationWindow>();
		Gui.AssertNotNull(componentInParent);
		componentInParent.OnSelectOutcome(this.GroundBattleOutcomeDefinition, true);
	}

	public AgeControlToggle Toggle;

	public AgePrimitiveLabel Title;

	public AgePrimitiveImage Image;

	public AgePrimitiveLabel Description;

	public AgeTransform FrameSeparatorLeft;

	public AgeTransform Corners;

	public AgePrimitiveImage HeaderBackground;

	public AgePrimitiveImage DescriptionBackground;

	public Texture2D NormalBackgroundTexture;

	public Texture2D LeftCroppedBackgroundTexture;

	private List<FailureInfo> failureInfos = new List<FailureInfo>();
}
