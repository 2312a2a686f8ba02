/*
 * Sets a panel's title label from an ITitleProvider target and fits the panel to its content,
 * keeping at least the minimum height. A target without a title gets a warning and a "<target>
 * Title" placeholder instead.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;


public class PanelFeatureTitle : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		ITitleProvider titleProvider = this.target as ITitleProvider;
		if (titleProvider == null)
		{
			Gui.LogWarning(base.GetType() + ": Target '{0}' is not a ITitleProvider.", new object[]
			{
				this.target
			});
			this.TitleLabel.Text = string.Format("{0} Title", target);
			return;
		}
		this.TitleLabel.Text = titleProvider.Title;
		base.AgeTransform.FitToLastVisibleChildVertically();
		base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, this.minimumHeight);
	}

	public AgePrimitiveLabel TitleLabel;
}
