/// <summary>
/// Shows one fleet data entry as an icon tinted by its name, with a tooltip bound to the data and
/// the player empire; corners appear only for fleet statuses marked with animated corners.
/// </summary>
public class FleetAdditionalDataItem : GuiBehaviour
{
    public AgePrimitiveImage Icon;

    public AgeTransform Corners;

    public void Refresh(GuiWrapper data)
    {
        base.AgeTransform.AgeTooltip.Class = data.TooltipClass;
        base.AgeTransform.AgeTooltip.Content = data.Title;
        base.AgeTransform.AgeTooltip.Target = data;
        base.AgeTransform.AgeTooltip.Context = Gui.PlayerEmpire;
        this.Icon.Image = Gui.GetTexture(data.Name, Gui.ImageSize.SmallExtended, null);
        this.Icon.TintColor = Gui.GetColor(data.Name, false);
        GuiFleetStatus guiFleetStatus = data as GuiFleetStatus;
        this.Corners.Visible = (guiFleetStatus != null && guiFleetStatus.AnimatedCorners);
    }
}
