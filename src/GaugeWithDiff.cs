/*
 * Horizontal gauge that draws a current value and its pending change as two bars positioned by
 * pixel offsets. SetBoundaries must run before RefreshContent, because every offset is a ratio
 * between min and max. Both values are clamped into range, and the change bar is hidden when the
 * clamped change is zero.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GaugeWithDiff : GuiBehaviour
{
	public AgePrimitiveImage CurrentGauge;

	public AgePrimitiveImage FutureDiffGauge;

	private float minValue;

	private float maxValue;

	private float anchorValue;

	public void SetBoundaries(float minValue, float maxValue, float anchorValue)
	{
		this.minValue = minValue;
		this.maxValue = maxValue;
		this.anchorValue = anchorValue;
	}
	public void RefreshContent(float currentValue, float diffValue)
	{
		// Example: with min -10 and max 10, current 8 and diff 5 give a future of 10, so the shown
		// diff becomes 2.
		float futureValue = Mathf.Clamp(currentValue + diffValue, this.minValue, this.maxValue);
		currentValue = Mathf.Clamp(currentValue, this.minValue, this.maxValue);
		diffValue = futureValue - currentValue;
		this.FutureDiffGauge.AgeTransform.Visible = (diffValue != 0f);
		// For a non-negative future, the current bar spans from the anchor to the future value.
		// For a negative one, it spans from the future value to the anchor. In both cases the diff
		// bar covers the stretch between the current and future values.
		if (futureValue >= 0f)
		{
			this.CurrentGauge.AgeTransform.PixelOffsetLeft = this.ToOffsetLeft(this.anchorValue);
			this.CurrentGauge.AgeTransform.PixelOffsetRight = this.ToOffsetRight(futureValue);
			if (diffValue > 0f)
			{
				this.FutureDiffGauge.AgeTransform.PixelOffsetLeft = this.ToOffsetLeft(currentValue);
				this.FutureDiffGauge.AgeTransform.PixelOffsetRight = this.ToOffsetRight(futureValue);
			}
			else if (diffValue < 0f)
			{
				this.FutureDiffGauge.AgeTransform.PixelOffsetLeft = this.ToOffsetLeft(futureValue);
				this.FutureDiffGauge.AgeTransform.PixelOffsetRight = this.ToOffsetRight(currentValue);
			}
			return;
		}
		this.CurrentGauge.AgeTransform.PixelOffsetRight = this.ToOffsetRight(this.anchorValue);
		this.CurrentGauge.AgeTransform.PixelOffsetLeft = this.ToOffsetLeft(futureValue);
		if (diffValue > 0f)
		{
			this.FutureDiffGauge.AgeTransform.PixelOffsetLeft = this.ToOffsetLeft(currentValue);
			this.FutureDiffGauge.AgeTransform.PixelOffsetRight = this.ToOffsetRight(futureValue);
			return;
		}
		if (diffValue < 0f)
		{
			this.FutureDiffGauge.AgeTransform.PixelOffsetLeft = this.ToOffsetLeft(futureValue);
			this.FutureDiffGauge.AgeTransform.PixelOffsetRight = this.ToOffsetRight(currentValue);
		}
	}
	private float ToOffsetLeft(float value)
	{
		// Example: with min 0, max 100 and a width of 200, the value 25 gives a ratio of 0.25, a
		// left offset of 50 and a right offset of 150.
		float valueRatio = (value - this.minValue) / (this.maxValue - this.minValue);
		return base.AgeTransform.Width * valueRatio;
	}
	private float ToOffsetRight(float value)
	{
		float valueRatio = (value - this.minValue) / (this.maxValue - this.minValue);
		return base.AgeTransform.Width * (1f - valueRatio);
	}
}
