// The game's circular gauge of a progress (value out of a maximum).
public class ProgressCircularGauge : GuiBehaviour
{
	public float Ratio { get; private set; }

	public void Refresh(int value, int maximum)
	{
		this.Ratio = (maximum > 0) ? UnityEngine.Mathf.Clamp01((float)value / (float)maximum) : 0f;
	}
}
