#pragma warning disable 1591

using UnityEngine;

/// <summary>
/// This control represents a fraction of a <see cref="DamageGauge"/> element for a specific damage type.
/// </summary>
public class DamageGaugeCell : GuiBehaviour
{
    public AgePrimitiveImage Background;
    public AgeTransform CriticsGauge;
    public AgePrimitiveImage Icon;

    public GuiDamageData DamageData { get; private set; }

    public virtual void Refresh(GuiDamageData damageData, AgeTransform container, float totalDamage)
    {
        DamageData = damageData;
        AgeTransform.Visible = true;

        // Cell height is this type's share of the container's total; a zero total gives zero
        // height and the cell is hidden.
        float damageRatio = totalDamage > 0 ? damageData.Value / totalDamage : 0f;
        AgeTransform.Height = container.Height * damageRatio;
        if (AgeTransform.Height == 0f)
        {
            AgeTransform.Visible = false;

            return;
        }

        // Handle critical damage gauge
        float criticalRatio = (damageData.Value > 0) ? (damageData.CriticalValue / damageData.Value) : 0;
        if (criticalRatio > 0f)
        {
            CriticsGauge.Visible = true;
            CriticsGauge.Height = AgeTransform.Height * criticalRatio;
        }
        else
        {
            CriticsGauge.Visible = false;
        }

        Background.TintColor = damageData.Color;

        // Display the gauge cell icon only if the container is high enough to fit the icon with margins
        if (AgeTransform.Height >= Icon.AgeTransform.Height + Background.AgeTransform.PixelMarginTop + Background.AgeTransform.PixelMarginBottom)
        {
            Icon.Visible = true;
            Icon.Image = Gui.GetTexture(damageData.DamageType, Gui.ImageSize.Medium, null);
        }
        else
        {
            Icon.Visible = false;
        }


        // Refresh tooltip info
        AgeTransform.AgeTooltip.Class = damageData.TooltipClass;
        AgeTransform.AgeTooltip.Content = damageData.Name;
        AgeTransform.AgeTooltip.Target = damageData;
    }
}

#pragma warning restore 1591
