/// <summary>
/// Interactive flotilla card that edits its EncounterFlotillaSetup when ships are moved on or off
/// it. Each operation returns false for a hidden card and asks the setup first; only once the setup
/// accepts does it update the card's own ship list and raise OnShipListChanged, which bound 2D
/// overlays use to redraw. EncounterFlotillaSetup must be assigned before any of these calls.
/// </summary>
public class EncounterPlayFlotillaCard3DInteractive : EncounterPlayFlotillaCard3D
{
	public EncounterFlotillaSetup EncounterFlotillaSetup { get; set; }

	public bool CanAddShipItem(EncounterPlayShipItemInteractive shipItem)
	{
		if (this.hiddenCard)
		{
			return false;
		}
		Gui.AssertNotNull(this.EncounterFlotillaSetup);
		return this.EncounterFlotillaSetup.CanAddShip(shipItem.ShipSetup);
	}

	public bool AddShipItem(EncounterPlayShipItemInteractive shipItem)
	{
		if (this.hiddenCard)
		{
			return false;
		}
		if (!this.EncounterFlotillaSetup.CanAddShip(shipItem.ShipSetup))
		{
			return false;
		}
		if (this.EncounterFlotillaSetup.AddShip(shipItem.ShipSetup, true))
		{
			this.AddShipItem_Internal(shipItem);
			if (this.OnShipListChanged != null)
			{
				this.OnShipListChanged(this);
			}
			return true;
		}
		return false;
	}

	public bool RemoveShipItem(EncounterPlayShipItemInteractive shipItem, bool checkBeforeRemove = true)
	{
		if (this.hiddenCard)
		{
			return false;
		}
		this.CheckShipLists();
		if (!checkBeforeRemove || this.EncounterFlotillaSetup.CanRemoveShip(shipItem.ShipSetup))
		{
			if (this.EncounterFlotillaSetup.RemoveShip(shipItem.ShipSetup) && this.GetShipListFromSize(shipItem.Size).Remove(shipItem))
			{
				shipItem.Card = null;
				this.dirtyShipPositions = true;
				if (this.OnShipListChanged != null)
				{
					this.OnShipListChanged(this);
				}
				return true;
			}
		}
		return false;
	}
}
