/*
 * Draws one honor threshold band as a slice of the empire honor gauge and, optionally, the honor
 * action tied to that band. Refresh widens the slice in proportion to the band's span, fills it
 * with the part of the honor stock that lies inside the band, and previews next turn's change.
 * RefreshHonorAction sets the action button, countdown and highlight depending on whether the
 * action is already running. Start hides the button until RefreshHonorAction shows it. Clicks are
 * sent to the client object along with the bound GuiHonorAction.
 */
namespace Cyrotor.Gui
{
	using Cyrotor;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Gui;
	using Cyrotor.Unity.Simulation;
	using Cyrotor.Unity.View;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;

	public class HonorGaugeSegment : ProgressGauge
	{
		public AgeTransform GaugeGroup;

		public AgeTransform GaugeBackground;

		[Header("Honor Action Section")]
		public AgeControlButton ActionButton;

		public AgeTooltip ActionTooltip;

		public AgeTransform ActiveActionAnimatedFeedback;

		public AgePrimitiveImage ActionIcon;

		public AgePrimitiveLabel RemainingTurnsLabel;

		private GameObject client;

		/// <summary>
		/// This list is reused: it is cleared on each RefreshHonorAction and filled only when the
		/// action is not running, so a running action shows no failure text.
		/// </summary>
		private List<FailureInfo> failureInfos = new List<FailureInfo>();

		public GuiHonorAction GuiHonorAction
		{
			get;
			private set;
		}

		public void Refresh(HonorThresholdDefinition honorThresholdDefinition, Empire empire, float width, GuiSimulationProperty guiSimulationPropery)
		{
			GuiResource guiResource = global::Gui.GuiWrapperProviderService.GetGuiResource(DepartmentOfTheTreasury.Resources.EmpireHonor);
			((AgePrimitive)((Component)this.MainGauge).GetComponent<AgePrimitiveImage>()).TintColor = guiResource.Color;
			// A negative bound counts as open: the minimum falls back to 0 and the maximum to 100.
			// The span is then clamped to the range 0 to 100.
			float bandMin = (honorThresholdDefinition.MinValue >= 0f) ? honorThresholdDefinition.MinValue : 0f;
			float bandMax = ((honorThresholdDefinition.MaxValue >= 0f) ? honorThresholdDefinition.MaxValue : 100f);
			float bandSpan = Mathf.Clamp(bandMax - bandMin, 0f, 100f);
			float widthRatio = bandSpan / 100f;
			// The slice width is the span's share of 100. A band of 20 to 50 in a 300-wide gauge
			// gives a span of 30, a ratio of 0.3 and a width of 90.
			this.AgeTransform.Width = width * widthRatio;
			// An empty band draws an empty gauge and hides its background. This also keeps the
			// divisions by span below from dividing by zero.
			if (widthRatio == 0f)
			{
				base.Refresh(0f, 1f, 0f, 0f);
				this.GaugeBackground.Visible = false;
			}
			else
			{
				float empireHonorStock = ((SimulationObjectWrapper)empire).GetPropertyValue(SimulationProperties.Empire.EmpireHonorStock);
				float stockInBand = Mathf.Clamp(empireHonorStock - bandMin, 0f, bandSpan);
				float fillRatio = stockInBand / bandSpan;
				float netEmpireHonor = ((SimulationObjectWrapper)empire).GetPropertyValue(SimulationProperties.Empire.NetEmpireHonor);
				float previewChange = 0f;
				float previewRatio = 0f;
				float nextTurnStock = empireHonorStock + netEmpireHonor;
				// Inside the band, the preview is the net change clamped so the fill stays between
				// 0 and 1. A stock of 35 and a net change of -20 in a band of 20 to 50 give a fill
				// of 0.5 and a preview of -15, a ratio of -0.5.
				if (empireHonorStock >= bandMin && empireHonorStock <= bandMax)
				{
					previewChange = Mathf.Clamp(netEmpireHonor, stockInBand * -1f, bandSpan - stockInBand);
					previewRatio = previewChange / bandSpan;
				}
				else if (nextTurnStock >= bandMin && nextTurnStock <= bandMax)
				{
					// A stock outside the band that lands inside it next turn previews a drop from
					// the band maximum. A stock of 60 with a net change of -20 lands at 40, so the
					// full slice previews -10, a ratio of -1/3.
					previewChange = Mathf.Clamp(bandMax - nextTurnStock, 0f, bandSpan) * -1f;
					previewRatio = previewChange / bandSpan;
				}
				// Limits of 0 and 1 make the gauge work in ratios of the slice.
				base.Refresh(0f, 1f, fillRatio, previewRatio);
				this.GaugeBackground.Visible = true;
			}
			this.GaugeGroup.AgeTooltip.Class = guiSimulationPropery.TooltipClass;
			this.GaugeGroup.AgeTooltip.Target = guiSimulationPropery;
			this.GaugeGroup.AgeTooltip.Context = ((SimulationObjectWrapper)empire).SimulationObject;
		}

		public void RefreshHonorAction(GuiHonorAction guiHonorAction, Empire empire, GameObject client)
		{
			global::Gui.AssertNotNull(guiHonorAction);
			this.GuiHonorAction = guiHonorAction;
			this.client = client;
			this.failureInfos.Clear();
			this.ActionIcon.Image = this.GuiHonorAction.GetImage(global::Gui.ImageSize.SmallExtended);
			DepartmentOfLabour agency = empire.GetAgency<DepartmentOfLabour>();
			global::Gui.AssertNotNull(agency);
			EntityAction entityActionByDefinition = agency.GetEntityActionByDefinition(this.GuiHonorAction.EntityActionDefinition);
			if (entityActionByDefinition != null)
			{
				this.ActiveActionAnimatedFeedback.Visible = true;
				this.ActionButton.Visible = true;
				this.ActionButton.Enable = false;
				if (this.GuiHonorAction.RemainingTurns > 0f)
				{
					this.RemainingTurnsLabel.Visible = true;
					this.RemainingTurnsLabel.Text = string.Format("{0}[turn]", this.GuiHonorAction.RemainingTurns);
					// On the last remaining turn, the label and icon animate. The running check
					// keeps a later refresh from restarting the animation.
					if (this.GuiHonorAction.RemainingTurns == 1f)
					{
						if (!this.ActionIcon.AgeTransform.ModifiersRunning)
						{
							AgeTransform ageTransform = this.RemainingTurnsLabel.AgeTransform;
							ageTransform.StartAllModifiers(true, false);
							AgeTransform ageTransform2 = this.ActionIcon.AgeTransform;
							ageTransform2.StartAllModifiers(true, false);
						}
					}
					else
					{
						AgeTransform ageTransform3 = this.RemainingTurnsLabel.AgeTransform;
						ageTransform3.ResetAllModifiers(true, false, true);
						AgeTransform ageTransform4 = this.ActionIcon.AgeTransform;
						ageTransform4.ResetAllModifiers(true, false, true);
					}
				}
				else
				{
					this.RemainingTurnsLabel.Visible = false;
					AgeTransform ageTransform5 = this.RemainingTurnsLabel.AgeTransform;
					ageTransform5.ResetAllModifiers(true, false, true);
					AgeTransform ageTransform6 = this.ActionIcon.AgeTransform;
					ageTransform6.ResetAllModifiers(true, false, true);
				}
			}
			else
			{
				ICursorService service = Services.GetService<ICursorService>();
				global::Gui.AssertNotNull(service);
				// The slice is highlighted while the current cursor is an honor-action cursor
				// whose GuiHonorAction has the same name as this one.
				this.ActiveActionAnimatedFeedback.Visible = (service.CurrentCursor is HonorActionCursor && ((HonorActionCursor)service.CurrentCursor).GuiHonorAction.Name == this.GuiHonorAction.Name);
				// CanBeExecuted also fills failureInfos, which become the tooltip content below.
				bool canExecuteAction = this.GuiHonorAction.EntityActionDefinition.CanBeExecuted(empire, this.failureInfos, null);
				this.ActionButton.Visible = true;
				this.ActionButton.Enable = canExecuteAction;
				this.RemainingTurnsLabel.Visible = false;
				AgeTransform ageTransform7 = this.RemainingTurnsLabel.AgeTransform;
				ageTransform7.ResetAllModifiers(true, false, true);
				AgeTransform ageTransform8 = this.ActionIcon.AgeTransform;
				ageTransform8.ResetAllModifiers(true, false, true);
			}
			this.ActionTooltip.Class = this.GuiHonorAction.TooltipClass;
			this.ActionTooltip.Context = global::Gui.PlayerEmpire;
			this.ActionTooltip.Target = this.GuiHonorAction;
			this.ActionTooltip.Content = global::Gui.FormatFailureInfos(string.Empty, this.failureInfos, global::Gui.Rounding.None);
		}

		protected override IEnumerator Start()
		{
			// Waits for the base Start to finish before hiding the button.
			yield return base.Start();
			if (this.ActionButton != null)
			{
				this.ActionButton.Visible = false;
			}
		}

		protected override float GetDiffGaugeSize(float minimumLimit, float maximumLimit, float diffValue)
		{
			// The preview bar is sized from GaugeGroup's extent. A diff of -0.5 over limits 0 to
			// 1, with a 90-wide group, gives 45; the result is never below DiffGaugeMinimumSize.
			float value = Mathf.Abs(diffValue) / (maximumLimit - minimumLimit);
			if (this.Vertical)
			{
				return Mathf.Max(this.GaugeGroup.Height * value, this.DiffGaugeMinimumSize);
			}
			return Mathf.Max(this.GaugeGroup.Width * value, this.DiffGaugeMinimumSize);
		}

		private void OnClickHonorActionCb(GameObject obj)
		{
			global::Gui.AssertNotNull(obj);
			if (this.client != null)
			{
				this.client.SendMessage("OnClickHonorAction", this.GuiHonorAction);
			}
		}
	}
}
