using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// The marketplace part listing the sections of items the inspected empire can buy. A click on an
/// item adds to the quantity picked of it; buying posts one purchase per item picked.
/// </summary>
public class MarketplaceBuyableItemsPanel : GuiPanel
{
	// The quantity picked of each tradable, by its UID.
	private readonly Dictionary<ulong, int> selectedQuantities = new Dictionary<ulong, int>();

	// The lines' table: a line is its lot's toggle, with no cells of its own.
	private readonly TableGuiElement tradableLinesTable = new TableGuiElement();

	// The table of the lots, a line each.
	public AgeTransform TradablesTable;

	public Transform TradableLinePrefab;

	public MarketplacePanel MarketplacePanel { get; private set; }

	public GuiEmpire InspectedGuiEmpire { get; private set; }

	public List<IGuiTradableSection> AvailableGuiTradableSections { get; } = new List<IGuiTradableSection>();

	public void Bind(MarketplacePanel marketplacePanel, GuiEmpire inspectedGuiEmpire)
	{
		this.MarketplacePanel = marketplacePanel;
		this.InspectedGuiEmpire = inspectedGuiEmpire;
		this.Dirty = true;
	}

	public void Unbind()
	{
		this.MarketplacePanel = null;
		this.InspectedGuiEmpire = null;
	}

	public void RefreshInteraction()
	{
		this.AgeTransform.Enable = this.MarketplacePanel != null && this.MarketplacePanel.AllowInteraction;
	}

	// One section a market section name, listing the tradables of its subcategories.
	protected override void Refresh()
	{
		base.Refresh();
		this.AvailableGuiTradableSections.Clear();
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		if (this.InspectedGuiEmpire == null || tradingManagementService == null)
		{
			return;
		}
		foreach (TradableCategory tradableCategory in tradingManagementService.TradableCategories)
		{
			foreach (TradableSubCategory tradableSubCategory in tradableCategory.TradableSubCategories)
			{
				if (!this.AvailableGuiTradableSections.Exists(section => section.Name == tradableSubCategory.Definition.SectionName))
				{
					GuiBuyableSection guiBuyableSection = new GuiBuyableSection(tradableCategory, tradableSubCategory.Definition.SectionName);
					guiBuyableSection.RefreshGuiTradables();
					this.AvailableGuiTradableSections.Add(guiBuyableSection);
				}
			}
		}
		List<IGuiTradable> guiTradables = new List<IGuiTradable>();
		this.AvailableGuiTradableSections.ForEach(section => guiTradables.AddRange(section.GuiTradables));
		this.TradablesTable.ReserveChildren(guiTradables.Count, this.TradableLinePrefab, "TradableLine");
		this.TradablesTable.RefreshChildrenIList<IGuiTradable>(guiTradables, this.RefreshTradableLine);
	}

	private void RefreshTradableLine(AgeTransform tableItem, IGuiTradable guiTradable, int index)
	{
		tableItem.GetComponent<GuiTableLineBuyable>().Bind(guiTradable, this.tradableLinesTable, this.gameObject, this.gameObject);
	}

	// A click on a lot's line picks its tradable.
	private void OnLineSelection(GuiTableLine line)
	{
		this.OnSelectTradableCb(((ITradableItem)line).GuiTradable as GuiBuyable);
	}

	private void OnSelectTradableCb(GuiBuyable guiBuyable)
	{
		int quantity;
		this.selectedQuantities.TryGetValue(guiBuyable.Tradable.UID, out quantity);
		this.selectedQuantities[guiBuyable.Tradable.UID] = Math.Min(guiBuyable.Tradable.Quantity, quantity + MarketplacePanel.GetQuantityToAddFromClick(guiBuyable.Tradable.Quantity));
		this.Dirty = true;
	}

	private void OnBuyCb(GameObject obj = null)
	{
		Empire empire = this.InspectedGuiEmpire.Empire;
		// What is bought arrives at the empire's home system, where a bought ship's fleet is made.
		StarSystemNode homeSystemNode = empire.GetAgency<DepartmentOfTheInterior>().HomeSystemNode;
		NodePosition nodePosition = (homeSystemNode != null) ? homeSystemNode.NodePosition : NodePosition.Invalid;
		foreach (KeyValuePair<ulong, int> selection in this.selectedQuantities)
		{
			empire.PlayerControllers.Client.PostOrder(new OrderBuyoutTradable(empire.Index, selection.Key, selection.Value, DepartmentOfTheTreasury.Resources.EmpireMoney, nodePosition));
		}
		this.selectedQuantities.Clear();
		this.Dirty = true;
	}
}
