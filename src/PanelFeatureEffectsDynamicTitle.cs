/*
 * Replaces the standard effects panel's title with a localized title that the target supplies. The
 * base Bind first loads the effect lines; this one then hides the panel when the target has no
 * dynamic title. Otherwise it sets the title and recomputes the top margin of the lines from the
 * label's new bounds.
 */
using Cyrotor;
using UnityEngine;
using Cyrotor.Unity.Gui;

public class PanelFeatureEffectsDynamicTitle : PanelFeatureEffects
{
    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        IDescriptorEffectProviderDynamicTitle descriptorEffectProviderDynamicTitle = this.target as IDescriptorEffectProviderDynamicTitle;
        if (descriptorEffectProviderDynamicTitle == null)
        {
            base.AgeTransform.Visible = false;
            return;
        }
        if (this.TitleLabel != null)
        {
            this.TitleLabel.Text = Gui.Localize(descriptorEffectProviderDynamicTitle.EffectsTitle, new object[0]);
            this.EffectMapper.EffectLinesTable.PixelMarginTop = this.TitleLabel.AgeTransform.Y + this.TitleLabel.AgeTransform.Height + 2f * AgeUtils.CurrentUpscaleFactor();
        }
    }
}
