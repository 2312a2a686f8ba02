/*
 * Carries the force truce whose state just changed to OnForceTruceStateChanged listeners.
 */
using System;
using Cyrotor.Unity.Event;


public class ForceTruceStateChangedEventArgs : EventArgs
{
	public ForceTruceStateChangedEventArgs(ForceTruce forceTruce)
	{
		this.ForceTruce = forceTruce;
	}

	public ForceTruce ForceTruce { get; set; }
}
