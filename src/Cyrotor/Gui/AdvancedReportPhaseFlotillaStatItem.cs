/*
 * Draws one flotilla's result for one battle phase in the advanced report: a range icon, a gauge
 * comparing the damage dealt by the player flotilla and by its opposing flotilla, and a tooltip.
 * The icon is tinted with the color of whichever side dealt more damage. The tooltip gains a note
 * when either or both flotillas were invisible. Mouse enter and leave are forwarded by message to
 * the client object, with the item as the argument.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using System;
using UnityEngine;

namespace Cyrotor.Gui
{
	using Gui = global::Gui;

	public class AdvancedReportPhaseFlotillaStatItem : GuiBehaviour
	{
		public AgePrimitiveImage RangeIcon;

		public AgeModifierSet RangeIconModifierSet;

		public BattlePowerGauge PowerGauge;

		private GameObject client;

		public int PhaseItemIndex
		{
			get;
			private set;
		}

		public int VisualFlotillaIndex
		{
			get;
			private set;
		}

		public void Refresh(GameObject client, int phaseIndex, EncounterFlotilla playerFlotilla, EncounterFlotilla enemyFlotilla, int phaseItemIndex)
		{
			this.client = client;
			// An invalid player flotilla hides the item and returns before the indices are
			// updated.
			if (!playerFlotilla.IsFlotillaValid)
			{
				base.AgeTransform.Visible = false;
				return;
			}
			base.AgeTransform.Visible = true;
			this.PhaseItemIndex = phaseItemIndex;
			// This is a 1-based number for display, so flotilla index 0 shows as 1.
			VisualFlotillaIndex = playerFlotilla.Index + 1;
			Color teamColor = ((EncounterGroup)playerFlotilla.Parent).Leader.Empire.Color;
			Color teamColor2 = ((EncounterGroup)enemyFlotilla.Parent).Leader.Empire.Color;
			string rangeName = string.Empty;
			if (playerFlotilla.AvailableTargetingRanges != null)
			{
				for (int i = 0; i < playerFlotilla.AvailableTargetingRanges.Length; i++)
				{
					// The range is matched on the report's phase index, while the damage and
					// invisibility properties below use PhaseItemIndex. Only the first matching
					// range is used.
					if (playerFlotilla.AvailableTargetingRanges[i].PhaseIndex == phaseIndex)
					{
						rangeName = playerFlotilla.AvailableTargetingRanges[i].RangeName;
						this.RangeIcon.Image = Gui.GetTexture("FlotillaRange" + rangeName, Gui.ImageSize.Large, null);
						break;
					}
				}
			}
			else
			{
				Gui.LogWarning("No winning Flotilla Range for phase {0} and flotilla {1}", new object[]
				{
					phaseIndex,
					VisualFlotillaIndex
				});
				this.RangeIcon.Image = null;
			}
			// Property names are 1-based: a PhaseItemIndex of 0 reads DamageAppliedPhase1.
			float propertyValue = playerFlotilla.GetPropertyValue("DamageAppliedPhase" + (PhaseItemIndex + 1).ToString());
			float propertyValue2 = enemyFlotilla.GetPropertyValue("DamageAppliedPhase" + (PhaseItemIndex + 1).ToString());
			this.PowerGauge.Refresh(propertyValue, teamColor, propertyValue2, teamColor2, 0.5f, false);
			// Equal damage leaves the icon white; damage of 40 against 25 tints it with the
			// player's color.
			Color tintColor = Color.white;
			if (propertyValue > propertyValue2)
			{
				tintColor = teamColor;
			}
			else if (propertyValue2 > propertyValue)
			{
				tintColor = teamColor2;
			}
			Gui.OverrideTintColorRGBAtRank(this.RangeIconModifierSet, "AgePrimitiveImage", tintColor.r, tintColor.g, tintColor.b, 3);
			base.AgeTransform.AgeTooltip.Content = Gui.Localize("%AdvancedReportFlotillaStatDescription", new object[]
			{
				VisualFlotillaIndex.ToString(),
				Gui.GetLocalizedTitle("FlotillaRange" + rangeName, false),
				(PhaseItemIndex + 1).ToString(),
				Mathf.Floor(propertyValue).ToString(),
				Mathf.Floor(propertyValue2).ToString()
			});
			bool isPlayerFlotillaInvisible = playerFlotilla.GetPropertyValue("AttackingFlotillaInvisibilityStatusPhase" + (PhaseItemIndex + 1).ToString()) > 0f;
			bool isEnemyFlotillaInvisible = enemyFlotilla.GetPropertyValue("AttackingFlotillaInvisibilityStatusPhase" + (PhaseItemIndex + 1).ToString()) > 0f;
			// The early returns keep the tooltip to exactly one invisibility note, and the
			// both-sides case is checked first.
			if (isPlayerFlotillaInvisible && isEnemyFlotillaInvisible)
			{
				AgeTooltip ageTooltip = base.AgeTransform.AgeTooltip;
				ageTooltip.Content = ageTooltip.Content + "\n\n" + Gui.Localize("%AdvancedReportBothFlotillasInvisibleDescription");
				return;
			}
			if (isPlayerFlotillaInvisible)
			{
				AgeTooltip ageTooltip2 = base.AgeTransform.AgeTooltip;
				ageTooltip2.Content = ageTooltip2.Content + "\n\n" + Gui.Localize("%AdvancedReportPlayerFlotillaInvisibleDescription");
				return;
			}
			if (isEnemyFlotillaInvisible)
			{
				AgeTooltip ageTooltip3 = base.AgeTransform.AgeTooltip;
				ageTooltip3.Content = ageTooltip3.Content + "\n\n" + Gui.Localize("%AdvancedReportEnemyFlotillaInvisibleDescription");
			}
		}

		private void OnMouseEnterCb(GameObject obj = null)
		{
			// Refresh assigns client before anything else, so hover events are dropped only while
			// no client has been given.
			if (this.client != null)
			{
				this.client.SendMessage("OnMouseEnterFlotillaStatItem", this);
			}
		}

		private void OnMouseLeaveCb(GameObject obj = null)
		{
			if (this.client != null)
			{
				this.client.SendMessage("OnMouseLeaveFlotillaStatItem", this);
			}
		}
	}
}
