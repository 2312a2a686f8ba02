/// <summary>
/// A galaxy view level tied to one star system.
/// </summary>
public interface IStarSystemGalaxyViewLevel
{
	GalaxyStarSystem StarSystem { get; }
}
