// Stand-in for the framework's GUI animation: one animated property with its key values; no animation runs.
using System.Collections.Generic;
using System;

[Serializable]
public class AgeModifierItem
{
	private readonly List<object> values = new List<object>();

	public string TargetComponentName { get; set; }

	public string TargetPropertyName { get; set; }

	public float StartDelay { get; set; }

	public float Duration { get; set; }

	public bool AutoTrigger { get; set; }

	public AgeInterpolationMode InterpolationMode { get; set; }

	public bool Running { get; set; }

	public void SetValue(int index, object value)
	{
		while (this.values.Count <= index)
		{
			this.values.Add(null);
		}

		this.values[index] = value;
	}

	public object GetValue(int index)
	{
		// A value the prefab would hold and nothing has set reads as zero (the values are numbers).
		return (index < this.values.Count && this.values[index] != null) ? this.values[index] : (object)0f;
	}

	public void StartAnimation()
	{
		this.Running = false;
	}

	public AgeInterpolationMode AnimationMode
	{
		get
		{
			return this.InterpolationMode;
		}
		set
		{
			this.InterpolationMode = value;
		}
	}

	public AgeModifierMode ModifierMode { get; set; }

	public float CurrentTime { get; set; }

	public bool IsRunning
	{
		get
		{
			return this.Running;
		}
	}

	public int NumValues
	{
		get
		{
			return this.values.Count;
		}
	}

	public void StartAnimationReverse()
	{
		this.Running = false;
	}

	public void PauseAnimation()
	{
		this.Running = false;
	}

	public void Reset(bool toEnd)
	{
		this.Running = false;
		this.CurrentTime = toEnd ? this.Duration : 0f;
	}

	public void ResetToEnd(bool noCallbacksCall)
	{
		this.Reset(true);
	}

	public static class InitializationMode
	{
		public const int StartValue = 0;

		public const int EndValue = 1;

		public const int CurrentValue = 2;
	}
}
