using Cyrotor;
using System;

public class AuctionItem_FactionPact : IAuctionItem
{
	public DiplomaticFactionPactEffect FactionPact
	{
		get;
		set;
	}

	public float Score
	{
		get;
		set;
	}

	public AuctionItem_FactionPact(DiplomaticFactionPactEffect factionPact, float score)
	{
		FactionPact = factionPact;
		Score = score;
	}

	public int CompareTo(IAuctionItem item)
	{
		// Ties on score with another faction pact are broken by the other empire's GUID; ties with
		// other item types stay at 0.
		int result = Score.CompareTo(item.Score);
		if (result == 0 && item is AuctionItem_FactionPact)
		{
			AuctionItem_FactionPact auctionItem_FactionPact = item as AuctionItem_FactionPact;
			result = FactionPact.Empire.GUID.CompareTo(auctionItem_FactionPact.FactionPact.Empire.GUID);
		}
		return result;
	}
}
