/*
 * Reuses the standard effects panel with a title that depends on the system-management planet
 * labels window. When that window is visible the panel shows a resource title, and otherwise an
 * upgrade title. After the base Bind, the margin below the title is recomputed, the children are
 * rearranged and the height is refitted. The tooltip window is then marked dirty.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureEffectsResource : PanelFeatureEffects
{
    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        if (this.TitleLabel != null)
        {
            this.EffectMapper.EffectLinesTable.PixelMarginTop = this.TitleLabel.AgeTransform.Y + this.TitleLabel.AgeTransform.Height + 2f * AgeUtils.CurrentUpscaleFactor();
            PlanetLabelsWindow_SystemManagement window = Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemManagement>(true);
            if (window.Visible)
            {
                this.TitleLabel.Text = Gui.Localize("%PanelFeatureEffectsResourceTitle");
            }
            else
            {
                this.TitleLabel.Text = Gui.Localize("%PanelFeatureEffectsUpgradeTitle");
            }
        }
        this.AgeTransform.ArrangeChildren(false);
        this.AgeTransform.FitToLastVisibleChildVertically();
        Gui.GuiService.GetWindow<GuiTooltipWindow>(true).Dirty = true;
    }
}
