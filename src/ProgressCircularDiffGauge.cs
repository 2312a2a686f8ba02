/// <summary>
/// A circular gauge: the main sector turns to the value's place between min and max, and the diff
/// sectors show where the value is heading (gain or loss).
/// </summary>
public class ProgressCircularDiffGauge : GuiBehaviour
{
	public AgePrimitiveSector MainGauge;

	public AgePrimitiveSector PositiveDiffGauge;

	public AgePrimitiveSector NegativeDiffGauge;

	public void Refresh(float min, float max, float value, float diff = 0f)
	{
		float angle = 360f * ProgressGauge.Ratio(min, max, value);
		float nextAngle = 360f * ProgressGauge.Ratio(min, max, value + diff);
		if (this.MainGauge != null)
		{
			this.MainGauge.MinAngle = 0f;
			this.MainGauge.MaxAngle = (angle < nextAngle) ? angle : nextAngle;
		}

		if (this.PositiveDiffGauge != null)
		{
			this.PositiveDiffGauge.AgeTransform.Visible = nextAngle > angle;
			this.PositiveDiffGauge.MinAngle = angle;
			this.PositiveDiffGauge.MaxAngle = nextAngle;
		}

		if (this.NegativeDiffGauge != null)
		{
			this.NegativeDiffGauge.AgeTransform.Visible = nextAngle < angle;
			this.NegativeDiffGauge.MinAngle = nextAngle;
			this.NegativeDiffGauge.MaxAngle = angle;
		}
	}
}
