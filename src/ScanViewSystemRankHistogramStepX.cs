/*
 * Draws one abscissa mark of the rank histogram by writing the raw axis value as a label and
 * centering it horizontally on its parent.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class ScanViewSystemRankHistogramStepX : GuiBehaviour, IGraphAxisMark
{
	public AgePrimitiveLabel Label;

	void IGraphAxisMark.Bind(float value, float minValue, float maxValue, float minPosition, float maxPosition)
	{
		this.Label.Text = value.ToString();
		this.Label.AgeTransform.CenterOnParentHorizontally();
	}
}
