/// <summary>
/// A planet's status, uniqueness, pirate lair system flag and ghost colonized planet.
/// </summary>
public interface IPlanetStatusProvider
{
	GuiPlanet.PlanetStatuses PlanetStatus { get; }

	bool PlanetIsUnique { get; }

	ColonizedPlanet GhostColonizedPlanet { get; }

	bool PlanetIsInPirateLairSystem { get; }
}
