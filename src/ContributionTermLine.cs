/*
 * A diplomatic term row that, for quantified terms, lets the player pick an amount through a text
 * field or plus and minus buttons, and reports changes to its client object by sending
 * "OnChangeTermLineQuantity". Button presses only set a pending flag and reset a timer. A
 * coroutine started in Bind steps that timer every 0.1 s and sends the message once the delay
 * passes with no further press, so a burst of clicks becomes one message. Typed text is checked on
 * every edit, then clamped and committed when the field loses focus. Bind shares the pending flag
 * and timer with the coroutine: a change still waiting when Bind runs again is sent at once
 * instead of being dropped.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ContributionTermLine : TermLine
{
	/// <summary>
	/// Lowest accepted amount; the minus button, clamping and validation all refuse anything below
	/// it.
	/// </summary>
	public static readonly float MinimumQuantity = 1f;

	/// <summary>
	/// Seconds the coroutine waits after the last button press before it sends the change.
	/// </summary>
	public static readonly float DelayBeforeUpdateQuantity = 0.5f;

	public AgeTransform ContentTable;

	public AgeTransform NameGroup;

	public AgeTransform ConsequencesIcon;

	public AgeTransform QuantityGroup;

	public AgeControlTextField QuantityTextField;

	public AgeControlButton QuantityMinusButton;

	public AgeControlButton QuantityPlusButton;

	/// <summary>
	/// Minimum text field width before scaling; HandleQuantityTextFieldSizing multiplies it by
	/// AgeUtils.CurrentUpscaleFactor.
	/// </summary>
	public float MinimumQuantityFieldSize = 8f;

	private float currentQuantity;

	/// <summary>
	/// Set by the plus and minus buttons; cleared when the coroutine or Bind sends the change.
	/// </summary>
	private bool quantityHasChanged;

	/// <summary>
	/// Time accumulated since the last button press, advanced only by the coroutine in 0.1 steps.
	/// </summary>
	private float timer;

	private UnityEngine.Coroutine updateQuantityCoroutine;

	/// <summary>
	/// Whether the previous text edit passed validation; OnChangeQuantityCb uses it to decide
	/// whether to drop the last typed character.
	/// </summary>
	private bool lastQuantityChangeValid = true;

	public float CurrentQuantity
	{
		get
		{
			return currentQuantity;
		}
		// Only resource-category terms hold a quantity. Setting one rewrites the field with the
		// floored value and refreshes the labels and button alpha. Any other category forces 0 and
		// leaves the field untouched.
		set
		{
			Gui.AssertNotNull(GuiTerm);
			if (GuiTerm.Category == GuiDiplomaticTerm.TermCategoryResource)
			{
				currentQuantity = value;
				ReplaceQuantityInputText(Mathf.FloorToInt(currentQuantity).ToString());
				RefreshContent();
			}
			else
			{
				currentQuantity = 0f;
			}
		}
	}

	public override void Bind(GameObject client, IGuiDiplomaticTerm guiDiplomaticTerm, bool showAIPreview)
	{
		base.Bind(client, guiDiplomaticTerm, showAIPreview);
		if (GuiTerm.ApplicationMethod == DiplomaticTerm.ApplicationMethod.Symmetrical)
		{
			NameGroup.Arrangement = AgeTableArrangement.MiddleCenter;
		}
		else
		{
			NameGroup.Arrangement = AgeTableArrangement.MiddleLeft;
		}
		// Stops the previous loop so that rebinding never leaves two coroutines counting the same
		// timer.
		if (updateQuantityCoroutine != null)
		{
			StopCoroutine(updateQuantityCoroutine);
		}
		if (GuiTerm.IsQuantified)
		{
			QuantityGroup.Visible = true;
			// A button change still waiting for the delay is sent now, and currentQuantity keeps
			// the player's value instead of being reset to GuiTerm.Amount.
			if (quantityHasChanged)
			{
				quantityHasChanged = false;
				timer = 0f;
				this.client.SendMessage("OnChangeTermLineQuantity", this);
			}
			else
			{
				currentQuantity = GuiTerm.Amount;
			}
			// Leaves text alone while the player is typing in it.
			if (!QuantityTextField.Focused)
			{
				ReplaceQuantityInputText(Mathf.FloorToInt(CurrentQuantity).ToString());
			}
			updateQuantityCoroutine = StartCoroutine(UpdateQuantityCoroutine());
		}
		else
		{
			quantityHasChanged = false;
			QuantityGroup.Visible = false;
			currentQuantity = 0f;
		}
		// Reserves space at the right of the name label for the cost label, plus the quantity
		// group when it is visible, so the name never runs underneath them.
		NameLabel.AgeTransform.PixelMarginRight = CostLabel.AgeTransform.PixelMarginRight + CostLabel.AgeTransform.Width + CostLabel.AgeTransform.PixelMarginLeft;
		if (QuantityGroup.Visible)
		{
			NameLabel.AgeTransform.PixelMarginRight += QuantityGroup.PixelMarginRight + QuantityGroup.Width + QuantityGroup.PixelMarginLeft;
		}
		RefreshContent();
	}

	public void RefreshContent()
	{
		if (GuiTerm == null)
		{
			Gui.LogError("No ContractTerm bound to the ContributionTermLine");
			return;
		}
		RefreshNameLabel();
		RefreshConsequences();
		NameGroup.ArrangeChildren(forceUpdateTransform: false);
		// Buttons drop to 0.5 alpha when they cannot move. Minus dims at or below MinimumQuantity
		// and plus dims at or above the stock. With stock 10 and quantity 10, minus stays at 1 and
		// plus dims. With no stock, both dim.
		if (GuiTerm.Category == GuiDiplomaticTerm.TermCategoryResource)
		{
			if (GuiTerm.ResourceStockValue > 0f)
			{
				QuantityMinusButton.AgeTransform.Alpha = ((CurrentQuantity > MinimumQuantity) ? 1f : 0.5f);
				QuantityPlusButton.AgeTransform.Alpha = ((CurrentQuantity < GuiTerm.ResourceStockValue) ? 1f : 0.5f);
			}
			else
			{
				QuantityMinusButton.AgeTransform.Alpha = 0.5f;
				QuantityPlusButton.AgeTransform.Alpha = 0.5f;
			}
		}
		ContentTable.ArrangeChildren(forceUpdateTransform: false);
	}

	protected override void RefreshNameLabel()
	{
		NameLabel.Text = GuiTerm.Title;
		if (GuiTerm.IsQuantified)
		{
			// Shows the stock left after the offer: with stock 50 and quantity 12, the title is
			// followed by the formatted 38.
			NameLabel.Text += string.Format(" ({0})", Gui.FormatAmount(GuiTerm.ResourceStockValue - CurrentQuantity, true, true, false));
		}
	}

	protected override string GetCostString()
	{
		return "(" + base.GetCostString() + ")";
	}

	protected override void BuildGuiDiplomaticConsequences()
	{
		base.BuildGuiDiplomaticConsequences();
		BuildDeclareWarConsequences();
		BuildFactionPactConsequences();
		BuildStarSystemExchangeConsequences();
		if (GuiTerm is GuiDiplomaticTerm guiDiplomaticTerm)
		{
			// A JoinAlliance term uses the join description; any other GuiDiplomaticTerm uses the
			// propose description.
			string description = ((!(guiDiplomaticTerm.Term is DiplomaticTermAlliance_JoinAlliance)) ? "%NegotiationModalWindowProposeAllianceConsequencesDescription" : "%NegotiationModalWindowJoinAllianceConsequencesDescription");
			BuildAllianceConsequences(guiDiplomaticTerm.Term.EmpireWhichReceives, description);
		}
	}

	/// <summary>
	/// Runs on each edit. When this edit and the previous one are both invalid, the last character
	/// is removed, so a second bad keystroke in a row is undone. The first invalid edit stays
	/// visible, tinted red with a tooltip by CheckQuantityValidity.
	/// </summary>
	private void OnChangeQuantityCb(GameObject obj)
	{
		bool isQuantityValid = CheckQuantityValidity();
		if (!lastQuantityChangeValid && !isQuantityValid && QuantityTextField.Label.Text.Length > 0)
		{
			QuantityTextField.Label.Text = QuantityTextField.Label.Text.Remove(QuantityTextField.Label.Text.Length - 1);
		}
		lastQuantityChangeValid = isQuantityValid;
		HandleQuantityTextFieldSizing();
	}

	/// <summary>
	/// Empties the field so a fresh value can be typed, and resets the validity flag so the first
	/// edit is never trimmed.
	/// </summary>
	private void OnQuantityFocusGainCb(GameObject obj)
	{
		ReplaceQuantityInputText(string.Empty);
		lastQuantityChangeValid = true;
	}

	private void OnQuantityFocusLostCb(GameObject obj)
	{
		if (GuiTerm != null && GuiTerm.Category == GuiDiplomaticTerm.TermCategoryResource)
		{
			// Commits or reverts the typed value. The white tint is restored because
			// CheckQuantityValidity may have left it red.
			ChangeQuantityIfValid();
			lastQuantityChangeValid = true;
			QuantityTextField.Label.TintColor = Color.white;
		}
	}

	private void OnValidateQuantityCb(GameObject obj)
	{
		// Only clears keyboard focus; the value itself is committed in the focus-lost handling.
		AgeManager.Instance.FocusedControl = null;
	}

	private void ChangeQuantityIfValid()
	{
		// Clamping first turns out-of-range input into the nearest allowed value instead of
		// rejecting it. With stock 30, typing 45 becomes 30. Text that does not parse reverts to
		// the current quantity.
		ClampEnteredQuantity();
		if (CheckQuantityValidity())
		{
			float.TryParse(QuantityTextField.Label.Text, out var result);
			CurrentQuantity = result;
			if (client != null)
			{
				client.SendMessage("OnChangeTermLineQuantity", this);
			}
		}
		else
		{
			ReplaceQuantityInputText(Mathf.FloorToInt(CurrentQuantity).ToString());
		}
	}

	/// <summary>
	/// Checks run in order: not a number, below the minimum, above the player's stock, then over
	/// the other empire's capacity. With the other empire at 80 of 100, own stock 50 and 30 typed,
	/// the text becomes 20.
	/// </summary>
	private void ClampEnteredQuantity()
	{
		if (!float.TryParse(QuantityTextField.Label.Text, out var result))
		{
			ReplaceQuantityInputText(Mathf.FloorToInt(CurrentQuantity).ToString());
		}
		else if (result < MinimumQuantity)
		{
			ReplaceQuantityInputText(MinimumQuantity.ToString());
		}
		else if (result > GuiTerm.ResourceStockValue)
		{
			ReplaceQuantityInputText(Mathf.FloorToInt(GuiTerm.ResourceStockValue).ToString());
		}
		else if (GuiTerm.OtherEmpireResourceStockValue + result > GuiTerm.OtherEmpireResourceMaxValue)
		{
			ReplaceQuantityInputText(Mathf.FloorToInt(GuiTerm.OtherEmpireResourceMaxValue - GuiTerm.OtherEmpireResourceStockValue).ToString());
		}
	}

	/// <summary>
	/// Besides the result, it tints the label red and sets a tooltip key for the first rule that
	/// fails, or white with no tooltip when valid. Empty text is tested before parsing so it gets
	/// its own message. Any non-resource term is always invalid.
	/// </summary>
	private bool CheckQuantityValidity()
	{
		if (GuiTerm == null)
		{
			return false;
		}
		if (GuiTerm.Category != GuiDiplomaticTerm.TermCategoryResource)
		{
			return false;
		}
		bool isNumber = float.TryParse(QuantityTextField.Label.Text, out var result);
		QuantityTextField.Label.TintColor = Color.red;
		if (QuantityTextField.Label.Text.Trim().Length == 0)
		{
			QuantityTextField.AgeTransform.AgeTooltip.Content = "%NegotiationQuantityCannotBeEmpty";
			return false;
		}
		if (!isNumber)
		{
			QuantityTextField.AgeTransform.AgeTooltip.Content = "%NegotiationQuantityContainsInvalidChars";
			return false;
		}
		if (result < MinimumQuantity)
		{
			QuantityTextField.AgeTransform.AgeTooltip.Content = "%NegotiationQuantityCannotBeEmpty";
			return false;
		}
		if (result > GuiTerm.ResourceStockValue)
		{
			QuantityTextField.AgeTransform.AgeTooltip.Content = "%NegotiationQuantityHigherThanStock";
			return false;
		}
		if (GuiTerm.OtherEmpireResourceStockValue + result > GuiTerm.OtherEmpireResourceMaxValue)
		{
			QuantityTextField.AgeTransform.AgeTooltip.Content = "%NegotiationQuantityHigherThanMax";
			return false;
		}
		QuantityTextField.Label.TintColor = Color.white;
		QuantityTextField.AgeTransform.AgeTooltip.Content = null;
		return true;
	}

	private void OnQuantityMinusCb(GameObject obj)
	{
		// Steps down by 1 only while the result stays at or above MinimumQuantity. It resets the
		// timer so the coroutine keeps waiting while clicks continue.
		if (CurrentQuantity - 1f >= MinimumQuantity)
		{
			CurrentQuantity -= 1f;
			quantityHasChanged = true;
			timer = 0f;
		}
	}

	private void OnQuantityPlusCb(GameObject obj)
	{
		float increasedQuantity = CurrentQuantity + 1f;
		// The step must fit both the player's stock and the other empire's remaining capacity:
		// with the other empire at 99 of 100, the amount can never exceed 1.
		if (increasedQuantity <= GuiTerm.ResourceStockValue && GuiTerm.OtherEmpireResourceStockValue + increasedQuantity <= GuiTerm.OtherEmpireResourceMaxValue)
		{
			CurrentQuantity += 1f;
			quantityHasChanged = true;
			timer = 0f;
		}
	}

	private void ReplaceQuantityInputText(string newText)
	{
		QuantityTextField.AdvancedReplaceInputText(newText);
		HandleQuantityTextFieldSizing();
	}

	/// <summary>
	/// Sizes the label to its text, and the field to that width or the scaled minimum, whichever is
	/// larger, plus the label margins. It then re-lays out the group and the table.
	/// </summary>
	private void HandleQuantityTextFieldSizing()
	{
		AgeTransform ageTransform = QuantityTextField.Label.AgeTransform;
		float textWidth = QuantityTextField.Label.ComputeTextWidth(QuantityTextField.Label.Text, ignoreTruncation: true);
		ageTransform.Width = textWidth;
		QuantityTextField.AgeTransform.Width = Mathf.Max(textWidth, MinimumQuantityFieldSize * AgeUtils.CurrentUpscaleFactor()) + ageTransform.PixelMarginLeft + ageTransform.PixelMarginRight;
		QuantityGroup.ArrangeChildren(forceUpdateTransform: false);
		ContentTable.ArrangeChildren(forceUpdateTransform: false);
	}

	/// <summary>
	/// Loops while the row is visible and clears its handle on exit, so Bind can tell that none is
	/// running.
	/// </summary>
	private IEnumerator UpdateQuantityCoroutine()
	{
		while (base.AgeTransform.Visible)
		{
			if (quantityHasChanged)
			{
				timer += 0.1f;
				if (timer > DelayBeforeUpdateQuantity)
				{
					quantityHasChanged = false;
					timer = 0f;
					client.SendMessage("OnChangeTermLineQuantity", this);
				}
			}
			// The 0.1 s wait matches the 0.1 added to the timer above.
			yield return Cyrotor.Coroutine.WaitForSeconds(0.1f);
		}
		updateQuantityCoroutine = null;
	}
}
