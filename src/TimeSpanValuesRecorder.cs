using System;
using System.Collections.Generic;

/// <summary>
/// Keeps the values recorded over a rolling time window and their sum, e.g. the damage a ship dealt
/// to a target over the last ten seconds.
/// </summary>
public class TimeSpanValuesRecorder : IDisposable
{
	private readonly Queue<KeyValuePair<double, float>> records = new Queue<KeyValuePair<double, float>>();

	public TimeSpanValuesRecorder(double timeSpan)
	{
		this.TimeSpan = timeSpan;
	}

	public double TimeSpan { get; private set; }

	public float AccumulatedValue { get; private set; }

	public float AccumulatedValuePerSecond
	{
		get
		{
			return (this.TimeSpan > 0.0) ? (float)(this.AccumulatedValue / this.TimeSpan) : this.AccumulatedValue;
		}
	}

	public void RecordValue(double time, float value)
	{
		this.records.Enqueue(new KeyValuePair<double, float>(time, value));
		this.AccumulatedValue += value;
	}

	/// <summary>
	/// Drops the values older than the window; true when some were dropped.
	/// </summary>
	public bool Update(double time)
	{
		bool updated = false;
		while (this.records.Count > 0 && this.records.Peek().Key < time - this.TimeSpan)
		{
			this.AccumulatedValue -= this.records.Dequeue().Value;
			updated = true;
		}

		if (this.records.Count == 0)
		{
			this.AccumulatedValue = 0f;
		}

		return updated;
	}

	public void Dispose()
	{
		this.records.Clear();
		this.AccumulatedValue = 0f;
	}
}
