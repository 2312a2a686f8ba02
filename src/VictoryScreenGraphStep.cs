/*
 * Axis tick mark that labels itself with its value and, on the X axis, keeps that label inside the
 * axis ends.
 */
using UnityEngine;

public class VictoryScreenGraphStep : GuiBehaviour, IGraphAxisMark
{
	// Members
	[SerializeField]
	public AgePrimitiveLabel Label;

	[SerializeField]
	public GuiGraphAxis.Axis Orientation;

	// Methods
	void IGraphAxisMark.Bind(float value, float minValue, float maxValue, float minPosition, float maxPosition)
	{
		this.Label.Text = value.ToString();
		if (this.Orientation == GuiGraphAxis.Axis.X)
		{
			this.Label.AgeTransform.CenterOnParentHorizontally();
			// A centered label that overhangs minPosition is pinned left; one that overhangs
			// maxPosition is pinned right.
			if ((base.AgeTransform.X - (this.Label.AgeTransform.Width * 0.5f)) < minPosition)
			{
				this.Label.AgeTransform.X = 0.0f;
			}
			if ((base.AgeTransform.X + (this.Label.AgeTransform.Width * 0.5f)) > maxPosition)
			{
				this.Label.AgeTransform.Right = 0.0f;
			}
		}
	}
}
