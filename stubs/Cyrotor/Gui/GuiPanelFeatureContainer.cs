// Stand-in for the framework's tooltip: a panel that lists sub-panels for the tooltip window to add after it.
public class GuiPanelFeatureContainer : GuiPanelFeature
{
}
