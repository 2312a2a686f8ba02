// The game's screen of one planet.
public class PlanetScreen : GuiScreen
{
	public Planet Planet { get; set; }
}
