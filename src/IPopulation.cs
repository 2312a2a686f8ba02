/// <summary>
/// A population of one affinity, wherever it stands (on a planet or in transit on a ship).
/// </summary>
public interface IPopulation
{
}
