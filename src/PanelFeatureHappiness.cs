/*
 * Shows the target's happiness, or obedience when it can use honor; the same flag picks both the
 * title key and the symbol appended to the value.
 */
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class PanelFeatureHappiness : GuiPanelFeature
{
	public AgePrimitiveLabel HappinessTitle;
	public AgePrimitiveLabel HappinessValue;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.");
			return;
		}
		IHappinessProvider happinessProvider = this.target as IHappinessProvider;
		if (happinessProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IHappinessProvider.", this.target);
			return;
		}

		this.HappinessTitle.Text = Gui.Localize((happinessProvider.CanUseHonor) ? "%ObedienceValueTitle" : "%HappinessValueTitle");
		// The raw value is scaled by 0.01 before formatting, so 75 becomes 0.75.
		this.HappinessValue.Text = (0.01f * happinessProvider.HappinessValue).ToString(0, true, false) + ((happinessProvider.CanUseHonor) ? " [obedienceColored]" : " [happinessColored]");
	}
}
