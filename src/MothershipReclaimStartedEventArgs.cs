/*
 * Event data for a wrecked mothership's reclaim: the constructor sets the mothership, start time
 * and end time once, and all three are read-only afterwards.
 */
using System;

public class MothershipReclaimStartedEventArgs : EventArgs
{
	public MothershipReclaimStartedEventArgs(WreckedMothership wreckedMothership, double startTime, double endTime)
	{
		this.WreckedMothership = wreckedMothership;
		this.StartTime = startTime;
		this.EndTime = endTime;
	}

	public WreckedMothership WreckedMothership { get; private set; }

	public double StartTime { get; private set; }

	public double EndTime { get; private set; }
}
