// Stand-in for the framework's GUI: a graph axis keeps its orientation and value range.
public class GuiGraphAxis : GuiBehaviour
{
	public GuiGraphAxis.Axis Orientation;

	public enum Axis
	{
		X,
		Y,
	}

	public float MinValue { get; private set; }

	public float MaxValue { get; private set; }

	// The axis span (MaxValue - MinValue); callers divide by it to normalize a value.
	public float Cyrotor
	{
		get
		{
			return this.MaxValue - this.MinValue;
		}
	}

	public bool Setup(float minValue, float maxValue)
	{
		this.MinValue = minValue;
		this.MaxValue = maxValue;
		return maxValue > minValue;
	}

	public void Reset()
	{
		this.MinValue = 0f;
		this.MaxValue = 0f;
	}
}
