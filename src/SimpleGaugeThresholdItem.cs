/*
 * Places a threshold marker on a gauge, taking its icon and tooltip from a GUI element named by a
 * prefix.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class SimpleGaugeThresholdItem : GuiBehaviour
{
    public AgePrimitiveImage SeparatorIcon;

    public void Bind(float value, string prefix = "", bool usePercent = true)
    {
        // A prefix of Fuel looks up the element FuelSimpleGaugeThreshold.
        GuiElement guiSeparator = Gui.GetGuiElement(prefix + "SimpleGaugeThreshold");

        AgeTooltip tooltip = base.AgeTransform.GetComponentInChildren<AgeTooltip>();

        if (guiSeparator != null)
        {
            this.SeparatorIcon.Visible = true;
            this.SeparatorIcon.Image = Gui.GetTexture(guiSeparator, Gui.ImageSize.Medium);

            if (tooltip != null)
            {
                // An empty description leaves the tooltip's earlier content in place.
                if (!string.IsNullOrEmpty(guiSeparator.Description))
                    tooltip.Content = Gui.Localize(guiSeparator.Description);
            }
        }
        else
        {
            this.SeparatorIcon.Visible = false;

            if (tooltip != null)
            {
                tooltip.ReleaseData();
            }
        }
        
        // With usePercent the value sets PercentLeft; otherwise it sets the X position directly.
        if (usePercent)
        {
            base.AgeTransform.PercentLeft = value;
        }
        else
        {
            base.AgeTransform.X = value;
        }
    }
}
