/*
 * Collects one embedded TimeBubbleEmbedded sub-panel entry per time bubble of the target.
 */
using Cyrotor.Unity.Gui;


public class PanelFeatureTimeBubblesContainer : GuiPanelFeatureContainer
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		base.subPanelFeaturesParams.Clear();
		ITimeBubblesProvider timeBubblesProvider = target as ITimeBubblesProvider;
		if (timeBubblesProvider == null)
		{
			this.FailAndHide("Expects ITimeBubblesProvider target. Got {0}.", new object[]
			{
				(target != null) ? target.GetType() : null
			});
			return;
		}
		// The panel starts hidden and becomes visible on the first bubble, so an empty enumeration
		// leaves it hidden.
		base.AgeTransform.Visible = false;
		foreach (GuiTimeBubble guiTimeBubble in timeBubblesProvider.GetTimeBubbles())
		{
			base.AgeTransform.Visible = true;
			base.subPanelFeaturesParams.Add(new GuiPanelFeature.SubPanelFeatureInfo(this.tooltipDescriptionsDatabase.GetValue("TimeBubbleEmbedded"), guiTimeBubble.Name, guiTimeBubble, this.context));
		}
	}
}
