using System.Collections.Generic;
using Cyrotor.Unity.Game.Orders;

/// <summary>
/// An auction of one bailiff pass: gathers an empire's items, ranks them and sells the best one at a time.
/// </summary>
public interface IBailiffAuction
{
	int MaximumNumberOfSales { get; }

	void GatherAuctionItems(Empire empire);

	bool HasItemsToSell(Empire empire);

	void SortAuctionItems();

	Cyrotor.Unity.Game.Orders.Order SellNext(Empire empire, ref List<AuctionInstruction> instructions);

	void PostDeserialization(BailiffDefinition bailiffDefinition);
}
