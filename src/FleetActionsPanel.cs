/// <summary>
/// The fleets screen's panel of actions the selected fleets can take.
/// </summary>
public class FleetActionsPanel : GuiPanel
{
}
