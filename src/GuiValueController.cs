/*
 * Holds a float value, starting at 1, and calls each registered callback in list order when the
 * value changes. The CurrentValue setter notifies only on a real change, while ForceValue always
 * notifies. Combine and Remove manage the callback list, which is created on first use.
 */
using System.Collections.Generic;
using UnityEngine;

public class GuiValueController : GuiBehaviour
{
	public List<ValueChangedDelegate> ValueChangedObserverCallbacks;

	private float currentValue = 1f;

	public delegate void ValueChangedDelegate(float value);

	[global::AgeModifierTarget]
	public float CurrentValue
	{
		get
		{
			return this.currentValue;
		}
		set
		{
			if (value != this.currentValue)
			{
				this.currentValue = value;
				this.OnValueChanged(value);
			}
		}
	}

	public void ForceValue(float value)
	{
		this.currentValue = value;
		this.OnValueChanged(value);
	}

	private void OnValueChanged(float newValue)
	{
		if (this.ValueChangedObserverCallbacks != null)
		{
			for (int i = 0; i < this.ValueChangedObserverCallbacks.Count; i++)
			{
				this.ValueChangedObserverCallbacks[i](newValue);
			}
		}
	}

	/// <summary>
	/// Duplicates are allowed: a delegate combined twice runs twice per change, and each Remove
	/// takes out one occurrence.
	/// </summary>
	public void Combine(ValueChangedDelegate valueChangedDelegate)
	{
		if (this.ValueChangedObserverCallbacks == null)
		{
			this.ValueChangedObserverCallbacks = new List<ValueChangedDelegate>(1);
		}
		this.ValueChangedObserverCallbacks.Add(valueChangedDelegate);
	}

	public void Remove(ValueChangedDelegate valueChangedDelegate)
	{
		if (this.ValueChangedObserverCallbacks == null)
		{
			return;
		}
		this.ValueChangedObserverCallbacks.Remove(valueChangedDelegate);
	}
}
