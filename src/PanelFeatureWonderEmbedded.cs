/*
 * Embeds a single WonderEmbedded sub-panel for the target's wonder and hides itself when there is
 * none.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;


public class PanelFeatureWonderEmbedded : GuiPanelFeatureContainer
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		base.subPanelFeaturesParams.Clear();
		IWonderProvider wonderProvider = target as IWonderProvider;
		if (wonderProvider == null)
		{
			this.FailAndHide("PanelFeatureDeed expects IDeedProvider as target. Got {0}", new object[]
			{
				(target != null) ? target.GetType() : null
			});
			return;
		}
		base.AgeTransform.Visible = (wonderProvider.Wonder != null);
		if (base.AgeTransform.Visible)
		{
			// The sub-panel's context is the player's empire rather than this panel's own context.
			base.subPanelFeaturesParams.Add(new GuiPanelFeature.SubPanelFeatureInfo(this.tooltipDescriptionsDatabase.GetValue("WonderEmbedded"), wonderProvider.Wonder.Name, wonderProvider.Wonder, Gui.PlayerEmpire));
		}
	}
}
