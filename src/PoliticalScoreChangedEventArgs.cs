using System;

/// <summary>
/// Raised when the score of one of a population's active politics changes.
/// </summary>
public class PoliticalScoreChangedEventArgs : EventArgs
{
	public PoliticalScoreChangedEventArgs(Population population)
	{
		this.Population = population;
	}

	public Population Population { get; private set; }
}
