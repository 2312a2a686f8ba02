/*
 * Lists the special effects of an IDescriptorSpecialEffectProvider target. Its special descriptors
 * are parsed into effect descriptions under the provider's default class, and the results are
 * loaded into the effect mapper. The panel hides when nothing is parsed, and otherwise fits its
 * content with minimumHeight as a floor.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.Gui;

public class PanelFeatureSpecialEffects : GuiPanelFeature
{
	public AgePrimitiveLabel TitleLabel;

	public GuiEffectMapper EffectMapper;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			base.FailAndHide("Target is null.", new object[0]);
			return;
		}
		IDescriptorSpecialEffectProvider descriptorSpecialEffectProvider = this.target as IDescriptorSpecialEffectProvider;
		if (descriptorSpecialEffectProvider == null)
		{
			base.FailAndHide("Target '{0}' is not a IDescriptorSpecialEffectProvider.", new object[]
			{
				this.target
			});
			return;
		}
		List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> list = new List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();
		SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
		// The list is filled through the ref argument; a new parser is built on every Bind.
		simulationEffectParser.ParseSimulationDescriptors(descriptorSpecialEffectProvider.GetSpecialDescriptors(), ref list, descriptorSpecialEffectProvider.DefaultClass, null, null, true, false, 0, 1f);
		// An empty list hides the panel before the mapper loads, so earlier effect lines are not
		// reloaded or refitted.
		if (list.Count == 0)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		this.EffectMapper.LoadEffects(list, true, false, true);
		base.AgeTransform.FitToLastVisibleChildVertically();
		base.AgeTransform.Height = Math.Max(base.AgeTransform.Height, this.minimumHeight);
	}
}
