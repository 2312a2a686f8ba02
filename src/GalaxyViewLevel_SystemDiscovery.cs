using System;

/// <summary>
/// The galaxy view level where the planets of a star system being discovered are shown, one focused at a time.
/// </summary>
public class GalaxyViewLevel_SystemDiscovery : GalaxyViewLevel
{
	public event EventHandler<FocusedPlanetChangedEventArgs> FocusedPlanetChanged;

	public GalaxyPlanet FocusedPlanet { get; private set; }

	public void FocusPlanet(GalaxyPlanet galaxyPlanet)
	{
		if (object.ReferenceEquals(this.FocusedPlanet, galaxyPlanet))
		{
			return;
		}
		this.FocusedPlanet = galaxyPlanet;
		if (this.FocusedPlanetChanged != null)
		{
			this.FocusedPlanetChanged(this, new FocusedPlanetChangedEventArgs(galaxyPlanet));
		}
	}
}
