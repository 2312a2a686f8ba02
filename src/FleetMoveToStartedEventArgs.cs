/*
 * Event data for a fleet starting a move: its estimated departure time and its movement progress
 * at arrival, all set once at construction.
 */
using System;

public class FleetMoveToStartedEventArgs : EventArgs
{
	public FleetMoveToStartedEventArgs(Fleet fleet, double estimatedTimeOfDeparture, float movementProgressAtArrival)
	{
		this.Fleet = fleet;
		this.EstimatedTimeOfDeparture = estimatedTimeOfDeparture;
		this.MovementProgressAtArrival = movementProgressAtArrival;
	}

	public Fleet Fleet { get; private set; }

	public double EstimatedTimeOfDeparture { get; private set; }

	public float MovementProgressAtArrival { get; private set; }
}
