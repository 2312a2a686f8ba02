/*
 * Groups a card's ship items by hull size and tracks ownership through each item's Card field:
 * adding an item points it at this card, and resetting clears that field only on items that still
 * point here. RefreshShipItemList rebuilds the items from the subclass's ShipsData. Any change
 * marks the layout dirty, so the next Refresh recomputes the card rectangle and the info.
 * Subclasses supply the ship data and the fighter-bomber display.
 */
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

/// <summary>
/// A card of the battle screens showing ships (a flotilla, or a whole fleet), sorted by size, in its
/// group's colour.
/// </summary>
public abstract class EncounterPlayShipCard3D : GuiBehaviour
{
	/// <summary>
	/// Makes the ship items draggable (the setup screen's cards).
	/// </summary>
	public bool InteractiveShipItems;

	public EncounterPlayShipCard3D.ShipCardCallback OnShipListChanged;

	protected bool dirtyShipPositions;

	protected bool hiddenCard;

	protected Rect localCardRect;

	/// <summary>
	/// Keyed by hull size; items with no size go under the empty key, and each size's list is
	/// created the first time it is asked for.
	/// </summary>
	private Dictionary<StaticString, List<EncounterPlayShipItem>> shipItemsBySize = new Dictionary<StaticString, List<EncounterPlayShipItem>>();

	public delegate void ShipCardCallback(EncounterPlayShipCard3D card);

	public EncounterPlayShipItem[] AllShips
	{
		get
		{
			// Built anew on every read, so callers can change the size lists while walking the
			// result.
			List<EncounterPlayShipItem> result = new List<EncounterPlayShipItem>();
			foreach (List<EncounterPlayShipItem> shipItems in this.shipItemsBySize.Values)
			{
				result.AddRange(shipItems);
			}

			return result.ToArray();
		}
	}

	public Rect CardRect
	{
		get
		{
			return this.localCardRect;
		}
	}

	public Color Color { get; set; }

	public bool Hidden
	{
		get
		{
			return this.hiddenCard;
		}

		set
		{
			this.hiddenCard = value;
		}
	}

	public abstract IEnumerable<IEncounterShipRequestedData> ShipsData { get; }

	public void CheckShipLists()
	{
		foreach (List<EncounterPlayShipItem> shipItems in this.shipItemsBySize.Values)
		{
			// Drops null entries and items that another card has taken over, since an item belongs
			// to one card at a time.
			shipItems.RemoveAll(shipItem => shipItem == null || shipItem.Card != this);
		}
	}

	public List<EncounterPlayShipItem> GetShipListFromSize(StaticString shipSize)
	{
		List<EncounterPlayShipItem> shipItems;
		if (!this.shipItemsBySize.TryGetValue(shipSize ?? StaticString.Empty, out shipItems))
		{
			shipItems = new List<EncounterPlayShipItem>();
			this.shipItemsBySize.Add(shipSize ?? StaticString.Empty, shipItems);
		}

		return shipItems;
	}

	/// <summary>
	/// Lays the ships out again when they changed (or when forced); true when it did.
	/// </summary>
	public virtual bool Refresh(bool forceRefresh = false)
	{
		// A hidden card keeps its dirty flag, so the layout it skipped happens on the first
		// Refresh after it is shown.
		if (this.hiddenCard || (!this.dirtyShipPositions && !forceRefresh))
		{
			return false;
		}

		this.RecomputeCardRects(this.AgeTransform.Height);
		this.RefreshInfo();
		this.dirtyShipPositions = false;
		return true;
	}

	public void RefreshFighterBombers(EncounterFighterBomberCard2D fighterBomberCard, bool useSetup)
	{
		if (fighterBomberCard != null)
		{
			this.RefreshFighterBomberData(fighterBomberCard, useSetup);
		}
	}

	/// <summary>
	/// Builds one ship item per ship the card shows.
	/// </summary>
	public void RefreshShipItemList()
	{
		this.ResetContent();
		foreach (IEncounterShipRequestedData shipData in this.ShipsData)
		{
			GameObject shipItemObject = new GameObject("ShipItem");
			shipItemObject.transform.SetParent(this.transform);
			EncounterPlayShipItem shipItem = this.InteractiveShipItems ? shipItemObject.AddComponent<EncounterPlayShipItemInteractive>() : shipItemObject.AddComponent<EncounterPlayShipItem>();
			shipItem.Bind(shipData);
			this.AddShipItem_Internal(shipItem);
		}
	}

	public void ResetContent()
	{
		// Walks the AllShips copy and detaches only the items this card still owns, so items moved
		// to another card keep their new card.
		foreach (EncounterPlayShipItem shipItem in this.AllShips)
		{
			if (shipItem.Card == this)
			{
				shipItem.Card = null;
			}
		}

		this.shipItemsBySize.Clear();
		this.dirtyShipPositions = true;
	}

	protected void AddShipItem_Internal(EncounterPlayShipItem shipItem)
	{
		List<EncounterPlayShipItem> shipItems = this.GetShipListFromSize(shipItem.Size);
		// The Contains check stops an item that is added twice from appearing twice in its size
		// list.
		if (!shipItems.Contains(shipItem))
		{
			shipItems.Add(shipItem);
		}

		shipItem.Card = this;
		this.dirtyShipPositions = true;
	}

	protected virtual void RecomputeCardRects(float cardHeight)
	{
		this.localCardRect = new Rect(0f, 0f, this.AgeTransform.Width, cardHeight);
	}

	protected abstract void RefreshFighterBomberData(EncounterFighterBomberCard2D fighterBomberCard, bool useSetup);

	protected virtual void RefreshInfo()
	{
	}
}
