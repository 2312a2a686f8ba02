/*
 * Base for auctions that collect the items an empire could give up, rank them, and turn them into
 * orders one at a time. Subclasses fill AuctionItems in GatherAuctionItems after calling the base,
 * which clears the list. SortAuctionItems puts the highest-ranked item first, and SellNext then
 * takes items from the front.
 */
using Cyrotor.Unity.Game.Orders;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public abstract class BailiffAuction<T> : IBailiffAuction where T : IAuctionItem
{
	private List<T> items = new List<T>();

	[XmlAttribute]
	[System.ComponentModel.DefaultValue(2147483647)]
	public int MaximumNumberOfSales { get; private set; }

	public BailiffAuction()
	{
		this.MaximumNumberOfSales = int.MaxValue;
	}

	public virtual void GatherAuctionItems(Empire empire)
	{
		this.ClearAuctionItems(empire);
	}

	public bool HasItemsToSell(Empire empire)
	{
		// Gathers and then clears again, so the list ends up empty whatever it held before the
		// call.
		this.GatherAuctionItems(empire);
		bool result = this.AuctionItems.Count > 0;
		this.ClearAuctionItems(empire);
		return result;
	}

	[XmlIgnore]
	public List<T> AuctionItems
	{
		get
		{
			return this.items;
		}
	}

	public virtual void SortAuctionItems()
	{
		// Negating CompareTo sorts in descending order, which leaves the highest score at index 0
		// for SellNext.
		this.items.Sort((T left, T right) => -1 * left.CompareTo(right));
	}

	public Cyrotor.Unity.Game.Orders.Order SellNext(Empire empire, ref List<AuctionInstruction> instructions)
	{
		Cyrotor.Unity.Game.Orders.Order result = null;
		if (this.items.Count > 0)
		{
			T t = this.items[0];
			result = this.SellOne(empire, t, ref instructions);
			// The item is removed after SellOne, so each call consumes exactly one item even when
			// SellOne returns null.
			this.items.RemoveAt(0);
		}
		return result;
	}

	protected abstract Cyrotor.Unity.Game.Orders.Order SellOne(Empire empire, T auctionItem, ref List<AuctionInstruction> instructions);

	public virtual void PostDeserialization(BailiffDefinition bailiffDefinition)
	{
	}

	protected void ClearAuctionItems(Empire empire)
	{
		this.items.Clear();
	}
}
