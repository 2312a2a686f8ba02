/*
 * Builds one phase column of the advanced battle report. Refresh stores the phase report and both
 * encounter groups. It pairs up to three non-reinforcement player flotillas with the enemy
 * flotillas at the same slots, then sets the Roman-numeral title and morale markers. It then
 * creates one stat item per pair and places each at its flotilla's vertical position. A null phase
 * report disables the item and hides its contents.
 */
using Cyrotor;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cyrotor.Gui
{
	using Gui = global::Gui;

	public class AdvancedReportPhaseItem : GuiBehaviour
	{
		public Transform FlotillaStatItemPrefab;

		public AgeTransform PhaseNameGroup;

		public AgePrimitiveLabel PhaseNameLabel;

		public AgeTransform FlotillaStatItemContainer;

		public AgePrimitiveLabel MoraleBonusLabel;

		private GameObject client;

		/// <summary>
		/// This list runs parallel to the player list: entry i of the enemy list is the opponent of
		/// entry i of the player list.
		/// </summary>
		private List<EncounterFlotilla> filteredPlayerFlotillas = new List<EncounterFlotilla>();

		private List<EncounterFlotilla> filteredEnemyFlotillas = new List<EncounterFlotilla>();

		public EncounterPhaseReport PhaseReport
		{
			get;
			set;
		}

		public EncounterGroup PlayerEncounterGroup
		{
			get;
			set;
		}

		public EncounterGroup EnemyEncounterGroup
		{
			get;
			set;
		}

		public int ItemIndex
		{
			get;
			private set;
		}

		public void Refresh(GameObject client, EncounterPhaseReport phaseReport, EncounterGroup playerEncounterGroup, EncounterGroup enemyEncounterGroup, int index)
		{
			this.PhaseReport = phaseReport;
			this.PlayerEncounterGroup = playerEncounterGroup;
			this.EnemyEncounterGroup = enemyEncounterGroup;
			this.ItemIndex = index;
			this.client = client;
			// Filtering runs before the null check, so both encounter groups must be set even when
			// the phase report is null.
			this.FilterFlotillas();
			// Index 0 gives phase I, and index 2 gives phase III.
			this.PhaseNameLabel.Text = Gui.Localize("%AdvancedReportModalWindowPhaseTitle", AgeUtils.ToRoman(this.ItemIndex + 1));
			if (this.PhaseReport != null)
			{
				base.AgeTransform.Enable = true;
				string moraleBonusText = string.Empty;
				float propertyValue = this.PlayerEncounterGroup.GetPropertyValue(SimulationProperties.EncounterGroup.MoraleBonus);
				// A marker is added for each side whose group has a positive morale bonus, in that
				// side's empire color. With neither side qualifying, the label is hidden.
				if (propertyValue > 0f)
				{
					moraleBonusText += Gui.ColorizeText("[happiness]", this.PlayerEncounterGroup.Leader.Empire.Color);
				}
				float propertyValue2 = this.EnemyEncounterGroup.GetPropertyValue(SimulationProperties.EncounterGroup.MoraleBonus);
				if (propertyValue2 > 0f)
				{
					moraleBonusText += Gui.ColorizeText("[happiness]", this.EnemyEncounterGroup.Leader.Empire.Color);
				}
				if (string.IsNullOrEmpty(moraleBonusText))
				{
					this.MoraleBonusLabel.Visible = false;
				}
				else
				{
					this.MoraleBonusLabel.Visible = true;
					this.MoraleBonusLabel.Text = moraleBonusText;
					AgeTransform ageTransform = this.MoraleBonusLabel.AgeTransform;
					ageTransform.CenterOnParentHorizontally();
				}
				this.FlotillaStatItemContainer.Visible = true;
				// Children are reserved before the refresh, so the container holds one item per
				// filtered flotilla.
				this.FlotillaStatItemContainer.ReserveChildren(this.filteredPlayerFlotillas.Count, this.FlotillaStatItemPrefab, "FlotillaStatItem");
				this.FlotillaStatItemContainer.RefreshChildrenIList<EncounterFlotilla>(this.filteredPlayerFlotillas, new AgeTransform.RefreshTableItem<EncounterFlotilla>(this.RefreshFlotillaStatItem));
				return;
			}
			base.AgeTransform.Enable = false;
			this.MoraleBonusLabel.Visible = false;
			this.FlotillaStatItemContainer.Visible = false;
		}

		private void RefreshFlotillaStatItem(AgeTransform tableItem, EncounterFlotilla encounterFlotilla, int index)
		{
			AdvancedReportPhaseFlotillaStatItem component = tableItem.GetComponent<AdvancedReportPhaseFlotillaStatItem>();
			if (component != null && this.PhaseReport != null)
			{
				component.Refresh(this.client, this.PhaseReport.PhaseIndex, encounterFlotilla, this.filteredEnemyFlotillas[index], this.ItemIndex);
				float flotillaPosition = EncounterPlayScreen3D.FlotillaPositions[index];
				AgeTransform ageTransform = component.AgeTransform;
				// This centers the item on its position fraction: a fraction of 0.5, a container
				// height of 200 and an item height of 20 give Y = 90.
				ageTransform.Y = flotillaPosition * this.FlotillaStatItemContainer.Height - component.AgeTransform.Height * 0.5f;
			}
		}

		private void FilterFlotillas()
		{
			this.filteredPlayerFlotillas.Clear();
			this.filteredEnemyFlotillas.Clear();
			for (int i = 0; i < this.PlayerEncounterGroup.Flotillas.Length; i++)
			{
				if (!this.PlayerEncounterGroup.Flotillas[i].Reinforcement)
				{
					this.filteredPlayerFlotillas.Add(this.PlayerEncounterGroup.Flotillas[i]);
					// Enemy flotillas are taken by the same array index, so the enemy group needs
					// at least as many flotillas as the loop reaches.
					this.filteredEnemyFlotillas.Add(this.EnemyEncounterGroup.Flotillas[i]);
				}
				// The loop stops after the third kept flotilla; reinforcements do not count toward
				// that limit.
				if (this.filteredPlayerFlotillas.Count >= 3)
				{
					return;
				}
			}
		}
	}
}
