/*
 * Carries a planet and the start and end times of a mining probe a fleet launched, both as
 * doubles.
 */
using System;

public class MiningProbeLaunchedByFleetEventArgs : EventArgs
{
	public MiningProbeLaunchedByFleetEventArgs(Planet planet, double startTime, double endTime)
	{
		this.Planet = planet;
		this.StartTime = startTime;
		this.EndTime = endTime;
	}

	public Planet Planet { get; private set; }

	public double StartTime { get; private set; }

	public double EndTime { get; private set; }
}
