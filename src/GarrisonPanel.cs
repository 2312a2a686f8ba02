/*
 * Bind stores the garrison and client and sets Dirty so that Refresh later rebuilds the rows,
 * while Unbind unbinds every ShipItem row and clears both, after which Refresh stops after the
 * base call.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lists the ships of one garrison as ShipItem children of ShipTable.
/// </summary>
public class GarrisonPanel : GuiPanel
{
	public AgeTransform ShipTable;

	public Transform ShipItemPrefab;

	public bool ShowHeroShip { get; set; }

	public GuiGarrison GuiGarrison { get; private set; }

	public GameObject Client { get; private set; }

	public void Bind(Garrison garrison, GameObject client)
	{
		this.GuiGarrison = new GuiGarrison(garrison);
		this.Client = client;
		this.Dirty = true;
	}

	protected override void Refresh()
	{
		base.Refresh();
		if (this.GuiGarrison == null)
		{
			return;
		}

		// Copies the chosen ship list, which includes the hero ship only when ShowHeroShip is set,
		// so the table fills from a separate list.
		List<Ship> ships = new List<Ship>(this.ShowHeroShip ? this.GuiGarrison.Garrison.ShipsIncludingHero : this.GuiGarrison.Garrison.Ships);
		this.ShipTable.ReserveChildren(ships.Count, this.ShipItemPrefab, "ShipItem");
		// Each row gets a new GuiShip wrapper and the same client.
		this.ShipTable.RefreshChildrenIList<Ship>(ships, (tableItem, ship, index) => tableItem.GetComponent<ShipItem>().Bind(new GuiShip(ship), this.Client));
		this.ShipTable.ArrangeChildren(false);
	}

	public void Unbind()
	{
		if (this.ShipTable != null)
		{
			foreach (ShipItem shipItem in this.ShipTable.GetChildren<ShipItem>(true))
			{
				shipItem.Unbind();
			}
		}
		this.GuiGarrison = null;
		this.Client = null;
	}
}
