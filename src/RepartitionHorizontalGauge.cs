/// <summary>
/// A horizontal gauge split in two: the left bar shows the first part of the total and the right
/// bar the second.
/// </summary>
public class RepartitionHorizontalGauge : GuiBehaviour
{
	public AgeTransform LeftGauge;

	public AgeTransform RightGauge;

	public void Refresh(float total, float leftValue, float rightValue)
	{
		float leftRatio = (total > 0f) ? UnityEngine.Mathf.Clamp01(leftValue / total) : 0f;
		float rightRatio = (total > 0f) ? UnityEngine.Mathf.Clamp01(rightValue / total) : 0f;
		if (this.LeftGauge != null)
		{
			this.LeftGauge.PercentLeft = 0f;
			this.LeftGauge.PercentRight = 100f * leftRatio;
		}

		if (this.RightGauge != null)
		{
			this.RightGauge.PercentLeft = 100f * (1f - rightRatio);
			this.RightGauge.PercentRight = 100f;
		}
	}
}
