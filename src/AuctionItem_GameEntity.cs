/*
 * Pairs a game entity with a score for auction ranking. CompareTo orders by score, breaks ties
 * with another entity item by entity GUID, and leaves ties with other item kinds at 0.
 */
using Cyrotor;

public class AuctionItem_GameEntity : IAuctionItem
{
	public IGameEntity GameEntity
	{
		get;
		set;
	}

	public GameEntityGUID ItemGuid
	{
		get
		{
			return GameEntity.GUID;
		}
	}

	public float Score
	{
		get;
		set;
	}

	public AuctionItem_GameEntity(IGameEntity gameEntity, float score)
	{
		GameEntity = gameEntity;
		Score = score;
	}

	public int CompareTo(IAuctionItem item)
	{
		int compareResult = Score.CompareTo(item.Score);
		if (compareResult == 0 && item is AuctionItem_GameEntity)
		{
			compareResult = ItemGuid.CompareTo((item as AuctionItem_GameEntity).ItemGuid);
		}
		return compareResult;
	}
}
