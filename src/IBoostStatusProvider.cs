/// <summary>
/// Reports whether a boost is active and how many turns it has left.
/// </summary>
public interface IBoostStatusProvider
{
	bool IsBoosted { get; }

	int RemainingTurns { get; }
}
