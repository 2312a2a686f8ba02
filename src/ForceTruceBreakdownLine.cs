/*
 * Fills one row of a force-truce breakdown from its notification data, showing an icon, a title
 * and a signed value with a war point tag.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ForceTruceBreakdownLine : GuiBehaviour
{
	public AgePrimitiveImage Icon;

	public AgePrimitiveLabel Title;

	public AgePrimitiveLabel Value;

	public void Bind(NotificationForceTruceBreakdownData data)
	{
		this.Icon.Image = data.Icon;
		this.Title.Text = data.Title;
		this.Value.Text = string.Format("{0} [warPoint]", data.Value.ToString(0, false, true));
		// Zero counts as positive, so a value of 0 is tinted with the growth-positive color.
		this.Value.TintColor = ((data.Value >= 0f) ? Gui.GetColor(new StaticString("ColorGrowthPositive"), false) : Gui.GetColor(new StaticString("ColorGrowthNegative"), false));
	}

	/// <summary>
	/// Unbinding only hides the row; the widgets keep their last values.
	/// </summary>
	public void Unbind()
	{
		base.AgeTransform.Visible = false;
	}
}
