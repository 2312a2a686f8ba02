/*
 * Shows how many curiosities on the target can be searched. The row hides when the count is zero
 * or negative; otherwise its height fits the content, floored at minimumHeight.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureCuriosityCount : GuiPanelFeature
{
	public AgePrimitiveLabel Count;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		IVisibleCuriosityCountProvider visibleCuriosityCountProvider = this.target as IVisibleCuriosityCountProvider;
		if (visibleCuriosityCountProvider == null)
		{
			FailAndHide("Target '{0}' is not a IVisibleCuriosityCountProvider.", this.target);
			return;
		}
		if (visibleCuriosityCountProvider.SearchableCuriosityCount <= 0)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		Count.Text = visibleCuriosityCountProvider.SearchableCuriosityCount.ToString();
		base.AgeTransform.FitToLastVisibleChildVertically();
		base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, base.minimumHeight);
	}
}
