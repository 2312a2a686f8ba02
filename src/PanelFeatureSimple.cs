/*
 * Shows the bound content string in a single label, hiding the panel when the string is empty.
 * Otherwise the panel fits its height to its children but never shrinks below the height it had at
 * its first Bind.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureSimple : GuiPanelFeature
{
	public AgePrimitiveLabel SimpleLabel;

	private bool initialized;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (!this.initialized)
		{
			// Captured only once, so later Binds that shrink the panel cannot lower the floor.
			this.minimumHeight = base.AgeTransform.Height;
			this.initialized = true;
		}
		this.SimpleLabel.Text = this.content;
		if (string.IsNullOrEmpty(this.content))
		{
			base.AgeTransform.Visible = false;
		}
		else
		{
			base.AgeTransform.Visible = true;
			base.AgeTransform.FitToLastVisibleChildVertically();
			base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, this.minimumHeight);
		}
	}

	private void OnApplyHighDefinition(float scale)
	{
		// Keeps the floor in step with a resolution change; a floor of 30 at scale 1.5 becomes 45.
		this.minimumHeight = Mathf.Round(this.minimumHeight * scale);
	}
}
