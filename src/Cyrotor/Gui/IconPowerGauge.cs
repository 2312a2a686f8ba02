/*
 * Splits a bar between two sides by each side's share of the total, and tints each icon with its
 * side's color.
 */
using UnityEngine;

namespace Cyrotor.Gui
{
	public class IconPowerGauge : GuiBehaviour
	{
		public AgeTransform LeftIconGroup;

		public AgePrimitiveImage LeftIconImage;

		public AgeTransform RightIconGroup;

		public AgePrimitiveImage RightIconImage;

		public float Spacing = 1f;

		public void Refresh(float leftValue, Color leftColor, float rightValue, Color rightColor)
		{
			float totalValue = leftValue + rightValue;
			// Values of 30 and 10 with a spacing of 1 give shares of 0.75 and 0.25, so
			// PercentRight is 74 and PercentLeft is 76. A zero total gives shares of 0.
			leftValue = ((totalValue > 0f) ? (leftValue / totalValue) : 0f);
			rightValue = ((totalValue > 0f) ? (rightValue / totalValue) : 0f);
			this.LeftIconGroup.PercentRight = leftValue * 100f - this.Spacing;
			((AgePrimitive)this.LeftIconImage).TintColor = leftColor;
			this.RightIconGroup.PercentLeft = 100f - (rightValue * 100f - this.Spacing);
			((AgePrimitive)this.RightIconImage).TintColor = rightColor;
		}
	}
}
