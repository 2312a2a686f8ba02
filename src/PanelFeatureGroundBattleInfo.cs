/*
 * Shows the ground battles of an IGroundBattleInfoProvider. Bind keeps only the battles whose
 * IsValid is true and hides the panel when none remain. It then binds the attacker item and one
 * defender row per kept battle, and finally sets its own height to the bottom of the defender
 * table.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureGroundBattleInfo : GuiPanelFeatureContainer
{
	public GroundBattleOpponentItem AttackerItem;

	public Transform DefenderItemPrefab;
	public AgeTransform DefenderItemsTable;

	public PanelFeatureGroundBattleInfo()
	{
	}

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		this.subPanelFeaturesParams.Clear();
		if (target == null)
		{
			this.FailAndHide("Target is null.");
			return;
		}
		IGroundBattleInfoProvider groundBattleInfoProvider = this.target as IGroundBattleInfoProvider;
		if (groundBattleInfoProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IGroundBattleInfoProvider.", this.target);
			return;
		}

		this.validGuiGroundBattles.Clear();
		for (int i = 0; i < groundBattleInfoProvider.GuiGroundBattles.Count; i++)
		{
			GuiGroundBattle guiGroundBattle = groundBattleInfoProvider.GuiGroundBattles[i];
			if (guiGroundBattle.IsValid)
			{
				this.validGuiGroundBattles.Add(guiGroundBattle);
			}
		}

		if (this.validGuiGroundBattles.Count == 0)
		{
			this.AgeTransform.Visible = false;
			return;
		}

		this.AttackerItem.Unbind();
		this.AttackerItem.Bind(groundBattleInfoProvider.GuiGroundBattles[0], GroundBattleOpponent.Attacker, Gui.PlayerEmpire);

		this.DefenderItemsTable.ReserveChildren(this.validGuiGroundBattles.Count, this.DefenderItemPrefab, "DefenderItem");
		this.DefenderItemsTable.RefreshChildrenIList(this.validGuiGroundBattles, this.RefreshDefenderItem);
		// The table is arranged before its Y and Height are read, so the panel height below
		// matches the rows just filled.
		this.DefenderItemsTable.ArrangeChildren();

		this.AgeTransform.Height = this.DefenderItemsTable.Y + this.DefenderItemsTable.Height;
	}

	/// <summary>
	/// Rows without a GroundBattleOpponentItem component are left untouched.
	/// </summary>
	private void RefreshDefenderItem(AgeTransform tableItem, GuiGroundBattle guiGroundBattle, int index)
	{
		GroundBattleOpponentItem component = tableItem.GetComponent<GroundBattleOpponentItem>();
		if (component != null)
		{
			component.Unbind();
			component.Bind(guiGroundBattle, GroundBattleOpponent.Defender, Gui.PlayerEmpire);
		}
	}

	/// <summary>
	/// Reused across binds and emptied at the start of each one.
	/// </summary>
	private List<GuiGroundBattle> validGuiGroundBattles = new List<GuiGroundBattle>();
}
