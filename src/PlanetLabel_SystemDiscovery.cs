// The game's label of the focused planet in the system discovery view.
public class PlanetLabel_SystemDiscovery : GuiPanel
{
	public Planet Planet { get; set; }
}
