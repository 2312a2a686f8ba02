/*
 * Fills one collection-bonus row. It shows the threshold value in a localized title and the
 * effects parsed from the row's descriptors, and hides the row when parsing yields no effects.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Gui.SimulationEffect;

public class PanelFeaturePopulationCollectionBonusThreshold : GuiBehaviour
{
	public AgePrimitiveLabel ThresholdLabel;

	public GuiEffectMapper EffectMapper;

	public void Refresh(PopulationCollectionBonusTrait.Item threshold)
	{
		// Shown first, because an earlier refresh of this reused row may have hidden it.
		base.AgeTransform.Visible = true;
		base.AgeTransform.ArrangeChildren(false);
		ThresholdLabel.Text = Gui.Localize("%PanelFeaturePopulationCollectionBonusThresholdTitle", threshold.Threshold);
		List<EffectDescription> list = new List<EffectDescription>();
		SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
		// The descriptors are parsed under the threshold's DefaultClass into the list passed by
		// ref.
		simulationEffectParser.ParseSimulationDescriptors(threshold.Descriptors, ref list, threshold.DefaultClass, null, null, true, false, 0, 1f);
		if (list.Count == 0)
		{
			base.AgeTransform.Visible = false;
		}
		else
		{
			EffectMapper.LoadEffects(list, true, false, true);
			base.AgeTransform.ArrangeChildren(false);
		}
	}
}
