/// <summary>
/// A game entity computing war exhaust compensation for a given empire.
/// </summary>
public interface IWarExhaustCompensationProvider : IGameEntity
{
	float ComputeWarExhaustCompensation(Empire compensatedEmpire);
}
