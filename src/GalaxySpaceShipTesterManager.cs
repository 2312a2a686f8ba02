/// <summary>
/// The ship tester scene's service: which tested ship is selected and which is under the cursor.
/// </summary>
public class GalaxySpaceShipTesterManager
{
	public GalaxySpaceShipTester SelectedSpaceShip { get; set; }

	public GalaxySpaceShipTester HighlightedSpaceShip { get; set; }
}
