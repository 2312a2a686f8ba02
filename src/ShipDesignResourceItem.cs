/*
 * Shows one resource cost of a ship design as an amount label plus the resource's icon, color and
 * tooltip, looked up through the GUI resource provider.
 */
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ShipDesignResourceItem : GuiBehaviour
{
    public AgePrimitiveImage ResourceIcon;
    public AgePrimitiveLabel StockLabel;
    public AgeTooltip Tooltip;

    public void RefreshCost(Cyrotor.StaticString resource, float cost, Empire empire)
    {
        // Released first so that, when the resource has no GuiResource, the item keeps no tooltip
        // data from an earlier resource.
        this.Tooltip.ReleaseData();

        StockLabel.Text = cost.ToString(0, false, false);

        GuiResource guiResource = Gui.GuiWrapperProviderService.GetGuiResource(resource);
        if (guiResource != null)
        {
            this.ResourceIcon.Image = guiResource.GetImage(Gui.ImageSize.Small);
            this.ResourceIcon.TintColor = guiResource.Color;

            // Strategic resources use the fixed tooltip class StrategicResourceBanner; every other
            // type uses the resource's own class.
            Tooltip.Class = guiResource.ResourceType == ResourceDefinition.Type.Strategic ? "StrategicResourceBanner" : guiResource.TooltipClass;
            Tooltip.Context = empire;
            Tooltip.Target = guiResource;
            Tooltip.Content = guiResource.Title;
        }
        else
        {
            // On this path the icon and tint are looked up by the resource name directly, and the
            // tooltip stays released.
            Gui.LogWarning("Could not find GuiResource for {0}", resource);
            this.ResourceIcon.Image = Gui.GetTexture(resource, Gui.ImageSize.Small);
            this.ResourceIcon.TintColor = Gui.GetColor(resource);
        }

    }

    public void Clear()
    {
        this.Tooltip.ReleaseData();
        base.AgeTransform.Visible = false;
    }
}
