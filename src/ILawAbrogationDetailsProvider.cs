/// <summary>
/// Says whether a law can be abrogated, and the cost and delay of doing so.
/// </summary>
public interface ILawAbrogationDetailsProvider
{
	bool CanBeAbrogated { get; }

	float AbrogationCost { get; }

	int AbrogationDelay { get; }
}
