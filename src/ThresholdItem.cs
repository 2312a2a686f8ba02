/// <summary>
/// A step of a threshold gauge: filled from its minimum to its maximum by the current value.
/// </summary>
public class ThresholdItem : GuiBehaviour
{
	public AgeTransform Circle;

	public AgeTooltip CircleTooltip;

	public AgePrimitiveLabel ThresholdMaxValue;

	public AgeTransform Gauge;

	public void Bind(string title, float minimum, float maximum, float current, float circleWidth)
	{
		if (this.ThresholdMaxValue != null)
		{
			this.ThresholdMaxValue.Text = string.IsNullOrEmpty(title) ? maximum.ToString() : title;
		}

		if (this.Gauge != null)
		{
			float ratio = (maximum > minimum) ? (current - minimum) / (maximum - minimum) : ((current >= maximum) ? 1f : 0f);
			this.Gauge.PercentRight = 100f * UnityEngine.Mathf.Clamp01(ratio);
		}

		if (this.Circle != null)
		{
			this.Circle.Width = circleWidth;
		}
	}
}
