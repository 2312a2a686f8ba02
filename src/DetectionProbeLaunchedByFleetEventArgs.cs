/*
 * Event data for a fleet's detection probe: the game node it concerns and its start and end times,
 * set once.
 */
using System;

public class DetectionProbeLaunchedByFleetEventArgs : EventArgs
{
	public DetectionProbeLaunchedByFleetEventArgs(GameNode node, double startTime, double endTime)
	{
		this.Node = node;
		this.StartTime = startTime;
		this.EndTime = endTime;
	}

	public GameNode Node { get; private set; }

	public double StartTime { get; private set; }

	public double EndTime { get; private set; }
}
