/*
 * Draws one ordinate mark of the rank bar graph. Each label is shifted by one, so value 0 reads as
 * "1", and the mark line is hidden at the axis maximum.
 */
using UnityEngine;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Extensions;

public class ScanViewSystemEmpireRankBarStep : GuiBehaviour, IGraphAxisMark
{
	public AgeTransform Mark;
	public AgePrimitiveLabel Label;

	void IGraphAxisMark.Bind(float value, float minValue, float maxValue, float minPosition, float maxPosition)
	{
		this.Mark.Visible = value != maxValue;
		this.Label.Text = (value + 1f).ToInt().ToString();
	}
}
