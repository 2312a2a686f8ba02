using System.Collections;

/// <summary>
/// View level of one star system, activated with the galaxy star system to show.
/// </summary>
public class GalaxyViewLevel_SystemManagement : GalaxyViewLevel, IStarSystemGalaxyViewLevel
{
	public GalaxyStarSystem StarSystem { get; private set; }

	public override IEnumerator ActivateAsync(bool active, params object[] parameters)
	{
		yield return base.ActivateAsync(active, parameters);
		if (active && parameters != null && parameters.Length > 0 && parameters[0] is GalaxyStarSystem)
		{
			this.StarSystem = (GalaxyStarSystem)parameters[0];
		}
	}
}
