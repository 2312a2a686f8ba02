using System;

/// <summary>
/// The planet focused in the system discovery view changed (null when none is).
/// </summary>
public class FocusedPlanetChangedEventArgs : EventArgs
{
	public FocusedPlanetChangedEventArgs(GalaxyPlanet focusedPlanet)
	{
		this.FocusedPlanet = focusedPlanet;
	}

	public GalaxyPlanet FocusedPlanet { get; private set; }
}
