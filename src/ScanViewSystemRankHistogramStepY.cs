/*
 * Draws one ordinate mark of the rank histogram by writing the raw axis value as the label's text.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class ScanViewSystemRankHistogramStepY : GuiBehaviour, IGraphAxisMark
{
	public AgePrimitiveLabel Label;

	void IGraphAxisMark.Bind(float value, float minValue, float maxValue, float minPosition, float maxPosition)
	{
		this.Label.Text = value.ToString();
	}
}
