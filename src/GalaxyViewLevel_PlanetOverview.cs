using System.Collections;

/// <summary>
/// View level of one planet, activated with the galaxy planet to show.
/// </summary>
public class GalaxyViewLevel_PlanetOverview : GalaxyViewLevel, IStarSystemGalaxyViewLevel
{
	public AbstractGalaxyPlanet GalaxyPlanet { get; private set; }

	public GalaxyStarSystem StarSystem
	{
		get
		{
			return this.GalaxyPlanet != null ? this.GalaxyPlanet.GalaxyStarSystem : null;
		}
	}

	public override IEnumerator ActivateAsync(bool active, params object[] parameters)
	{
		yield return base.ActivateAsync(active, parameters);
		if (active && parameters != null && parameters.Length > 0 && parameters[0] is AbstractGalaxyPlanet)
		{
			this.GalaxyPlanet = (AbstractGalaxyPlanet)parameters[0];
		}
	}
}
