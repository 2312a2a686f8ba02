using UnityEngine;

/// <summary>
/// A horizontal gauge: the main bar fills to the value's place between min and max, and the diff
/// bars show where the value is heading (gain or loss).
/// </summary>
public class ProgressGauge : GuiBehaviour
{
	public AgeTransform MainGauge;

	public AgeTransform PositiveDiffGauge;

	public AgeTransform NegativeDiffGauge;

	public bool Vertical;

	public float DiffGaugeMinimumSize;

	public void Refresh(float min, float max, float value, float diff = 0f)
	{
		float ratio = ProgressGauge.Ratio(min, max, value);
		float nextRatio = ProgressGauge.Ratio(min, max, value + diff);
		if (this.MainGauge != null)
		{
			this.MainGauge.PercentRight = 100f * Mathf.Min(ratio, nextRatio);
		}

		if (this.PositiveDiffGauge != null)
		{
			this.PositiveDiffGauge.Visible = nextRatio > ratio;
			this.PositiveDiffGauge.PercentLeft = 100f * ratio;
			this.PositiveDiffGauge.PercentRight = 100f * nextRatio;
		}

		if (this.NegativeDiffGauge != null)
		{
			this.NegativeDiffGauge.Visible = nextRatio < ratio;
			this.NegativeDiffGauge.PercentLeft = 100f * nextRatio;
			this.NegativeDiffGauge.PercentRight = 100f * ratio;
		}
	}

	protected virtual float GetDiffGaugeSize(float minimumLimit, float maximumLimit, float diffValue)
	{
		float value = Mathf.Abs(diffValue) / (maximumLimit - minimumLimit);
		float size = this.Vertical ? this.AgeTransform.Height * value : this.AgeTransform.Width * value;
		return Mathf.Max(size, this.DiffGaugeMinimumSize);
	}

	public static float Ratio(float min, float max, float value)
	{
		return (max > min) ? Mathf.Clamp01((value - min) / (max - min)) : 0f;
	}
}
