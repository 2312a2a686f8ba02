/*
 * Drives the scan view through the overlay's own callbacks and checks which windows show at each
 * step. Each test appends one string per checkpoint to a list and compares the whole list in order
 * at the end. The first test works through EconomyJobTests.Play turns, while the second uses a
 * per-frame callback that feeds mouse-wheel deltas.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Framework;
using Xunit;

// The scan view, toggled from the game overlay, shows the window of the galaxy's layer, then that of the home
// system's level bound to the system. A planet clicked at that level shows the planet level: its screen and title,
// and in the scan view the planet's window, whose Next moves to the system's next planet. Leaving hides them.
[Collection("Start")]
public class ScanViewTests
{
	[Fact]
	public void TheScanViewShowsEachLevelsWindowAndAPlanetClickedAtTheHomeLevelShowsThePlanetLevelWhereNextMovesOn()
	{
		List<string> steps = new List<string>();
		// Stays null until turn 2 fills it, and the final assertion reads planets[0] and
		// planets[1], so it depends on turn 2 having run.
		List<Planet> planets = null;
		EconomyJobTests.Play(3, (turn, empire) =>
		{
			GameOverlayWindow overlay = Gui.GuiService.GetWindow<GameOverlayWindow>(false);
			if (turn == 1)
			{
				// Turn 1 turns the scan view on only to record the galaxy-level window, then off
				// again, so turn 2 begins with it off; SuperColonize gives turn 2 its home system.
				overlay.SendMessage("OnTitleScanCb", null);
				steps.Add(ScanViewTests.Shown());
				overlay.SendMessage("OnTitleScanCb", null);
				EconomyJobTests.SuperColonize(empire);
			}
			if (turn != 2)
			{
				return;
			}
			planets = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem.Node.Planets;
			Gui.GuiService.GetWindow<StarSystemLabelsWindow>(false).GetComponentsInChildren<StarSystemLabel>().First(label => label.GameNode == planets[0].StarSystemNode).SendMessage("OnRequestManagementView", null);
			overlay.SendMessage("OnTitleScanCb", null);
			steps.Add(ScanViewTests.Shown());
			// The management scan window must label exactly the home system's planets, in
			// Node.Planets order.
			Assert.Equal(planets, Gui.GuiService.GetWindow<StarSystemManagementScanViewWindow>(false).PlanetLabelsGroup.GetChildren<PlanetLabel_SystemManagementScanView>(true).Select(label => label.Planet));
			overlay.SendMessage("OnTitleScanCb", null);
			UnityEngine.GameObject planetObject;
			Services.GetService<IGalaxyEntityFactoryService>().TryGetValue(planets[0].GUID, out planetObject);
			HackingJobTests.Call(planetObject.GetComponent<GalaxyPlanetCursorTarget>(), "OnCursorClick", Cyrotor.Unity.View.MouseButton.Left);
			// Besides the shown windows this records the planet screen's planet and the overlay's
			// close-button text, expected as planets[0] and %GameOverlayPlanetViewTitle.
			steps.Add(ScanViewTests.Shown() + ":" + Gui.GuiService.GetWindow<PlanetScreen>(false).Planet.Name + ":" + overlay.TopTitlePanel.CloseButtonLabel.Text);
			overlay.SendMessage("OnTitleScanCb", null);
			PlanetScanViewWindow window = Gui.GuiService.GetWindow<PlanetScanViewWindow>(false);
			steps.Add(ScanViewTests.Shown() + ":" + window.Planet.Name + ":" + window.GuiPlanetTypeBaseStats.Name);
			// After Next both the scan window and the planet screen are expected on planets[1], so
			// the screen follows the window.
			window.HandleInput(Cyrotor.Unity.Input.InputAction.Next);
			steps.Add(ScanViewTests.Shown() + ":" + window.Planet.Name + ":" + Gui.GuiService.GetWindow<PlanetScreen>(false).Planet.Name);
			Gui.GuiService.GetWindow<StarSystemLabelsWindow>(false).GetComponentsInChildren<StarSystemLabel>().First(label => label.GameNode == planets[0].StarSystemNode).SendMessage("OnRequestManagementView", null);
			steps.Add(ScanViewTests.Shown());
			overlay.SendMessage("OnTitleScanCb", null);
			// With the scan view off and the system screen closed, none of the four tracked
			// windows shows, so the last checkpoint is an empty string.
			Gui.GuiService.GetWindow<StarSystemScreen>(false).SendMessage("OnTitleCloseCb", null);
			steps.Add(ScanViewTests.Shown());
		});
		Assert.Equal(new[] { "DiplomacyScanViewWindow", "StarSystemManagementScanViewWindow", "PlanetScreen:" + planets[0].Name + ":%GameOverlayPlanetViewTitle", "PlanetScanViewWindow,PlanetScreen:" + planets[0].Name + ":" + planets[0].Type, "PlanetScanViewWindow,PlanetScreen:" + planets[1].Name + ":" + planets[1].Name, "StarSystemManagementScanViewWindow", "" }, steps);
	}

	// The mouse wheel steps the galaxy's zoom, in to the closest step and back out by one: each step shows its
	// layer and, the scan view on, that layer's window.
	[Fact]
	public void TheWheelStepsTheGalaxysZoomThroughItsLayersAndTheScanViewShowsEachLayersWindow()
	{
		List<string> steps = new List<string>();
		int wheel = 0;
		HackingJobTests.Play(2, false, turn =>
		{
			if (turn == 1)
			{
				Gui.GuiService.GetWindow<GameOverlayWindow>(false).SendMessage("OnTitleScanCb", null);
				wheel = 1;
			}
		}, () =>
		{
			if (wheel == 0 || wheel > 6)
			{
				return;
			}
			steps.Add(Services.GetService<ILayerService>().LayerDescriptorCurrent + ":" + string.Join(",", ((GuiManager)Gui.GuiService).Windows.Where(window => window.Shown && window.GetType().Name.EndsWith("ScanViewWindow")).Select(window => window.GetType().Name)));
			// The compare runs before the increment: frames with wheel 1 to 4 scroll in and those
			// with 5 and 6 scroll out. So the first five records step in from GalaxyMapLayer to
			// SystemOverviewLayer, the fifth sets -1, the sixth records SystemsLayer one step
			// back, and the sixth's own -1 is never recorded.
			UnityEngine.Input.mouseScrollDelta = new UnityEngine.Vector2(0f, (wheel++ < 5) ? 1f : -1f);
		});
		Assert.Equal(new[] { "GalaxyMapLayer:DiplomacyScanViewWindow", "InformativeGalaxyLayer:TradeScanViewWindow", "ConstellationLayer:TradeScanViewWindow", "SystemsLayer:EconomyScanViewWindow", "SystemOverviewLayer:StarSystemOverviewScanViewWindow", "SystemsLayer:EconomyScanViewWindow" }, steps);
	}

	/// <summary>
	/// Joins the names of the types that have a shown window, in the fixed order of windowTypes, or
	/// returns an empty string if none shows; for example, the planet level with the scan view on
	/// gives PlanetScanViewWindow,PlanetScreen.
	/// </summary>
	private static string Shown()
	{
		System.Type[] windowTypes = { typeof(DiplomacyScanViewWindow), typeof(StarSystemManagementScanViewWindow), typeof(PlanetScanViewWindow), typeof(PlanetScreen) };
		return string.Join(",", windowTypes.Where(type => ((GuiManager)Gui.GuiService).Windows.Any(window => window.GetType() == type && window.Shown)).Select(type => type.Name));
	}
}
