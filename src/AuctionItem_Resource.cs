/// <summary>
/// Pairs a resource definition with a score and a salable amount for auction ranking. CompareTo
/// orders by score first. On a tie with another resource item, it compares the salable amounts. If
/// the two resource types differ and one of them is strategic, that item ranks higher whatever the
/// amounts are: 1 when this item is strategic, -1 when the other is. Score ties with other item
/// kinds return 0.
/// </summary>
public class AuctionItem_Resource : IAuctionItem
{
	public ResourceDefinition ResourceDefinition
	{
		get;
		set;
	}

	public float SalableAmount
	{
		get;
		set;
	}

	public float Score
	{
		get;
		set;
	}

	public AuctionItem_Resource(ResourceDefinition resourceDefinition, float score, float salableAmount)
	{
		this.Score = score;
		this.ResourceDefinition = resourceDefinition;
		this.SalableAmount = salableAmount;
	}

	public int CompareTo(IAuctionItem auctionItem)
	{
		int result = this.Score.CompareTo(auctionItem.Score);
		if (result == 0)
		{
			AuctionItem_Resource auctionItem_Resource = auctionItem as AuctionItem_Resource;
			if (auctionItem_Resource != null)
			{
				result = this.SalableAmount.CompareTo(auctionItem_Resource.SalableAmount);
				if (this.ResourceDefinition.ResourceType != auctionItem_Resource.ResourceDefinition.ResourceType)
				{
					if (this.ResourceDefinition.ResourceType == ResourceDefinition.Type.Strategic)
					{
						result = 1;
					}
					else if (auctionItem_Resource.ResourceDefinition.ResourceType == ResourceDefinition.Type.Strategic)
					{
						result = -1;
					}
				}
			}
		}
		return result;
	}
}
