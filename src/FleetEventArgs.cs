/*
 * Event data carrying the single fleet an event concerns.
 */
using System;

public class FleetEventArgs : EventArgs
{
	public FleetEventArgs(Fleet fleet)
	{
		this.Fleet = fleet;
	}

	public Fleet Fleet { get; private set; }
}
