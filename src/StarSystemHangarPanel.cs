/*
 * Shows the ships of the garrisons the handler reports as selected, and forwards create-fleet,
 * scrap, sell and drag actions to that handler. The panel keeps its own garrison list from the
 * handler's add and remove events, and it listens to each listed garrison's ship changes. Either
 * kind of event marks the panel dirty, and Refresh rebuilds one item per ship. GuiGarrisonsHandler
 * must be set before Load. The three action buttons are enabled only while at least one ship item
 * is checked.
 */
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

/// <summary>
/// The hangar of a star system; the handler (the star system screen) answers what is done with
/// the garrisons shown.
/// </summary>
public class StarSystemHangarPanel : GuiPanel
{
	public AgeControlButton ExpandButton;

	public AgeTransform ShipTable;

	public Transform ShipItemPrefab;

	public AgeControlButton CreateFleetButton;

	public AgeControlButton ScrapButton;

	public AgeControlButton SellButton;

	private List<Garrison> garrisons = new List<Garrison>();

	public IGuiGarrisonsHandler GuiGarrisonsHandler { get; set; }

	/// <summary>
	/// The panel shows the ships of the garrisons its handler selects (the system's hangar).
	/// </summary>
	public override void Load()
	{
		base.Load();
		// GuiGarrisonsHandler is used here without a null check, so it must be assigned before
		// Load is called.
		this.GuiGarrisonsHandler.SelectedGarrisonsCollectionChanged += this.GuiGarrisonsHandler_SelectedGarrisonsCollectionChanged;
	}

	public override void Unload()
	{
		this.GuiGarrisonsHandler.SelectedGarrisonsCollectionChanged -= this.GuiGarrisonsHandler_SelectedGarrisonsCollectionChanged;
		// Each listed garrison is unhooked before the list is cleared, so no garrison can still
		// mark this panel dirty after Unload.
		this.garrisons.ForEach(garrison => garrison.OnShipCollectionChanged -= this.Garrison_OnShipCollectionChanged);
		this.garrisons.Clear();
		base.Unload();
	}

	protected override void Refresh()
	{
		base.Refresh();
		// Ships are flattened in garrison order, then in each garrison's own ship order.
		List<GuiShip> guiShips = new List<GuiShip>();
		foreach (Garrison garrison in this.garrisons)
		{
			foreach (Ship ship in garrison.Ships)
			{
				guiShips.Add(new GuiShip(ship));
			}
		}
		foreach (ShipItem shipItem in this.ShipTable.GetChildren<ShipItem>(true))
		{
			if (shipItem.GuiShip != null)
			{
				shipItem.Unbind();
			}
			// Every checkbox is cleared on each refresh. After a rebuild nothing is selected, so
			// RefreshButtons disables all three buttons.
			shipItem.SelectionToggle.State = false;
		}
		this.ShipTable.ReserveChildren(guiShips.Count, this.ShipItemPrefab, "ShipItem");
		this.ShipTable.RefreshChildrenIList<GuiShip>(guiShips, new AgeTransform.RefreshTableItem<GuiShip>(this.RefreshShipItem));
		this.ShipTable.ArrangeChildren(false);
		this.RefreshButtons();
	}

	private void RefreshShipItem(AgeTransform tableItem, GuiShip guiShip, int index)
	{
		tableItem.GetComponent<ShipItem>().Bind(guiShip, base.gameObject);
	}

	private void RefreshButtons()
	{
		// A single checked ship is enough to enable create-fleet, scrap and sell together.
		bool anySelected = this.GetSelectedShips().Count > 0;
		this.CreateFleetButton.AgeTransform.Enable = anySelected;
		this.ScrapButton.AgeTransform.Enable = anySelected;
		this.SellButton.AgeTransform.Enable = anySelected;
	}

	private List<Ship> GetSelectedShips()
	{
		List<Ship> ships = new List<Ship>();
		foreach (ShipItem shipItem in this.ShipTable.GetChildren<ShipItem>(false))
		{
			// Children without a bound ship are skipped, as are unchecked ones.
			if (shipItem.GuiShip != null && shipItem.SelectionToggle.State)
			{
				ships.Add(shipItem.GuiShip.Ship);
			}
		}
		return ships;
	}

	private void OnToggleShipItem(ShipItem shipItem)
	{
		this.RefreshButtons();
	}

	private void OnCreateFleetCb(GameObject obj = null)
	{
		this.GuiGarrisonsHandler.CreateFleet(this.GetSelectedShips());
	}

	private void OnScrapCb(GameObject obj = null)
	{
		this.GuiGarrisonsHandler.ScrapShips(this.GetSelectedShips());
	}

	private void OnSellCb(GameObject obj = null)
	{
		// Selling asks for confirmation first. The selection is read again only when the player
		// confirms with Ok.
		Gui.GuiService.ShowMessage("%ShipsManagementSellConfirmDescription", MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnSellConfirmation), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
	}

	private void OnSellConfirmation(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok)
		{
			this.GuiGarrisonsHandler.SellShips(this.GetSelectedShips());
		}
	}

	private void OnDragStarted(ShipItem shipItem)
	{
		this.GuiGarrisonsHandler.OnDragStarted(shipItem);
	}

	private void OnDragCompleted(ShipItem shipItem)
	{
		this.GuiGarrisonsHandler.OnDragCompleted();
	}

	private void GuiGarrisonsHandler_SelectedGarrisonsCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		Garrison garrison = e.Element as Garrison;
		// Elements that are not garrisons are ignored and do not mark the panel dirty.
		if (garrison == null)
		{
			return;
		}
		// The garrison is always unhooked and removed first, then added back only on an Add
		// action, so it is never listed or subscribed twice. For example, an Add for a garrison
		// already listed moves it to the end of the list with a single subscription. Any other
		// action leaves it out.
		garrison.OnShipCollectionChanged -= this.Garrison_OnShipCollectionChanged;
		this.garrisons.Remove(garrison);
		if (e.Action == CollectionChangeAction.Add)
		{
			garrison.OnShipCollectionChanged += this.Garrison_OnShipCollectionChanged;
			this.garrisons.Add(garrison);
		}
		this.Dirty = true;
	}

	private void Garrison_OnShipCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		this.Dirty = true;
	}
}
