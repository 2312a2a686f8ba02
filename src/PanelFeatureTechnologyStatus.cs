/*
 * Shows a technology's status as a localized label and sizes the panel to its content, never below
 * the configured minimum height.
 */
using Cyrotor;
using Cyrotor.Extensions;
using UnityEngine;


public class PanelFeatureTechnologyStatus : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		IStatusProvider statusProvider = this.target as IStatusProvider;
		if (statusProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IStatusProvider.", new object[]
			{
				this.target
			});
			return;
		}
		// The key is built from the status string, so a status whose string form is S is looked up
		// as %TechnologyStatusSTitle.
		this.StatusLabel.Text = Gui.Localize("%TechnologyStatus" + statusProvider.Status + "Title");
		base.AgeTransform.FitToLastVisibleChildVertically();
		base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, this.minimumHeight);
	}

	public AgePrimitiveLabel StatusLabel;
}
