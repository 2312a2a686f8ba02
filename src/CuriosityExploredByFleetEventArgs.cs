/*
 * Event arguments holding a curiosity explored by a fleet and the start and end times of the
 * exploration, all fixed at construction.
 */
using System;

public class CuriosityExploredByFleetEventArgs : EventArgs
{
	public CuriosityExploredByFleetEventArgs(Curiosity curiosity, double startTime, double endTime)
	{
		this.Curiosity = curiosity;
		this.StartTime = startTime;
		this.EndTime = endTime;
	}

	public Curiosity Curiosity { get; private set; }

	public double StartTime { get; private set; }

	public double EndTime { get; private set; }
}
