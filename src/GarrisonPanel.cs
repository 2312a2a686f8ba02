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
