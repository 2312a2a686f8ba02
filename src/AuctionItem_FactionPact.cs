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
		// Ties on score are broken by the other empire's GUID. item is assumed to be a faction
		// pact; any other type throws on a tie.
		int result = Score.CompareTo(item.Score);
		if (result == 0)
		{
			AuctionItem_FactionPact auctionItem_FactionPact = item as AuctionItem_FactionPact;
			result = FactionPact.Empire.GUID.CompareTo(auctionItem_FactionPact.FactionPact.Empire.GUID);
		}
		return result;
	}
}
