/*
 * Shows the upkeep text of an IUpkeepProvider target, hiding the panel when the target provides no
 * upkeep or its total is not positive.
 */
using Cyrotor;
using UnityEngine;


public class PanelFeatureUpkeep : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		IUpkeepProvider upkeepProvider = this.target as IUpkeepProvider;
		if (upkeepProvider == null)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		// 1.4E-45 is the smallest positive float, so totals of zero or below hide the panel.
		if (upkeepProvider.UpkeepTotalValue < 1.4E-45f)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		this.UpkeepValue.Text = upkeepProvider.Upkeep;
	}

	public AgePrimitiveLabel UpkeepValue;
}
