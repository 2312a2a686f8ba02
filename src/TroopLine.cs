/*
 * Fills one troop row: an icon, a unit-count label whose text and tooltip depend on the format,
 * and a life bar sized by the ratio of final to initial units. Refresh computes Health first
 * because RefreshTroopCount reads it for the HealthPercent format.
 */
using Cyrotor;
using Cyrotor.Extensions;
using System;
using UnityEngine;

public class TroopLine : GuiBehaviour
{
	public enum TroopCountFormat
	{
		Normal,
		Setup,
		Report,
		HealthPercent
	}

	public AgePrimitiveImage TroopIcon;

	public AgePrimitiveLabel TroopCount;

	public AgeTooltip TroopCountTooltip;

	public AgePrimitiveImage TroopLifeBackgroundBar;

	public AgeTransform TroopLifeRemainingBar;

	protected float Health
	{
		get;
		set;
	}

	public virtual void Refresh(Empire lookingEmpire, GuiTroop guiTroop, float initialUnitCount, float finalUnitCount, TroopLine.TroopCountFormat format, bool inverted = false)
	{
		// For example, 10 initial and 4 final give 0.4; zero initial units give 0, and more final
		// than initial units clamp to 1.
		this.Health = Mathf.Clamp01((initialUnitCount > 0f) ? (finalUnitCount / initialUnitCount) : 0f);
		this.RefreshTroopCount(lookingEmpire, guiTroop, initialUnitCount, finalUnitCount, format);
		if (base.AgeTransform.AgeTooltip != null)
		{
			base.AgeTransform.AgeTooltip.Target = guiTroop;
			base.AgeTransform.AgeTooltip.Context = guiTroop.Empire;
		}
		this.TroopIcon.Image = guiTroop.GetCommonImage(Gui.ImageSize.Medium);
		if (this.TroopLifeBackgroundBar != null)
		{
			this.TroopLifeBackgroundBar.TintColor = guiTroop.Empire.DefaultColor;
		}
		if (this.TroopLifeRemainingBar != null)
		{
			this.TroopLifeRemainingBar.GetComponent<AgePrimitiveImage>().TintColor = guiTroop.Empire.DefaultColor;
			this.TroopLifeRemainingBar.Visible = (initialUnitCount > 0f && this.Health > 0f);
			// Inverted bars fill from the right: Health 0.4 gives PercentLeft 60 and PercentRight
			// 100, while a normal bar spans 0 to 40.
			this.TroopLifeRemainingBar.PercentLeft = ((!inverted) ? 0f : ((1f - this.Health) * 100f));
			this.TroopLifeRemainingBar.PercentRight = ((!inverted) ? (this.Health * 100f) : 100f);
		}
	}

	protected virtual void RefreshTroopCount(Empire lookingEmpire, GuiTroop guiTroop, float initialUnitCount, float finalUnitCount, TroopLine.TroopCountFormat format)
	{
		// Locked troop types show "-" whatever the format.
		if (!guiTroop.IsUnlocked())
		{
			this.TroopCount.Text = "-";
			this.TroopCountTooltip.Content = "%NotificationGroundBattleSetupLockedTroopTypeDescription";
		}
		else
		{
			switch (format)
			{
			case TroopLine.TroopCountFormat.Setup:
				// With differing counts, the left side shows a bonus (5 and 8 give "5 (+3)") and
				// the other side a range ("5 - 8").
				if (initialUnitCount != finalUnitCount)
				{
					if (guiTroop.IsOnLeft)
					{
						float bonus = finalUnitCount - initialUnitCount;
						this.TroopCount.Text = $"{initialUnitCount} (+{bonus})";
						this.TroopCountTooltip.Content = Gui.Localize("%NotificationGroundBattleSetupTroopUnitCountWithBonusDescription", bonus);
					}
					else
					{
						this.TroopCount.Text = $"{initialUnitCount} - {finalUnitCount}";
						this.TroopCountTooltip.Content = "%NotificationGroundBattleSetupTroopUnitCountWithRangeDescription";
					}
				}
				else
				{
					this.TroopCount.Text = initialUnitCount.ToString();
					this.TroopCountTooltip.Content = "%NotificationGroundBattleSetupTroopUnitCountDescription";
				}
				break;
			case TroopLine.TroopCountFormat.Report:
				this.TroopCount.Text = $"{finalUnitCount}/{initialUnitCount}";
				this.TroopCountTooltip.Content = "%NotificationGroundBattleSetupTroopUnitCountRemainingDescription";
				break;
			case TroopLine.TroopCountFormat.HealthPercent:
				this.TroopCount.Text = this.Health.ToString(0, true, false);
				this.TroopCountTooltip.ReleaseData();
				break;
			default:
				// Any format not handled above, Normal included, throws here, so callers pass
				// Setup, Report or HealthPercent.
				throw new NotImplementedException();
			}
		}
	}
}
