/*
 * Shows one empire's side in the ground battle viewer: faction color, icon, name, chosen strategy
 * and one cell per troop type. Bind stores the report, viewer and empire and works out whether
 * that empire attacks. BindTroops then lays out the cells from the report's initial counts.
 * Refresh later updates each cell's progress from the viewer's alive counts, and
 * ApplyDelayedDamage forwards to every dynamic troop cell. Refresh needs Bind to have run first,
 * since it reads the stored report, viewer and troop list.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GroundBattleViewerCard : GuiBehaviour
{
	private GroundBattleBattleReport BattleReport
	{
		get;
		set;
	}

	private GroundBattleViewer GroundBattleViewer
	{
		get;
		set;
	}

	private Empire Empire
	{
		get;
		set;
	}

	private bool IsAttacker
	{
		get;
		set;
	}

	public void Bind(GroundBattle groundBattle, GroundBattleBattleReport report, GroundBattleViewer groundBattleViewer, Empire empire)
	{
		// Displays the same empire whose troops are listed.
		this.Bind(groundBattle, report, groundBattleViewer, empire, empire);
	}

	/// <summary>
	/// The empire argument decides the side, the troops and the strategy. displayedEmpire decides
	/// only the tint, the icon and the name.
	/// </summary>
	public void Bind(GroundBattle groundBattle, GroundBattleBattleReport report, GroundBattleViewer groundBattleViewer, Empire empire, Empire displayedEmpire)
	{
		this.BattleReport = report;
		this.GroundBattleViewer = groundBattleViewer;
		this.Empire = empire;
		this.IsAttacker = (groundBattle.AttackerEmpire == this.Empire);
		GuiEmpire guiEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(displayedEmpire);
		for (int i = 0; i < this.ColoredImages.Length; i++)
		{
			this.ColoredImages[i].TintColor = guiEmpire.Empire.DefaultColor;
		}
		this.FactionIcon.Image = guiEmpire.GetImage(Gui.ImageSize.Medium);
		// Lesser empires are named after the attacking fleet or the defending colonized star
		// system, depending on their side.
		if (this.Empire is LesserEmpire)
		{
			if (this.IsAttacker)
			{
				this.EmpireNameLabel.Text = guiEmpire.GetLeaderName(groundBattle.AttackerFleetGUID, Gui.PlayerEmpire, false, false, false, "%EmpireYouTitle");
			}
			else
			{
				this.EmpireNameLabel.Text = guiEmpire.GetLeaderName(groundBattle.DefenderColonizedStarSystemGUID, Gui.PlayerEmpire, false, false, false, "%EmpireYouTitle");
			}
		}
		else
		{
			this.EmpireNameLabel.Text = guiEmpire.GetLeaderName(Gui.PlayerEmpire, false, false, false, false, "%EmpireYouTitle");
		}
		this.EmpireStrategyLabel.Text = string.Format("({0})", Gui.GetLocalizedTitle(groundBattle.GetStrategyNameOfEmpire(this.Empire), false));
		// The group is sized to end at the label's right edge plus its right margin, then hidden.
		this.EmpireNameGroup.Width = this.EmpireNameLabel.AgeTransform.X + this.EmpireNameLabel.AgeTransform.Width + this.EmpireNameLabel.AgeTransform.PixelMarginRight;
		this.EmpireNameGroup.Visible = false;
		this.EmpireNameGroup.ResetAllModifiers(true, false, false);
		this.BindTroops();
	}

	public void Refresh()
	{
		this.TroopsTable.RefreshChildrenIList(this.guiTroops, new AgeTransform.RefreshTableItem<GuiTroop>(this.RefreshProgressTroopCell));
	}

	public void ApplyDelayedDamage()
	{
		TroopCellDynamic[] componentsInChildren = this.TroopsTable.GetComponentsInChildren<TroopCellDynamic>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].ApplyDelayedDamage();
		}
	}

	private void BindTroops()
	{
		this.guiTroops.Clear();
		// One GuiTroop is made per enum value, in enum order. A table index therefore matches the
		// report's per-type count arrays read in the refresh callbacks.
		GroundBattleTroopType[] troopTypes = (GroundBattleTroopType[])Enum.GetValues(typeof(GroundBattleTroopType));
		for (int i = 0; i < troopTypes.Length; i++)
		{
			this.guiTroops.Add(new GuiTroop(this.Empire, troopTypes[i], this.IsAttacker, this.IsOnLeft));
		}
		this.TroopsTable.ReserveChildren(this.guiTroops.Count, this.TroopCellPrefab, "TroopCell");
		this.TroopsTable.RefreshChildrenIList(this.guiTroops, new AgeTransform.RefreshTableItem<GuiTroop>(this.RefreshTroopCell));
		float totalTextWidth = 0f;
		int totalMaxTroopCount = 0;
		// MaxTroopCount is set by RefreshTroopCell in the refresh just above, so this pass must
		// follow it. Each cell first gets its text width plus four upscaled pixels.
		foreach (TroopCell troopCell in this.TroopsTable.GetChildren<TroopCell>(true))
		{
			float textWidth = troopCell.TroopCount.ComputeTextWidth(troopCell.TroopCount.Text, true) + 4f * AgeUtils.CurrentUpscaleFactor();
			troopCell.AgeTransform.Width = textWidth;
			totalTextWidth += textWidth;
			totalMaxTroopCount += troopCell.MaxTroopCount;
		}
		// The leftover width is shared in proportion to each cell's initial count. Example: a
		// table 200 wide with text widths 20 and 30 and counts 1 and 3 leaves 150. The cells
		// become 20+37.5 and 30+112.5, for a total of 200.
		float remainingWidth = this.TroopsTable.Width - totalTextWidth;
		float totalWidth = 0f;
		foreach (TroopCell troopCell2 in this.TroopsTable.GetChildren<TroopCell>(true))
		{
			float ratio = (float)troopCell2.MaxTroopCount / (float)totalMaxTroopCount;
			troopCell2.AgeTransform.Width += remainingWidth * ratio;
			totalWidth += troopCell2.AgeTransform.Width;
		}
		this.TroopsTable.Width = totalWidth;
		this.TroopsTable.ArrangeChildren(false);
	}

	private void RefreshTroopCell(AgeTransform tableItem, GuiTroop guiTroop, int index)
	{
		TroopCell component = tableItem.GetComponent<TroopCell>();
		if (component != null)
		{
			int initialCount = (!this.IsAttacker) ? this.BattleReport.DefenderTroopTypeInitCounts[index] : this.BattleReport.AttackerTroopTypeInitCounts[index];
			int aliveCount = this.GroundBattleViewer.GetAliveReportUnitCount((!this.IsAttacker) ? GroundBattleOpponent.Defender : GroundBattleOpponent.Attacker, guiTroop.TroopType);
			// Troop types this side started without are hidden.
			if (initialCount > 0)
			{
				component.AgeTransform.Visible = true;
				component.MaxTroopCount = initialCount;
				component.Refresh(base.gameObject, guiTroop, initialCount, aliveCount, TroopCell.TroopCountFormat.HealthPercent, !this.IsOnLeft);
			}
			else
			{
				component.AgeTransform.Visible = false;
			}
		}
	}

	private void RefreshProgressTroopCell(AgeTransform tableItem, GuiTroop guiTroop, int index)
	{
		TroopCellDynamic component = tableItem.GetComponent<TroopCellDynamic>();
		if (component != null)
		{
			int initialCount = (!this.IsAttacker) ? this.BattleReport.DefenderTroopTypeInitCounts[index] : this.BattleReport.AttackerTroopTypeInitCounts[index];
			int aliveCount = this.GroundBattleViewer.GetAliveReportUnitCount((!this.IsAttacker) ? GroundBattleOpponent.Defender : GroundBattleOpponent.Attacker, guiTroop.TroopType);
			// This is the fraction still alive, clamped to 0..1. For example, 3 alive of 4 gives
			// 0.75, and a type that started with none gives 0.
			component.RefreshProgress(Mathf.Clamp01((initialCount <= 0) ? 0f : ((float)aliveCount / (float)initialCount)));
		}
	}

	public Transform TroopCellPrefab;

	public AgeTransform TroopsTable;

	public AgePrimitiveImage FactionIcon;

	public AgePrimitiveImage[] ColoredImages;

	public AgeTransform EmpireNameGroup;

	public AgePrimitiveLabel EmpireNameLabel;

	public AgePrimitiveLabel EmpireStrategyLabel;

	public bool IsOnLeft;

	private List<GuiTroop> guiTroops = new List<GuiTroop>();
}
