/*
 * Lists a law's upkeep effects. The target's upkeep descriptors are parsed into effect
 * descriptions, loaded into the effect mapper, and the panel height is fitted to the result.
 * Parsing honours the target's ignore-context tags when it provides them, and the no-upkeep label
 * shows when parsing yields nothing.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using UnityEngine;

public class PanelFeatureLawUpkeep : GuiPanelFeature
{
    public AgePrimitiveLabel TitleLabel;

    public GuiEffectMapper EffectMapper;

    public AgePrimitiveLabel NoUpkeepLabel;

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        ILawUpkeepProvider lawUpkeepProvider = target as ILawUpkeepProvider;
        if (lawUpkeepProvider == null)
        {
            this.FailAndHide("PanelFeatureLawUpkeep expects target ILawUpkeepProvider. Got {0}", new object[]
            {
                target.GetType()
            });
        }
        else
        {
            IDescriptorEffectProviderExtended descriptorEffectProviderExtended = this.target as IDescriptorEffectProviderExtended;
            // Targets that are not extended effect providers pass null tags, so no context tags
            // are ignored.
            Cyrotor.Tags tags = (descriptorEffectProviderExtended == null) ? null : descriptorEffectProviderExtended.IgnoreContextTags;
            List<EffectDescription> list = new List<EffectDescription>();
            SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
            simulationEffectParser.ParseSimulationDescriptors(lawUpkeepProvider.GetUpkeepDescriptors(), ref list, lawUpkeepProvider.DefaultClass, tags, null, true, false, 0, 1f);
            // With a title label, the effect table starts 2 scaled pixels below the label's
            // bottom. For example, a label at Y 10 that is 30 high, at upscale 1, gives a top
            // margin of 42.
            if (null != this.TitleLabel)
            {
                this.EffectMapper.EffectLinesTable.PixelMarginTop = this.TitleLabel.AgeTransform.Y + this.TitleLabel.AgeTransform.Height + 2f * AgeUtils.CurrentUpscaleFactor();
            }
            // An empty result shows the no-upkeep label; the empty list is still loaded into the
            // mapper before the panel fits its height.
            this.NoUpkeepLabel.Visible = (list.Count == 0);
            this.EffectMapper.LoadEffects(list, true, false, true);
            base.AgeTransform.FitToLastVisibleChildVertically();
        }
    }
}
