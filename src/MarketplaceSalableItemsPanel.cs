using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// The marketplace part listing what the inspected empire can sell. A click on a resource adds to
/// the quantity picked of it; selling posts one sale per resource picked.
/// </summary>
public class MarketplaceSalableItemsPanel : GuiPanel
{
	// The quantity picked of each resource, by its name.
	private readonly Dictionary<StaticString, int> selectedQuantities = new Dictionary<StaticString, int>();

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

	// One section a market section name, listing the player's resources of the section's type.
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
					GuiSalableSection guiSalableSection = new GuiSalableSection(tradableCategory, tradableSubCategory.Definition.SectionName);
					guiSalableSection.RefreshGuiTradables();
					this.AvailableGuiTradableSections.Add(guiSalableSection);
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
		this.OnSelectTradableCb(((ITradableItem)line).GuiTradable);
	}

	private void OnSelectTradableCb(IGuiTradable guiTradable)
	{
		int quantity;
		this.selectedQuantities.TryGetValue(guiTradable.Name, out quantity);
		this.selectedQuantities[guiTradable.Name] = Math.Min(guiTradable.Quantity, quantity + MarketplacePanel.GetQuantityToAddFromClick(guiTradable.Quantity));
		this.Dirty = true;
	}

	private void OnSellCb(GameObject obj = null)
	{
		Empire empire = this.InspectedGuiEmpire.Empire;
		foreach (KeyValuePair<StaticString, int> selection in this.selectedQuantities)
		{
			empire.PlayerControllers.Client.PostOrder(new OrderSelloutTradableResource(empire.Index, selection.Key, selection.Value));
		}
		this.selectedQuantities.Clear();
		this.Dirty = true;
	}
}
