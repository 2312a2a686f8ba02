/*
 * Event data naming a colonized star system and the improvement scrapped from it; both are set
 * once, by the constructor.
 */
using System;

public class StarSystemImprovementScrappedEventArgs : EventArgs
{
	public StarSystemImprovementScrappedEventArgs(ColonizedStarSystem colonizedStarSystem, StarSystemImprovement starSystemImprovement)
	{
		this.ColonizedStarSystem = colonizedStarSystem;
		this.StarSystemImprovement = starSystemImprovement;
	}

	public ColonizedStarSystem ColonizedStarSystem { get; private set; }

	public StarSystemImprovement StarSystemImprovement { get; private set; }
}
