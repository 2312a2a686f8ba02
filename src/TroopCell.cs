/*
 * Displays one ground-battle troop cell: a count text and tooltip in one of several formats, a
 * life bar tinted in the empire color, and markers showing whether a focused troop is strong
 * against this one or the reverse. Refresh stores the client object and the troop that
 * RefreshHighlight and the hover callbacks read later. Hover is forwarded to the client by message
 * and mirrored on a linked damage cell, which each Refresh clears.
 */
using System;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class TroopCell : GuiBehaviour
{
	public enum TroopCountFormat
	{
		Normal,
		Setup,
		Report,
		HealthPercent
	}

	public AgePrimitiveLabel TroopCount;

	public GuiPanel TroopCountPositiveImpact;

	public GuiPanel TroopCountNegativeImpact;

	public AgePrimitiveImage TroopLifeBackgroundBar;

	public AgePrimitiveImage TroopLifeRemainingBar;

	public AgeControlHoverArea ForegroundHoverArea;

	private GameObject client;

	public GuiTroop GuiTroop { get; private set; }

	public int MaxTroopCount { get; set; }

	public bool IsOnLeft { get; private set; }

	public TroopDamageGaugeCell LinkedDamageCell { get; set; }

	protected float Health { get; set; }

	public virtual void Refresh(GameObject client, GuiTroop guiTroop, int initialUnitCount, int finalUnitCount, TroopCountFormat format, bool isOnLeft)
	{
		this.client = client;
		GuiTroop = guiTroop;
		// Health is the surviving fraction clamped to 0..1; for example, 3 of 4 units left gives
		// 0.75, and no initial units gives 0.
		Health = Mathf.Clamp01((initialUnitCount > 0) ? ((float)finalUnitCount / (float)initialUnitCount) : 0f);
		RefreshTroopCount(guiTroop, initialUnitCount, finalUnitCount, format);
		if (base.AgeTransform.AgeTooltip != null)
		{
			base.AgeTransform.AgeTooltip.Class = guiTroop.TooltipClass;
			base.AgeTransform.AgeTooltip.Target = guiTroop;
			base.AgeTransform.AgeTooltip.Context = guiTroop.Empire;
		}
		IsOnLeft = isOnLeft;
		if (TroopLifeBackgroundBar != null)
		{
			TroopLifeBackgroundBar.TintColor = guiTroop.Empire.DefaultColor;
		}
		if (TroopLifeRemainingBar != null)
		{
			TroopLifeRemainingBar.TintColor = guiTroop.Empire.DefaultColor;
			// The remaining bar hides when no units started or none survive, and its right edge is
			// set to Health as a percentage.
			TroopLifeRemainingBar.Visible = initialUnitCount > 0 && Health > 0f;
			TroopLifeRemainingBar.AgeTransform.PercentRight = Health * 100f;
		}
		// Any damage cell linked earlier is dropped, so it has to be linked again after each
		// Refresh.
		LinkedDamageCell = null;
	}

	public void RefreshHighlight(GuiTroop focusedGuiTroop, bool on)
	{
		if (TroopCountPositiveImpact == null || TroopCountNegativeImpact == null)
		{
			return;
		}
		bool isPositiveImpact = false;
		bool isNegativeImpact = false;
		if (focusedGuiTroop != null && on)
		{
			switch (focusedGuiTroop.TroopType)
			{
			// Negative marker: this troop's multiplier against the focused troop's type exceeds 1.
			case GroundBattleTroopType.Infantry:
				isNegativeImpact = GuiTroop.MultiplierAgainstInfantry > 1f;
				break;
			case GroundBattleTroopType.Tank:
				isNegativeImpact = GuiTroop.MultiplierAgainstTank > 1f;
				break;
			case GroundBattleTroopType.Plane:
				isNegativeImpact = GuiTroop.MultiplierAgainstPlane > 1f;
				break;
			}
			// Positive marker: the focused troop's multiplier against this troop's type exceeds 1.
			switch (GuiTroop.TroopType)
			{
			case GroundBattleTroopType.Infantry:
				isPositiveImpact = focusedGuiTroop.MultiplierAgainstInfantry > 1f;
				break;
			case GroundBattleTroopType.Tank:
				isPositiveImpact = focusedGuiTroop.MultiplierAgainstTank > 1f;
				break;
			case GroundBattleTroopType.Plane:
				isPositiveImpact = focusedGuiTroop.MultiplierAgainstPlane > 1f;
				break;
			}
		}
		if (isPositiveImpact)
		{
			TroopCountPositiveImpact.Show();
		}
		else
		{
			TroopCountPositiveImpact.Hide();
		}
		if (isNegativeImpact)
		{
			TroopCountNegativeImpact.Show();
		}
		else
		{
			TroopCountNegativeImpact.Hide();
		}
	}

	private void RefreshTroopCount(GuiTroop guiTroop, float initialUnitCount, float finalUnitCount, TroopCountFormat format)
	{
		// A locked troop type shows a dash and the locked description, whatever the format.
		if (!guiTroop.IsUnlocked())
		{
			TroopCount.Text = "-";
			base.AgeTransform.AgeTooltip.Content = "%NotificationGroundBattleSetupLockedTroopTypeDescription";
		}
		else
		{
			switch (format)
			{
			case TroopCountFormat.Setup:
				// Setup with a changed count depends on guiTroop.IsOnLeft, not on the isOnLeft
				// argument. When it is true, the text shows the initial count and the signed
				// difference, so 10 to 12 gives 10 with 2 and a bonus tooltip; otherwise it shows
				// the range 10 - 12.
				if (initialUnitCount != finalUnitCount)
				{
					if (guiTroop.IsOnLeft)
					{
						float difference = finalUnitCount - initialUnitCount;
						TroopCount.Text = string.Format("{0} ({1})", initialUnitCount, difference.ToString(0, raw: false, colorize: true));
						base.AgeTransform.AgeTooltip.Content = Gui.Localize((difference > 0f) ? "%NotificationGroundBattleSetupTroopUnitCountWithBonusDescription" : "%NotificationGroundBattleSetupTroopUnitCountWithMalusDescription", Gui.HighlightText(difference.ToString(0, raw: false, colorize: true)));
					}
					else
					{
						TroopCount.Text = string.Format("{0} - {1}", initialUnitCount, finalUnitCount);
						base.AgeTransform.AgeTooltip.Content = Gui.Localize("%NotificationGroundBattleSetupTroopUnitCountWithRangeDescription");
					}
				}
				else
				{
					TroopCount.Text = initialUnitCount.ToString();
					base.AgeTransform.AgeTooltip.Content = Gui.Localize("%NotificationGroundBattleSetupTroopUnitCountDescription");
				}
				break;
			case TroopCountFormat.Report:
				// Report shows survivors over the starting count, for example 3/4.
				TroopCount.Text = $"{finalUnitCount}/{initialUnitCount}";
				base.AgeTransform.AgeTooltip.Content = "%NotificationGroundBattleSetupTroopUnitCountRemainingDescription";
				break;
			case TroopCountFormat.HealthPercent:
				TroopCount.Text = Health.ToString(0, raw: true);
				base.AgeTransform.AgeTooltip.Content = string.Empty;
				break;
			// Formats without a case here, Normal included, throw.
			default:
				throw new NotSupportedException();
			}
		}
		// The troop's common symbol is appended after every format that does not throw.
		TroopCount.Text += guiTroop.CommonSymbolString;
	}

	private void OnMouseEnterCb()
	{
		if (client != null)
		{
			client.SendMessage("OnMouseEnterTroopCell", this);
		}
		if (LinkedDamageCell != null)
		{
			LinkedDamageCell.HoverArea.SimulateHover(hover: true);
		}
	}

	private void OnMouseLeaveCb()
	{
		if (client != null)
		{
			client.SendMessage("OnMouseLeaveTroopCell", this);
		}
		if (LinkedDamageCell != null)
		{
			LinkedDamageCell.HoverArea.SimulateHover(hover: false);
		}
	}
}
