using Cyrotor;
using Cyrotor.Unity.Gui;

/// <summary>
/// Shows a beacon's remaining charge turns and a displacement description that depends on whether
/// charging is finished.
/// </summary>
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
		// Remaining turns are max charge time minus current charge; zero or less counts as fully
		// charged and hides the charge line.
		int num = guiHackingBeacon.Beacon.MaxChargeTime - guiHackingBeacon.Beacon.GetCurrentChargeTime();
		ChargeLine.Visible = num > 0;
		if (ChargeLine.Visible)
		{
			ChargeValueLabel.Text = num + " [turn]";
		}
		string value = string.Empty;
		string value2 = string.Empty;
		string value3 = string.Empty;
		string value4 = string.Empty;
		// The fourth value is used only in the still-charging text.
		guiHackingBeacon.ComputeDisplacementVariables(out value, out value2, out value3, out value4);
		if (num > 0)
		{
			DescriptionLabel.Text = Gui.Localize("%PanelFeatureBeaconDisplacementDescription", value, value2, value3, value4);
		}
		else
		{
			DescriptionLabel.Text = Gui.Localize("%PanelFeatureBeaconDisplacementFullyChargedDescription", value, value2, value3);
		}
		base.AgeTransform.ArrangeChildren(false);
		base.AgeTransform.Height = UnityEngine.Mathf.Max(base.AgeTransform.Height, base.minimumHeight);
	}
}
