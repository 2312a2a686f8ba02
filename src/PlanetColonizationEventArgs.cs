/*
 * Carries the empire and planet of a colonization, both fixed when the arguments are created.
 */
using System;

public class PlanetColonizationEventArgs : EventArgs
{
	public PlanetColonizationEventArgs(Empire empire, Planet planet)
	{
		this.Empire = empire;
		this.Planet = planet;
	}

	public Empire Empire { get; private set; }

	public Planet Planet { get; private set; }
}
