/*
 * Event data naming the diplomatic pressure effect whose state changed.
 */
using System;

public class DiplomaticPressureEffectStateChangeEventArgs : EventArgs
{
	public DiplomaticPressureEffectStateChangeEventArgs(DiplomaticPressureEffect diplomaticPressureEffect)
	{
		this.DiplomaticPressureEffect = diplomaticPressureEffect;
	}

	public DiplomaticPressureEffect DiplomaticPressureEffect { get; private set; }
}
