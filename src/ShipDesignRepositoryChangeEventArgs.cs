/*
 * Carries the kind of repository change and the design it concerns, both fixed at construction.
 */
using System;

public class ShipDesignRepositoryChangeEventArgs : EventArgs
{
	public ShipDesignRepositoryChangeEventArgs(ShipDesignRepositoryChangeAction action, ShipDesign shipDesign)
	{
		this.Action = action;
		this.ShipDesign = shipDesign;
	}

	public ShipDesignRepositoryChangeAction Action { get; private set; }

	public ShipDesign ShipDesign { get; private set; }
}
