/*
 * Lists the battle ships of one flotilla as a table of BattleShipItem rows under the flotilla's
 * index. Bind stores the other empire and passes it to every item it binds, and Unbind releases
 * the items and clears it. An empty flotilla collapses the row to a fixed height and disables it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class FlotillaLine : GuiBehaviour
{
	/// <summary>
	/// Height used for the row when the flotilla has no ships.
	/// </summary>
	private static readonly int MinimumSize = 36;

	public Transform BattleShipItemPrefab;

	public AgeTransform BattleShipItemsTable;

	public AgePrimitiveLabel FlotillaIndexLabel;

	public AgePrimitiveLabel EmptyLabel;

	private Empire OtherEmpire
	{
		get;
		set;
	}

	public void Bind(GuiFlotilla guiFlotilla, Empire otherEmpire)
	{
		this.OtherEmpire = otherEmpire;
		this.FlotillaIndexLabel.Text = guiFlotilla.VisualFlotillaIndex.ToString();
		List<GuiBattleShip> list = guiFlotilla.GetGuiBattleShips().ToList<GuiBattleShip>();
		// Reserves enough table rows from the prefab before filling them, then lays them out.
		this.BattleShipItemsTable.ReserveChildren(list.Count, this.BattleShipItemPrefab, "BattleShipItem");
		this.BattleShipItemsTable.RefreshChildrenIList<GuiBattleShip>(list, new AgeTransform.RefreshTableItem<GuiBattleShip>(this.BindBattleShipItem));
		this.BattleShipItemsTable.ArrangeChildren(false);
		// With no ships the row is disabled and set to the fixed minimum height. Otherwise it is
		// enabled and sized to fit its last visible child.
		if (list.Count == 0)
		{
			this.EmptyLabel.Visible = true;
			base.AgeTransform.Enable = false;
			base.AgeTransform.Height = (float)FlotillaLine.MinimumSize;
		}
		else
		{
			this.EmptyLabel.Visible = false;
			base.AgeTransform.Enable = true;
			base.AgeTransform.FitToLastVisibleChildVertically();
		}
	}

	/// <summary>
	/// Unbinds every BattleShipItem child before clearing OtherEmpire, which those items were bound
	/// with.
	/// </summary>
	public void Unbind()
	{
		foreach (BattleShipItem battleShipItem in this.BattleShipItemsTable.GetChildren<BattleShipItem>(true))
		{
			battleShipItem.Unbind();
		}
		this.OtherEmpire = null;
	}

	/// <summary>
	/// Table rows without a BattleShipItem component are skipped.
	/// </summary>
	private void BindBattleShipItem(AgeTransform tableitem, GuiBattleShip guiBattleShip, int index)
	{
		BattleShipItem component = tableitem.GetComponent<BattleShipItem>();
		if (component != null)
		{
			component.Bind(guiBattleShip, this.OtherEmpire);
		}
	}
}
