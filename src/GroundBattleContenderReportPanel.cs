/*
 * Fills one side of a ground battle panel from the battle report. It shows manpower and
 * reinforcements, the damage gauge and its two-way links to troop cells, the initial and final
 * troop counts for each type, and converted populations on the defender side. Troop cells are only
 * built while the report is valid.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GroundBattleContenderReportPanel : GroundBattleContenderBasePanel
{
	public DamageGauge DamageGauge;

	public AgePrimitive DamageIcon;

	public AgeTransform ConscriptedPopulationGroup;

	public Transform ConscriptedPopulationItemPrefab;

	public AgeTransform ConscriptedPopulationsTable;

	protected override void Refresh()
	{
		// Must run first: the base sets the manpower tooltip that the ghost line below is appended
		// to, and it builds the troop cells that the damage links need.
		base.Refresh();
		bool isValid = this.GroundBattle.BattleReport.IsValid;
		this.ManpowerValueLabel.AgeTransform.Visible = isValid;
		float finalManpower = Mathf.Round(this.GroundBattle.BattleReport.OpponentFinalManPowers[this.EmpireOpponentIndex]);
		float totalManpower = Mathf.Round(this.GroundBattle.BattleReport.OpponentTotalManPowers[this.EmpireOpponentIndex]);
		float manpowerLimit = Mathf.Ceil(this.GroundBattle.BattleReport.OpponentManPowerLimits[this.EmpireOpponentIndex]);
		// Final manpower is rounded and the limit rounded up: a final of 79.6, a total of 120.2
		// and a limit of 99.2 give 80/100 and a reinforcement of 40. The clamp keeps the
		// reinforcement from going below 0.
		this.ManpowerValueLabel.Text = string.Format("{0}/{1} [manPower]", finalManpower.ToString(), manpowerLimit.ToString());
		this.ReinforcementValueLabel.Text = string.Format("{0} [manPower]", Mathf.Clamp(totalManpower - finalManpower, 0f, float.PositiveInfinity).ToString());
		// Picks the attacker or defender ghost limit by this side's role; nothing is appended when
		// it is 0.
		float manpowerLimitFromGhosts = (!this.IsAttacker) ? this.GroundBattle.BattleReport.DefenderManpowerLimitFromGhosts : this.GroundBattle.BattleReport.AttackerManpowerLimitFromGhosts;
		if (manpowerLimitFromGhosts > 0f)
		{
			AgeTooltip ageTooltip = this.ManpowerLine.AgeTooltip;
			ageTooltip.Content = ageTooltip.Content + "\n" + Gui.Localize("%NotificationGroundBattleAssignedTroopsFromGhostsDescription", new object[]
			{
				Gui.HighlightText(manpowerLimitFromGhosts.ToString())
			});
		}
		this.DamageGauge.Refresh(this.GroundBattle.BattleReport, this.Empire, this.EmpireOpponentIndex);
		this.DamageIcon.TintColor = this.Empire.Color;
		string damageDescriptionKey = string.Format("%NotificationGroundBattleReport{0}TotalDamageDescription", (this.Empire == Gui.PlayerEmpire) ? "Player" : "Enemy");
		this.DamageIcon.AgeTransform.AgeTooltip.Content = Gui.Localize(damageDescriptionKey, new object[]
		{
			Mathf.Floor(this.DamageGauge.TotalEffectiveDamage).ToString()
		});
		foreach (TroopDamageGaugeCell troopDamageGaugeCell in this.DamageGauge.EffectiveDamageCells.GetChildren<TroopDamageGaugeCell>(true))
		{
			foreach (TroopCell troopCell in this.TroopCellsTable.GetChildren<TroopCell>(true))
			{
				// Links a damage cell and the troop cell whose type name equals the damage type
				// name with DamageAppliedByPrefix removed; the first match ends the inner search.
				if (troopCell.GuiTroop.TroopType.ToString() == troopDamageGaugeCell.DamageData.DamageType.ToString().Replace(DamageGauge.DamageAppliedByPrefix, string.Empty))
				{
					troopDamageGaugeCell.LinkedTroopCell = troopCell;
					troopCell.LinkedDamageCell = troopDamageGaugeCell;
					break;
				}
			}
		}
		// Converted populations are listed only on the defender side, and only when the report has
		// some.
		if (!this.IsAttacker && this.GroundBattle.BattleReport.ConvertedPopulations.Count > 0)
		{
			this.ConscriptedPopulationGroup.Visible = true;
			this.ConscriptedPopulationsTable.ReserveChildren(this.GroundBattle.BattleReport.ConvertedPopulations.Count, this.ConscriptedPopulationItemPrefab, "ConscriptedPopulation");
			this.ConscriptedPopulationsTable.RefreshChildrenIList(this.GroundBattle.BattleReport.ConvertedPopulations, new AgeTransform.RefreshTableItem<GroundBattleBattleReportPopulationCount>(this.RefreshConscriptedPopulation));
			this.ConscriptedPopulationsTable.ArrangeChildren(false);
		}
		else
		{
			this.ConscriptedPopulationGroup.Visible = false;
		}
	}

	protected override void RefreshTroops()
	{
		if (this.GroundBattle != null && this.GroundBattle.BattleReport != null && this.GroundBattle.BattleReport.IsValid)
		{
			base.RefreshTroops();
		}
	}

	protected override void RefreshTroopCell(AgeTransform tableItem, GuiTroop guiTroop, int index)
	{
		TroopCell component = tableItem.GetComponent<TroopCell>();
		if (component != null)
		{
			// index is the table position, which equals the troop type's enum position from the
			// base, so it selects that type's counts in this side's report arrays.
			int initialTroopCount = (!guiTroop.IsAttacker) ? this.GroundBattle.BattleReport.DefenderTroopTypeInitCounts[index] : this.GroundBattle.BattleReport.AttackerTroopTypeInitCounts[index];
			int finalTroopCount = (!guiTroop.IsAttacker) ? this.GroundBattle.BattleReport.DefenderTroopTypeFinalCounts[index] : this.GroundBattle.BattleReport.AttackerTroopTypeFinalCounts[index];
			// Types with no initial troops are hidden. MaxTroopCount is set to the initial count
			// because the base layout shares width by it.
			if (initialTroopCount > 0)
			{
				component.AgeTransform.Visible = true;
				component.MaxTroopCount = initialTroopCount;
				component.Refresh(this.client, guiTroop, initialTroopCount, finalTroopCount, TroopCell.TroopCountFormat.Report, this.IsOnLeft);
			}
			else
			{
				component.AgeTransform.Visible = false;
			}
		}
	}

	private void RefreshConscriptedPopulation(AgeTransform tableItem, GroundBattleBattleReportPopulationCount populationCount, int index)
	{
		// Items without a PopulationCount component are skipped.
		PopulationCount component = tableItem.GetComponent<PopulationCount>();
		if (component != null)
		{
			component.Bind(populationCount);
		}
	}
}
