using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Game;
using Xunit;

// The windows of a view level: a star system's level opened from its galaxy label shows its planet
// labels, whose buttons build and colonize.
[Collection("Start")]
public class PlanetLabelsTests
{
	[Fact]
	public void TheHomeSystemsLevelShowsItsPlanetLabelsAndALabelsPanelQueuesAnImprovementFromItsItem()
	{
		List<string> labelled = new List<string>();
		PlanetConstructiblePanel panel = null;
		Planet home = null;
		EconomyJobTests.Play(3, (turn, empire) =>
		{
			if (turn == 1)
			{
				EconomyJobTests.SuperColonize(empire);
			}
			else if (turn == 2)
			{
				PlanetLabelsWindow_SystemManagement window = PlanetLabelsTests.OpenHomeSystem(empire);
				Assert.True(window.Shown);
				labelled.AddRange(PlanetLabelsTests.Labels(window).Select(label => label.Planet.LocalizedName));
				PlanetLabel_SystemManagement homeLabel = PlanetLabelsTests.Labels(window).First(label => label.ColonizedPlanet != null);
				home = homeLabel.Planet;
				homeLabel.SendMessage("OnBuildInfrastructureCb", null);
				panel = window.ConstructiblePanel;
				Assert.True(panel.Shown);
				Assert.Same(home, panel.Planet);
				panel.ConstructibleTable.GetChildren<StarSystemConstructibleItem>(true).Find(item => item.GuiConstructible.Name == "PlanetImprovementDustMine").SendMessage("OnClickCb", null);
			}
			else if (turn == 3)
			{
				Assert.Contains("PlanetImprovementDustMine", home.ColonizedPlanet.PlanetImprovements.Select(improvement => improvement.PlanetImprovementDefinition.Name.ToString()));
			}
		});
		Assert.Equal(home.StarSystemNode.Planets.Select(planet => planet.LocalizedName), labelled);
	}

	[Fact]
	public void AFreePlanetOfTheHomeSystemIsColonizedFromItsLabelsColonizeButton()
	{
		Planet free = null;
		EconomyJobTests.Play(8, (turn, empire) =>
		{
			if (turn == 1)
			{
				EconomyJobTests.SuperColonize(empire);
			}
			else if (turn == 2)
			{
				PlanetLabel_SystemManagement label = PlanetLabelsTests.Labels(PlanetLabelsTests.OpenHomeSystem(empire)).First(candidate => candidate.ColonizedPlanet == null && candidate.ColonizationConstructible != null);
				free = label.Planet;
				label.SendMessage("OnColonizeCb", null);
			}
		});
		Assert.NotNull(free.ColonizedPlanet);
	}

	[Fact]
	public void TheInGameChatWindowIsThereInAGame()
	{
		bool shown = false;
		EconomyJobTests.Play(1, (turn, empire) => shown = Gui.GuiService.GetWindow<InGameChatWindow>(false).Shown);
		Assert.True(shown);
	}

	// The user clicks the home system's label on the galaxy: its level shows the planet labels.
	private static PlanetLabelsWindow_SystemManagement OpenHomeSystem(Empire empire)
	{
		GameNode home = empire.GetAgency<DepartmentOfTheInterior>().ColonizedStarSystems[0].Node;
		StarSystemLabel label = Gui.GuiService.GetWindow<StarSystemLabelsWindow>(false).GetComponentsInChildren<StarSystemLabel>().First(candidate => candidate.GameNode == home);
		label.SendMessage("OnRequestManagementView", null);
		return Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemManagement>(false);
	}

	private static List<PlanetLabel_SystemManagement> Labels(PlanetLabelsWindow_SystemManagement window)
	{
		return window.PlanetLabelsContainer.GetChildren<PlanetLabel_SystemManagement>(true).FindAll(label => label.Shown);
	}
}
