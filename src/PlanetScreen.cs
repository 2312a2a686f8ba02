// The game's screen of one planet.
public class PlanetScreen : GuiScreen
{
	public Planet Planet { get; set; }

	/// <summary>
	/// Focuses the next (or previous) planet of the current planet's star system, wrapping both ways.
	/// Returns false while a galaxy view level transition runs or when the system has one planet or none.
	/// </summary>
	public static bool CyclePlanetHelper(IViewService viewService, Planet current, bool forward)
	{
		GalaxyView galaxyView = (viewService != null) ? viewService.CurrentView as GalaxyView : null;
		if (galaxyView != null && galaxyView.GalaxyViewLevelTransitionCurrent != null && galaxyView.GalaxyViewLevelTransitionCurrent.IsRunning)
		{
			return false;
		}

		if (current == null || current.StarSystemNode == null || current.StarSystemNode.Planets.Count <= 1)
		{
			return false;
		}

		System.Collections.Generic.List<Planet> planets = current.StarSystemNode.Planets;
		int index = planets.IndexOf(current);
		int next = forward ? ((index + 1) % planets.Count) : ((index - 1 < 0) ? (planets.Count - 1) : (index - 1));
		Gui.GuiGameWindowService.FocusedPlanet = planets[next];
		return true;
	}

	// The title's close button goes back to the level of the planet's system.
	private void OnTitleCloseCb(UnityEngine.GameObject obj = null)
	{
		if (this.Planet != null)
		{
			Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(this.Planet.StarSystemNode.GUID);
		}
	}
}
