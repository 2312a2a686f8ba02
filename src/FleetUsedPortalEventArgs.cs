/*
 * Event data for a fleet's portal use: its time and its start and goal node positions, fixed at
 * construction.
 */
using System;

public class FleetUsedPortalEventArgs : EventArgs
{
	public FleetUsedPortalEventArgs(Fleet fleet, double time, NodePosition start, NodePosition goal)
	{
		this.Fleet = fleet;
		this.Time = time;
		this.Start = start;
		this.Goal = goal;
	}

	public Fleet Fleet { get; private set; }

	public double Time { get; private set; }

	public NodePosition Start { get; private set; }

	public NodePosition Goal { get; private set; }
}
