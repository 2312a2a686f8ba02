/*
 * Plots one empire's statistic over the game's turns as a polyline. Bind stores the empire name,
 * snapshot and turn count and lays the points evenly from x 0 to 1 at y 0. AddFigure reads the
 * figure for each turn into a cached array and widens the caller's min and max. SetCurrentFigure
 * then normalizes the cached values by that range and animates the line. Calling AddFigure on
 * every graph before SetCurrentFigure lets all empires share one scale.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using UnityEngine;

public class VictoryScreenGraph : GuiBehaviour
{
	public AgePrimitivePolyline Polyline;

	private bool highlighted;

	public float BaseThickness = 0.7f;

	public float HighlightThickness = 1.4f;

	private StaticString empireName;

	private Snapshot snapshot;

	public float AnimationDuration = 0.5f;

	private Dictionary<StaticString, float[]> rawValues = new Dictionary<StaticString, float[]>();

	private int turnCount = -1;

	public bool Highlighted
	{
		get
		{
			return this.highlighted;
		}
		set
		{
			if (this.highlighted != value)
			{
				this.highlighted = value;
				// The thickness is changed only when the state actually flips.
				this.Polyline.PolylineRenderer.Thickness = ((!value) ? this.BaseThickness : this.HighlightThickness);
			}
		}
	}

	public void Bind(OfflineEmpire empire, Snapshot gameSnapshot, int turnCount)
	{
		Gui.Assert(turnCount >= 1);
		this.empireName = empire.Name;
		this.snapshot = gameSnapshot;
		this.turnCount = turnCount;
		this.Polyline.PolylineRenderer.Color = empire.Color;
		this.Polyline.Resize(this.turnCount);
		Vector2[] points = this.Polyline.Points;
		for (int i = 0; i < this.turnCount; i++)
		{
			points[i].x = (float)i / (float)(this.turnCount - 1);
			points[i].y = 0f;
		}
		this.Polyline.ApplyPoints(this.turnCount, 0f);
	}

	public void Unbind()
	{
		this.empireName = null;
		this.snapshot = null;
		this.rawValues.Clear();
		this.turnCount = -1;
	}

	public void AddFigure(StaticString figureName, ref float minValue, ref float maxValue)
	{
		Gui.Assert(this.turnCount > 0);
		float[] values = null;
		// A figure added again reuses its array, which BuildValues refills each time.
		if (!this.rawValues.TryGetValue(figureName, out values))
		{
			values = new float[this.turnCount];
			this.rawValues.Add(figureName, values);
		}
		this.BuildValues(figureName, ref values, ref minValue, ref maxValue);
	}

	public void SetCurrentFigure(StaticString figureName, float minValue, float maxValue)
	{
		Gui.Assert(this.rawValues.ContainsKey(figureName));
		float range = maxValue - minValue;
		float[] values = this.rawValues[figureName];
		Vector2[] points = this.Polyline.Points;
		for (int i = 0; i < this.turnCount; i++)
		{
			// With min 10 and max 30, a value of 25 normalizes to 0.75 and gives y 0.25. A zero
			// range puts every point at y 1.
			float normalizedValue = (range > 0f) ? ((values[i] - minValue) / range) : 0f;
			points[i].y = 1f - normalizedValue;
		}
		this.Polyline.ApplyPoints(this.turnCount, this.AnimationDuration);
	}

	private void BuildValues(StaticString figureName, ref float[] values, ref float minValue, ref float maxValue)
	{
		// The array is cleared so that turns with a missing turn or empire snapshot stay 0; those
		// turns do not touch min or max.
		Array.Clear(values, 0, values.Length);
		for (int i = 0; i < this.turnCount; i++)
		{
			string id = string.Format(GameStatisticsManager.TurnSnapshotId, i);
			Snapshot turnSnapshot = null;
			if (!this.snapshot.TryGetSnapshot(id, out turnSnapshot))
			{
				Gui.LogWarning("No data for {0}", new object[1]
				{
					id
				});
			}
			else
			{
				Snapshot empireSnapshot = null;
				if (!turnSnapshot.TryGetSnapshot(this.empireName, out empireSnapshot))
				{
					Gui.LogWarning("No data for {0}", new object[1]
					{
						this.empireName
					});
				}
				else
				{
					float figureValue = 0f;
					if (!empireSnapshot.TryRead(figureName, out figureValue))
					{
						// A missing figure is only logged; the value TryRead produced is still
						// stored and counted in min and max.
						Gui.LogWarning("No data for {0}", new object[1]
						{
							figureName
						});
					}
					values[i] = figureValue;
					minValue = Mathf.Min(minValue, figureValue);
					maxValue = Mathf.Max(maxValue, figureValue);
				}
			}
		}
	}
}
