/*
 * Shows a hacking beacon's remaining charge turns and a localized displacement description. The
 * wording depends on whether charging has finished. Both a GuiHackingBeacon target and a non-null
 * context are required.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class PanelFeatureBeaconDisplacement : GuiPanelFeature
{
	public static readonly StaticString DisplacementSystemActionName = new StaticString("DisplacementSystemAction");

	public AgeTransform ChargeLine;

	public AgePrimitiveLabel ChargeValueLabel;

	public AgePrimitiveLabel DescriptionLabel;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		if (context == null)
		{
			FailAndHide("Context is null.");
			return;
		}
		GuiHackingBeacon guiHackingBeacon = this.target as GuiHackingBeacon;
		if (guiHackingBeacon == null)
		{
			FailAndHide("Target '{0}' is not a GuiHackingBeacon.", this.target);
			return;
		}
		// Remaining turns are MaxChargeTime minus current charge time; e.g. 5 and 3 give 2 and
		// show "2 [turn]". A value of 0 or less hides the charge line and selects the fully
		// charged text.
		int remainingChargeTurns = guiHackingBeacon.Beacon.MaxChargeTime - guiHackingBeacon.Beacon.GetCurrentChargeTime();
		ChargeLine.Visible = remainingChargeTurns > 0;
		if (ChargeLine.Visible)
		{
			ChargeValueLabel.Text = remainingChargeTurns + " [turn]";
		}
		string penaltyValue = string.Empty;
		string penaltyPercent = string.Empty;
		string penaltyDuration = string.Empty;
		string destructionPercent = string.Empty;
		guiHackingBeacon.ComputeDisplacementVariables(out penaltyValue, out penaltyPercent, out penaltyDuration, out destructionPercent);
		if (remainingChargeTurns > 0)
		{
			DescriptionLabel.Text = Gui.Localize("%PanelFeatureBeaconDisplacementDescription", penaltyValue, penaltyPercent, penaltyDuration, destructionPercent);
		}
		else
		{
			// The fully charged text takes only the first three computed values;
			// destructionPercent is not passed.
			DescriptionLabel.Text = Gui.Localize("%PanelFeatureBeaconDisplacementFullyChargedDescription", penaltyValue, penaltyPercent, penaltyDuration);
		}
		base.AgeTransform.ArrangeChildren(false);
		base.AgeTransform.Height = UnityEngine.Mathf.Max(base.AgeTransform.Height, base.minimumHeight);
	}
}
