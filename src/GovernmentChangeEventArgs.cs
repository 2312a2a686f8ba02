/*
 * Event data carrying only a senate, set once at construction.
 */
using System;

public class GovernmentChangeEventArgs : EventArgs
{
	public GovernmentChangeEventArgs(Senate senate)
	{
		this.Senate = senate;
	}

	public Senate Senate { get; private set; }
}
