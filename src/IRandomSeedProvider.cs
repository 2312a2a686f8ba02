/// <summary>
/// Gives the seed of the random draws made for it, the same on every client.
/// </summary>
public interface IRandomSeedProvider
{
	int RandomSeed { get; }
}
