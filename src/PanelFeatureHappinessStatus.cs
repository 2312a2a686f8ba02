/*
 * Shows the localized title of the target's current happiness status, found by its Name.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class PanelFeatureHappinessStatus : GuiPanelFeature
{
	public AgePrimitiveLabel HappinessStatusTitle;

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
		this.HappinessStatusTitle.Text = Gui.GetTitle(happinessProvider.CurrentHappinessStatus.Name);
	}
}
