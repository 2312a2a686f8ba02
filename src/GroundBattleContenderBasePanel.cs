/*
 * Base panel for one side of a ground battle. It builds one troop cell per troop type, sizes the
 * cells to fill the table, and sets the manpower and reinforcement tooltips. Bind supplies the
 * battle, the empire and the opponent index. Subclasses fill each cell, and may hide it, through
 * RefreshTroopCell, whose base version does nothing.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GroundBattleContenderBasePanel : GuiPanel
{
	[Header("Basic")]
	public bool IsOnLeft;

	public AgeTransform ManpowerLine;

	public AgePrimitiveLabel ManpowerValueLabel;

	public AgeTransform ReinforcementLine;

	public AgePrimitiveLabel ReinforcementValueLabel;

	[Header("Troops")]
	public AgeTransform TroopCellsGroup;

	public Transform TroopCellPrefab;

	public AgeTransform TroopCellsTable;

	public AgeTransform NoTroopsGroup;

	public AgePrimitive NoTroopsBackground;

	public AgePrimitiveLabel NoTroopsLabel;

	protected UnityEngine.GameObject client;

	public Empire Empire { get; private set; }

	public GroundBattle GroundBattle { get; private set; }

	public StaticString SelectedPlayName { get; set; } = StaticString.Empty;

	/// <summary>
	/// Needs GroundBattle to be bound; it is read here without a null check.
	/// </summary>
	protected bool IsAttacker
	{
		get
		{
			return this.Empire == this.GroundBattle.AttackerEmpire;
		}
	}

	protected int EmpireOpponentIndex { get; set; }

	public void Bind(GameObject client, GroundBattle groundBattle, Empire empire, int empireOpponentIndex)
	{
		this.client = client;
		this.GroundBattle = groundBattle;
		this.Empire = empire;
		this.EmpireOpponentIndex = empireOpponentIndex;
		// Clears all cell highlights, so none carry over from an earlier binding.
		this.RefreshHighlight(null, false);
	}

	public void Unbind()
	{
		this.client = null;
		this.GroundBattle = null;
		this.Empire = null;
		this.SelectedPlayName = StaticString.Empty;
		this.RefreshHighlight(null, false);
	}

	public void RefreshHighlight(GuiTroop focusedGuiTroop, bool on)
	{
		foreach (TroopCell troopCell in this.TroopCellsTable.GetChildren<TroopCell>(true))
		{
			troopCell.RefreshHighlight(focusedGuiTroop, on);
		}
	}

	protected override void Refresh()
	{
		base.Refresh();
		float ownershipPercent = 0f;
		if (this.GroundBattle != null && this.GroundBattle.DefenderColonizedStarSystem != null)
		{
			// Ownership fraction as a whole percent, floored: 0.456 gives 45. It stays 0 when
			// there is no defender system.
			ownershipPercent = Mathf.Floor(this.GroundBattle.DefenderColonizedStarSystem.GetOwnership() * 100f);
		}
		this.ManpowerLine.AgeTooltip.Content = Gui.Localize("%NotificationGroundBattleAssignedTroopsDescription", new object[]
		{
			Gui.HighlightText(ownershipPercent.ToString() + "%")
		});
		this.ReinforcementLine.AgeTooltip.Content = Gui.Localize("%NotificationGroundBattleReserveTroopsDescription");
		this.RefreshTroops();
	}

	protected virtual void RefreshTroops()
	{
		List<GuiTroop> guiTroops = new List<GuiTroop>();
		// One GuiTroop per enum value in declaration order, so a table index equals a troop type's
		// position; subclasses index their per-type arrays by it.
		GroundBattleTroopType[] troopTypes = (GroundBattleTroopType[])Enum.GetValues(typeof(GroundBattleTroopType));
		foreach (GroundBattleTroopType groundBattleTroopType in troopTypes)
		{
			guiTroops.Add(new GuiTroop(this.Empire, groundBattleTroopType, this.IsAttacker, this.IsOnLeft));
		}
		this.TroopCellsTable.ReserveChildren(guiTroops.Count, this.TroopCellPrefab, "TroopCell");
		this.TroopCellsTable.RefreshChildrenIList(guiTroops, new AgeTransform.RefreshTableItem<GuiTroop>(this.RefreshTroopCell));
		// The table starts at the group width, and the loops below size the cells to fill it.
		this.TroopCellsTable.Width = this.TroopCellsGroup.Width;
		if (this.TroopCellsTable.GetVisibleChildrenCount() > 0)
		{
			float totalTextWidth = 0f;
			int totalMaxTroopCount = 0;
			foreach (TroopCell troopCell in this.TroopCellsTable.GetChildren<TroopCell>(true))
			{
				// Each cell's minimum width is its count text plus 4 upscaled units of padding.
				float textWidth = troopCell.TroopCount.ComputeTextWidth(troopCell.TroopCount.Text, true) + 4f * AgeUtils.CurrentUpscaleFactor();
				troopCell.AgeTransform.Width = textWidth;
				totalTextWidth += textWidth;
				totalMaxTroopCount += troopCell.MaxTroopCount;
			}
			// Leftover width is shared out by MaxTroopCount: a table of 300, text widths of 40 and
			// 60 and maxima of 10 and 30 give cells of 40+50=90 and 60+150=210. A negative
			// leftover narrows the cells in the same proportions.
			float extraWidth = this.TroopCellsTable.Width - totalTextWidth;
			float tableWidth = 0f;
			foreach (TroopCell widenedCell in this.TroopCellsTable.GetChildren<TroopCell>(true))
			{
				float widthShare = (float)widenedCell.MaxTroopCount / (float)totalMaxTroopCount;
				widenedCell.AgeTransform.Width += extraWidth * widthShare;
				tableWidth += widenedCell.AgeTransform.Width;
			}
			this.TroopCellsTable.Width = tableWidth;
			this.TroopCellsTable.ArrangeChildren(false);
			this.NoTroopsGroup.Visible = false;
		}
		else
		{
			this.NoTroopsGroup.Visible = true;
			this.NoTroopsBackground.TintColor = this.Empire.Color;
			// Builds "0 " followed by the symbol of every troop type.
			string noTroopsText = "0 ";
			for (int j = 0; j < troopTypes.Length; j++)
			{
				GuiTroop guiTroop = new GuiTroop(this.Empire, troopTypes[j]);
				noTroopsText += guiTroop.CommonSymbolString;
			}
			this.NoTroopsLabel.Text = noTroopsText;
		}
	}

	protected virtual void RefreshTroopCell(AgeTransform tableItem, GuiTroop guiTroop, int index)
	{
	}
}
