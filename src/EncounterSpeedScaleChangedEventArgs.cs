/*
 * Event data for a change in an encounter's speed scale, carrying both the previous and the new
 * value.
 */
using System;

public class EncounterSpeedScaleChangedEventArgs : EventArgs
{
	public EncounterSpeedScaleChangedEventArgs(Encounter encounter, float oldValue, float newValue)
	{
		this.Encounter = encounter;
		this.OldValue = oldValue;
		this.NewValue = newValue;
	}

	public Encounter Encounter { get; private set; }

	public float NewValue { get; private set; }

	public float OldValue { get; private set; }
}
