/// <summary>
/// Scan view window that adds no behavior to its base class.
/// </summary>
public class StarSystemOrbitalScanViewWindow : GuiLayeredScanViewWindow
{
	public StarSystemOrbitalScanViewWindow()
	{
	}
}
