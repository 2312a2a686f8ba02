/*
 * Builds effect lines from the target's assimilation descriptors. They are parsed with the
 * provider's default class and any ignore-context tags, filtered, and loaded into the effect
 * mapper; the row hides when nothing survives filtering.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;

public class PanelFeatureAssimilationEffects : GuiPanelFeature
{
	public AgePrimitiveLabel TitleLabel;

	public GuiEffectMapper EffectMapper;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		IAssimilationEffectsProvider assimilationEffectsProvider = this.target as IAssimilationEffectsProvider;
		if (assimilationEffectsProvider == null)
		{
			FailAndHide("Target '{0}' is not a IDescriptorEffectProvider.", this.target);
			return;
		}
		IDescriptorEffectProviderExtended descriptorEffectProviderExtended = this.target as IDescriptorEffectProviderExtended;
		// Tags stay null when the target does not also implement
		// IDescriptorEffectProviderExtended.
		Tags tags = descriptorEffectProviderExtended?.IgnoreContextTags;
		List<EffectDescription> effects = new List<EffectDescription>();
		new SimulationEffectParser().ParseSimulationDescriptors(assimilationEffectsProvider.GetAssimilationDescriptors(), ref effects, assimilationEffectsProvider.DefaultClass, tags, null, true, false, 0, 1f);
		PropertyFilteringHelpers.FilterOutEffectDescriptions(this, effects);
		// Filtering runs first against this panel and then against the GUI's inspected property
		// filter provider.
		PropertyFilteringHelpers.FilterOutEffectDescriptions(Gui.InspectedPropertyFilterProvider, effects);
		if (effects.Count == 0)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		if (null != TitleLabel)
		{
			// Places the effect table below the title with a 2-pixel gap scaled by the upscale
			// factor; e.g. title Y 4, height 20 and factor 1.5 give a margin of 27.
			EffectMapper.EffectLinesTable.PixelMarginTop = TitleLabel.AgeTransform.Y + TitleLabel.AgeTransform.Height + 2f * AgeUtils.CurrentUpscaleFactor();
		}
		EffectMapper.LoadEffects(effects);
		base.AgeTransform.FitToLastVisibleChildVertically();
	}
}
