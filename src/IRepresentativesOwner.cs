/// <summary>
/// Has members elected by its population.
/// </summary>
public interface IRepresentativesOwner
{
	int RepresentativesCount { get; }
}
