/*
 * Banner entry for a strategic resource that underlines itself when the location's net value for
 * that resource is positive.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class StrategicResourceBannerItem : ResourceItem
{
    public AgeTransform Underline;

    public override void Bind(GuiLocatedResource guiLocatedResource, bool firstRefresh, bool usePlusForNet, bool showSmallValueDecimal = true)
    {
        base.Bind(guiLocatedResource, firstRefresh, usePlusForNet, showSmallValueDecimal);

        // Reads the location property named "Net" followed by the resource name, using the wrapper
        // stored by the base Bind.
        var net = guiLocatedResource.Location.GetPropertyValue(string.Format("Net{0}", this.GuiLocatedResource.Name));

        this.Underline.Visible = net > 0;
    }

    public override void SetTooltipProperties()
    {
        this.Tooltip.Target = this.GuiLocatedResource;
        this.Tooltip.Context = this.GuiLocatedResource.Location;
    }
}
