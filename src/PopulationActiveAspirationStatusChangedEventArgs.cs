/*
 * Event data for StatusChanged, carrying the aspiration and its new state; since Fulfilled is 0, a
 * default StatusType reads as Fulfilled.
 */
using System;

public class PopulationActiveAspirationStatusChangedEventArgs : EventArgs
{
    public enum StatusType
    {
        Fulfilled = 0,
        Unfulfilled = 1,
    }

    public PopulationActiveAspirationStatusChangedEventArgs(PopulationActiveAspiration activeAspiration, StatusType status)
    {
        this.ActiveAspiration = activeAspiration;
        this.Status = status;
    }

    public PopulationActiveAspiration ActiveAspiration { get; private set; }
    public StatusType Status { get; private set; }
}
