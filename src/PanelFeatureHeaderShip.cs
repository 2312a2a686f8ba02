/*
 * Adds a mercenary marker to the header. After the base header layout, MercenaryGroup is shown
 * only when the target is an IShipInfoProvider flagged as a mercenary; any other target hides it.
 */
using Cyrotor.Unity.Gui;

public class PanelFeatureHeaderShip : PanelFeatureHeader
{
    public AgeTransform MercenaryGroup;

    public override void Bind(string content, object target, object context)
    {
        base.Bind(content, target, context);
        IShipInfoProvider shipInfoProvider = this.target as IShipInfoProvider;
        this.MercenaryGroup.Visible = (shipInfoProvider != null && shipInfoProvider.IsMercenary);
    }
}
