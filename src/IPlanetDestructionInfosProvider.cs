/// <summary>
/// Gives the number of remaining charge turns for a planet destruction.
/// </summary>
public interface IPlanetDestructionInfosProvider
{
	int RemainingChargeTurns { get; }
}
