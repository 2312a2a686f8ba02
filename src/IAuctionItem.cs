/// <summary>
/// Something the bailiff may sell, ranked by its score.
/// </summary>
public interface IAuctionItem
{
	float Score { get; }

	int CompareTo(IAuctionItem item);
}
