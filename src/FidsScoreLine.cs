// The game's score line of one FIDSI value on a planet label or card.
using UnityEngine;

public class FidsScoreLine : GuiBehaviour
{
	public AgeTooltip Tooltip;

	public string Symbol { get; private set; }

	public float[] Thresholds { get; private set; }

	public Color Color { get; private set; }

	public float Value { get; private set; }

	public void Bind(string symbol, float[] thresholds, Color color)
	{
		this.Symbol = symbol;
		this.Thresholds = thresholds;
		this.Color = color;
	}

	public void RefreshSimple(float value, float[] thresholds)
	{
		this.Value = value;
		this.Thresholds = thresholds;
	}
}
