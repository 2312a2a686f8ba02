using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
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

	// The other empire's mothership, sunk by the player's scouts where it stands, lies in its system as a
	// wreck: the system's level, opened from its galaxy label, shows the wreck's window listing it.
	[Fact]
	public void AnEnemyMothershipSunkInItsSystemIsListedByTheWreckWindowOfTheSystemsLevel()
	{
		Fleet attacked = null;
		string theirs = null;
		List<string> listed = new List<string>();
		EconomyJobTests.Play(5, (turn, us) =>
		{
			Empire them = ((Game)Services.GetService<IGameService>().Game).Empires[1];
			if (turn == 1)
			{
				attacked = them.GetAgency<DepartmentOfDefense>().Fleets[0];
				theirs = them.Name;
				PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
				player.PostOrder(new OrderAddDiplomaticPressure(0, 1, 15f));
				player.PostOrder(new OrderChangeDiplomaticRelationState(0, 1, DiplomaticRelationState.Names.Major.War, true));
				Dictionary<StaticString, int> designs = new Dictionary<StaticString, int>();
				designs.Add(new StaticString("ShipDesignScout"), 3);
				EconomyJobTests.PostAsThePlayer(new OrderCreateFleetFromShipDesignName(0, attacked.NodePosition, designs));
				BattleTests.AnswerTheBattleSetupScreen(null);
			}
			else if (turn == 2)
			{
				Fleet attacking = us.GetAgency<DepartmentOfDefense>().Fleets[1];
				EntityActionDefinition attack = EntityActionDefinition.GetEntityActionDefinition(AttackFleetAction.ActionDefinitionReference);
				EconomyJobTests.PostAsThePlayer(new OrderEntityAction(0, attack, attacking, attack.BuildEntityActionContext(attacking, attacked)));
			}
			else if (turn == 3)
			{
				PlanetLabelsTests.OpenSystem(((Game)Services.GetService<IGameService>().Game).Galaxy.GetGameNode(attacked.NodePosition));
			}
			else if (turn == 4)
			{
				WreckedMothershipLabelWindow window = Gui.GuiService.GetWindow<WreckedMothershipLabelWindow>(false);
				Assert.True(window.Shown);
				listed.AddRange(window.CuriositiesTable.GetChildren<WreckedMothershipItem>(false).Select(item => item.WreckedMothership.Mothership.Empire.Name.ToString()));
			}
		});
		Assert.Equal(new[] { theirs }, listed);
	}

	// A probe launched by the player's mothership flies off with its label on the galaxy, which tells the
	// turns it has left.
	[Fact]
	public void AProbeLaunchedByTheMothershipShowsItsLabelWithItsTurnsLeft()
	{
		List<string> shown = new List<string>();
		EconomyJobTests.Play(3, (turn, empire) =>
		{
			if (turn == 1)
			{
				// The fleet's launch button posts this action with the direction picked on the galaxy.
				Fleet fleet = empire.GetAgency<DepartmentOfDefense>().Fleets[0];
				EntityActionDefinition launch = EntityActionDefinition.GetEntityActionDefinition(LaunchProbeFleetAction.ActionDefinitionReference);
				EconomyJobTests.PostAsThePlayer(new OrderEntityAction(empire.Index, launch, fleet, launch.BuildEntityActionContext(fleet, new UnityEngine.Vector3(1f, 0f, 0f))));
			}
			else if (turn == 2)
			{
				Probe probe = empire.GetAgency<DepartmentOfDefense>().Probes.Single();
				ProbeLabelsWindow window = Gui.GuiService.GetWindow<ProbeLabelsWindow>(false);
				shown.AddRange(window.LabelsContainer.GetComponentsInChildren<ProbeLabel>().Where(label => label.Shown).Select(label => (label.Entity == probe) + ":" + label.DurationLabel.Text));
			}
		});
		Assert.Equal(new[] { "True:2[turn]" }, shown);
	}

	// The user clicks the home system's label on the galaxy: its level shows the planet labels.
	private static PlanetLabelsWindow_SystemManagement OpenHomeSystem(Empire empire)
	{
		PlanetLabelsTests.OpenSystem(empire.GetAgency<DepartmentOfTheInterior>().ColonizedStarSystems[0].Node);
		return Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemManagement>(false);
	}

	private static void OpenSystem(GameNode node)
	{
		StarSystemLabel label = Gui.GuiService.GetWindow<StarSystemLabelsWindow>(false).GetComponentsInChildren<StarSystemLabel>().First(candidate => candidate.GameNode == node);
		label.SendMessage("OnRequestManagementView", null);
	}

	private static List<PlanetLabel_SystemManagement> Labels(PlanetLabelsWindow_SystemManagement window)
	{
		return window.PlanetLabelsContainer.GetChildren<PlanetLabel_SystemManagement>(true).FindAll(label => label.Shown);
	}
}
