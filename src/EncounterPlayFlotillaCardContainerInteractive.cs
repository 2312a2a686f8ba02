/*
 * Adds drag-and-drop on top of the flotilla container. It tracks the ship being dragged so each 2D
 * overlay can show that ship's efficiency at its flotilla's range, and redraws the overlays when a
 * drag starts or ends or when the 3D cards report a change. OnDropShipItem moves a dropped ship to
 * the card under its center; a juggernaut that cannot be added directly is swapped with a ship the
 * setup picks. Binding needs the group's Setup, because every card is given FlotillaSetups[index].
 */
using UnityEngine;

public class EncounterPlayFlotillaCardContainerInteractive : EncounterPlayFlotillaCardContainer
{
	private EncounterPlayShipItem CurrentDraggedShipItem { get; set; }

	public override void OnHide()
	{
		this.CurrentDraggedShipItem = null;
		base.OnHide();
	}

	public bool OnDropShipItem(EncounterPlayShipItemInteractive shipItem)
	{
		// The drop target is chosen by the dragged item's center, not by its whole rectangle.
		Vector2 center = shipItem.AgeTransform.Position.center;
		for (int i = 0; i < this.shipCards.Count; i++)
		{
			EncounterPlayFlotillaCard3DInteractive targetCard = this.shipCards[i] as EncounterPlayFlotillaCard3DInteractive;
			Gui.AssertNotNull(targetCard);
			bool isInsideCard = targetCard.CardRect.Contains(center);
			bool canAddShip = targetCard.CanAddShipItem(shipItem);
			if (isInsideCard)
			{
				EncounterPlayFlotillaCard3DInteractive sourceCard = shipItem.Card as EncounterPlayFlotillaCard3DInteractive;
				Gui.AssertNotNull(sourceCard);
				if (canAddShip)
				{
					// The ship is taken off its source first; if that fails the drop is refused
					// and nothing changes.
					if (sourceCard.RemoveShipItem(shipItem, true))
					{
						targetCard.AddShipItem(shipItem);
						return true;
					}
					return false;
				}
				else if (shipItem.Size == Ship.ShipSizeJuggernaut)
				{
					EncounterShipSetup shipToSwapWith;
					if (EncounterFlotillaSetup.TryFindShipToSwapWith(shipItem.ShipSetup, sourceCard.EncounterFlotillaSetup, targetCard.EncounterFlotillaSetup, out shipToSwapWith))
					{
						EncounterPlayShipItemInteractive swappedShipItem = null;
						for (int j = 0; j < targetCard.AllShips.Length; j++)
						{
							EncounterPlayShipItemInteractive candidateShipItem = targetCard.AllShips[j] as EncounterPlayShipItemInteractive;
							if (candidateShipItem != null && candidateShipItem.ShipSetup == shipToSwapWith)
							{
								swappedShipItem = candidateShipItem;
								break;
							}
						}
						// The setup named a partner ship, but no item on the target card holds it,
						// so the drop is refused before anything moves.
						if (swappedShipItem == null)
						{
							return false;
						}
						// Both removals skip the CanRemoveShip check, since the pair to exchange
						// was already chosen by TryFindShipToSwapWith.
						if (!sourceCard.RemoveShipItem(shipItem, false))
						{
							return false;
						}
						if (!targetCard.RemoveShipItem(swappedShipItem, false))
						{
							// Puts the dragged ship back on its source card so a failed swap
							// leaves both cards as they were.
							sourceCard.AddShipItem(shipItem);
							return false;
						}
						targetCard.AddShipItem(shipItem);
						sourceCard.AddShipItem(swappedShipItem);
						return true;
					}
				}
			}
		}
		return false;
	}

	protected override void BindFlotillaCard3D(EncounterPlayFlotillaCard3D flotillaCard3D, int index)
	{
		EncounterPlayFlotillaCard3DInteractive encounterPlayFlotillaCard3DInteractive = flotillaCard3D as EncounterPlayFlotillaCard3DInteractive;
		if (encounterPlayFlotillaCard3DInteractive == null)
		{
			Gui.AssertNotNull(encounterPlayFlotillaCard3DInteractive);
		}
		else
		{
			// Assumes index is within the group's setups.
			encounterPlayFlotillaCard3DInteractive.EncounterFlotillaSetup = this.EncounterGroup.Setup.FlotillaSetups[index];
			base.BindFlotillaCard3D(flotillaCard3D, index);
		}
	}

	protected override void BindFlotillaCard2D(AgeTransform tableItem, EncounterPlayShipCard3D card3D, int index)
	{
		EncounterPlayFlotillaCard2D component = tableItem.GetComponent<EncounterPlayFlotillaCard2D>();
		if (component != null && card3D is EncounterPlayFlotillaCard3D)
		{
			EncounterPlayFlotillaCard3D encounterPlayFlotillaCard3D = card3D as EncounterPlayFlotillaCard3D;
			component.Bind(encounterPlayFlotillaCard3D.FlotillaData, encounterPlayFlotillaCard3D, this.EncounterGroup.Leader.Empire.Color, index, this.TutorialKeyPrefix);
			// The overlay gets the current drag item before refreshing so the dragged-ship gauge
			// appears or clears.
			component.CurrentDraggedShipItem = this.CurrentDraggedShipItem;
			component.RefreshNow();
		}
	}

	protected override bool RefreshShipCards3D()
	{
		bool result = base.RefreshShipCards3D();
		// Overlays are only redrawn when the base reports that the 3D cards changed.
		if (result)
		{
			this.RefreshFlotillaCards2D();
		}
		return result;
	}

	private void OnShipItemDragStarted(EncounterPlayShipItem shipItem)
	{
		this.CurrentDraggedShipItem = shipItem;
		this.RefreshFlotillaCards2D();
	}

	private void OnShipItemDragCompleted()
	{
		this.CurrentDraggedShipItem = null;
		this.RefreshFlotillaCards2D();
	}
}
