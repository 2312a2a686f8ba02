/*
 * Drives one card of the accordion. Bind fills its title, background image and tooltip from the
 * data and collapses it. The owning slider then calls SetupAnimations once layout is done, and
 * calls ExtendCard, MinimizeCard, MoveCardLeft and MoveCardRight as the active card changes.
 * Clicks and double-clicks are forwarded by SendMessage to the client object passed to Bind, which
 * AccordionSlider sets to its own GameObject.
 */
using Cyrotor;
using System;
using UnityEngine;

public class AccordionSliderCard : GuiBehaviour
{
	public IAccordionSliderCardData Data { get; private set; }

	public int Index { get; private set; }

	public virtual void Bind(IAccordionSliderCardData data, int index, int cardCount, GameObject client)
	{
		this.Data = data;
		this.Index = index;
		this.cardCount = cardCount;
		this.client = client;
		if (this.TitleLabel != null)
		{
			// The title is shown one word per line; a word wider than the label is truncated with
			// '.' in place in the array.
			string[] titleWords = data.Title.Split(new char[]
			{
				' '
			});
			for (int i = 0; i < titleWords.Length; i++)
			{
				string titleWord = titleWords[i];
				float titleWordWidth = this.TitleLabel.ComputeTextWidth(titleWord, true);
				float width = this.TitleLabel.AgeTransform.Width;
				if (titleWordWidth > width)
				{
					AgeUtils.TruncateString(titleWord, this.TitleLabel, ref titleWords[i], '.');
				}
			}
			this.TitleLabel.Text = string.Join("\n", titleWords);
		}
		if (this.BackgroundImage != null)
		{
			this.BackgroundImage.Image = this.Data.GetImage(Gui.ImageSize.Large);
		}
		if (this.Tooltip != null)
		{
			this.Tooltip.ReleaseData();
			this.Tooltip.Class = this.Data.TooltipClass;
			// An empty or default tooltip class shows the plain description; any other class
			// receives the data object as its target.
			if (string.IsNullOrEmpty(this.Data.TooltipClass) || (StaticString)this.Data.TooltipClass == Cyrotor.Unity.Gui.GuiTooltipController.DefaultTooltipClass)
			{
				this.Tooltip.Content = this.Data.Description;
			}
			else
			{
				this.Tooltip.Target = this.Data;
			}
		}
		this.MinimizeCard(true);
	}

	public virtual void Unbind()
	{
		this.Data = null;
		this.client = null;
	}

	public void SetupAnimations()
	{
		// The translation runs from the laid-out X to X minus the extended group's width, e.g. X
		// 400 with width 250 gives EndX 150; MoveCardLeft goes toward EndX, MoveCardRight back
		// toward StartX.
		float x = base.AgeTransform.X;
		float width = this.ExtendedGroup.Width;
		this.TranslateModifier.StartX = x;
		this.TranslateModifier.EndX = x - width;
	}

	public void Preselect()
	{
		this.Toggle.State = true;
		base.AgeTransform.AgeFirstModifierSet.ResetModifiers(false, true);
		this.SetArrowPosition(this.Index, true);
	}

	public void ExtendCard(int sourceCardIndex, bool instant = false)
	{
		this.Toggle.State = true;
		if (instant)
		{
			base.AgeTransform.AgeFirstModifierSet.ResetModifiers(false, true);
		}
		else
		{
			base.AgeTransform.AgeFirstModifierSet.StartModifiers(true);
		}
		this.SetArrowPosition(sourceCardIndex, instant);
	}

	public void MinimizeCard(bool instant = false)
	{
		this.Toggle.State = false;
		if (instant)
		{
			base.AgeTransform.AgeFirstModifierSet.ResetModifiers(true, true);
		}
		else
		{
			base.AgeTransform.AgeFirstModifierSet.StartModifiers(false);
		}
	}

	public void MoveCardLeft(bool instant = false)
	{
		if (instant)
		{
			this.TranslateModifier.ResetToEndAndUpdate();
		}
		else
		{
			this.TranslateModifier.StartAnimation();
		}
	}

	public void MoveCardRight(bool instant = false)
	{
		if (instant)
		{
			this.TranslateModifier.ResetAndUpdate();
		}
		else
		{
			this.TranslateModifier.StartAnimationReverse();
		}
	}

	private void SetArrowPosition(int sourceIndex, bool instant = false)
	{
		if (this.Arrow != null)
		{
			if (this.cardCount > 0)
			{
				this.Arrow.Visible = true;
				// Example: height 300, arrow 20 and upscale factor 1.5 give freeHeight 280; with 4
				// cards, index 2 lands at 140 and a source index of 0 starts at 0, so the arrow
				// slides from the previous card's slot to this one's.
				float freeHeight = (base.AgeTransform.Height - this.Arrow.Height) * (1.5f / AgeUtils.CurrentUpscaleFactor());
				float targetY = (float)this.Index / (float)this.cardCount * freeHeight;
				float sourceY = (float)sourceIndex / (float)this.cardCount * freeHeight;
				this.Arrow.AgeFirstModifierSet.Animate("AgeTransform", "Y", sourceY, targetY, instant);
			}
			else
			{
				this.Arrow.Visible = false;
			}
		}
	}

	private void OnToggleCb(GameObject obj = null)
	{
		// client is null after Unbind, so clicks on an unbound card are dropped.
		if (this.client != null)
		{
			this.client.SendMessage("OnToggleSliderCard", this);
		}
	}

	private void OnDoubleClickCb(GameObject obj = null)
	{
		if (this.client != null)
		{
			this.client.SendMessage("OnDoubleClickSliderCard", this);
		}
	}

	[Header("Common")]
	public AgeControlToggle Toggle;

	public AgeTooltip Tooltip;

	public AgeModifierPosition TranslateModifier;

	[Header("Header")]
	public AgeTransform HeaderGroup;

	public AgePrimitiveLabel TitleLabel;

	public AgeTransform Arrow;

	[Header("Extended")]
	public AgeTransform ExtendedGroup;

	public AgePrimitiveImage BackgroundImage;

	private GameObject client;

	private int cardCount;
}
