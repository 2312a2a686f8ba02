/*
 * Event data pairing the colonized planet before a change with the one after; the constructor
 * stores both unchecked, nulls included.
 */
using System;

public class ColonizedPlanetChangedArgs : EventArgs
{
	public ColonizedPlanetChangedArgs(ColonizedPlanet oldColonizedPlanet, ColonizedPlanet newColonizedPlanet)
	{
		this.OldColonizedPlanet = oldColonizedPlanet;
		this.NewColonizedPlanet = newColonizedPlanet;
	}

	public ColonizedPlanet OldColonizedPlanet { get; private set; }

	public ColonizedPlanet NewColonizedPlanet { get; private set; }
}
