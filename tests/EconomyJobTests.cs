using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Xunit;

// The economy with the game's own data (player/Data): an empire of the empire class with a home
// system of the colonized system class, its treasury collecting and spending the stocks.
[Collection("Start")]
public class EconomyJobTests
{
	[Fact]
	public void TheHomeSystemsYieldIsCollectedIntoTheEmpiresStocksEachTurn()
	{
		Empire empire = EconomyJobTests.NewEmpireWithHomeSystem();
		float money = empire.GetPropertyValue("EmpireMoney");

		EconomyJobTests.EndTurn(empire);
		EconomyJobTests.EndTurn(empire);

		Assert.Equal(money + 30f, empire.GetPropertyValue("EmpireMoney"));
		Assert.Equal(40f, empire.GetPropertyValue("EmpireResearchStock"));
		Assert.False(empire.PreprocessOrder(new OrderTransferResource(0, "EmpireMoney", -(money + 31f))));
	}

	[Fact]
	public void QueuedResearchesCompleteInOrderAndWhatIsLeftGoesToTheNext()
	{
		Empire empire = EconomyJobTests.NewEmpireWithHomeSystem();
		DepartmentOfScience science = new DepartmentOfScience(empire);
		empire.AddAgency(science);
		Steps.Run(science.Initialize());
		OrderJobTests.Post(empire, new OrderQueueResearch(0, "TechnologyEngines"));
		OrderJobTests.Post(empire, new OrderQueueResearch(0, "TechnologyHydroponics"));

		EconomyJobTests.EndTurn(empire);
		EconomyJobTests.EndTurn(empire);

		Assert.True(science.IsResearched("TechnologyEngines"));
		Assert.Equal(ScienceConstructibleElement.State.InProgress, science.GetTechnologyState("TechnologyHydroponics"));
		Assert.Equal(10f, science.ResearchesInProgress[0].CurrentStocks[0].Stock);
		EconomyJobTests.EndTurn(empire);
		Assert.True(science.IsResearched("TechnologyHydroponics"));
		Assert.Equal(5f, empire.GetPropertyValue("EmpireResearchStock"));
	}

	[Fact]
	public void AResearchAndAConstructionAreBoughtOutWithMoneyAtTheConvertersRate()
	{
		Empire empire = EconomyJobTests.NewEmpireWithHomeSystem();
		DepartmentOfScience science = new DepartmentOfScience(empire);
		empire.AddAgency(science);
		Steps.Run(science.Initialize());
		DepartmentOfIndustry industry = new DepartmentOfIndustry(empire);
		empire.AddAgency(industry);
		Steps.Run(industry.Initialize());
		Databases.GetOrCreateDatabase<ConstructibleElement>().Touch(new ConstructibleElement { Name = "EconomyJobTestsYard", Category = "EconomyJobTests", Costs = new ICost[] { new ConstructionCost("SystemProduction", 40f, false, false) } });
		// The construction context: the home system, which stocks its production.
		OrderJobTests.Context homeSystem = new OrderJobTests.Context(new GameEntityGUID(1901UL), empire, empire.SimulationObject.Children[0]);
		Services.GetService<IGameEntityRepositoryService>().Register(homeSystem);
		industry.AddQueueTo(homeSystem);
		OrderQueueResearch research = new OrderQueueResearch(0, "TechnologyHydroponics");
		OrderJobTests.Post(empire, research);
		OrderQueueConstruction construction = new OrderQueueConstruction(0, homeSystem.GUID, "EconomyJobTestsYard", homeSystem.GUID);
		OrderJobTests.Post(empire, construction);
		float money = empire.GetPropertyValue("EmpireMoney");

		OrderJobTests.Post(empire, new OrderBuyoutTechnology(0, (ulong)research.ConstructionGameEntityGUID, "EmpireMoney"));
		OrderJobTests.Post(empire, new OrderBuyoutConstruction(0, homeSystem.GUID, construction.ConstructionGameEntityGUID, "EmpireMoney"));

		Assert.True(science.IsResearched("TechnologyHydroponics"));
		Assert.Equal(money - 25f - 40f, empire.GetPropertyValue("EmpireMoney"));
		EconomyJobTests.EndTurn(empire);
		Assert.Equal(0, industry.GetConstructionQueue(homeSystem.GUID).Count);
	}

	[Fact]
	public void LawsArePaidWhenActivatedAndAbrogatedAndAnUnaffordableLawIsRefused()
	{
		Empire empire = EconomyJobTests.NewEmpireWithHomeSystem();
		DepartmentOfDomesticAffairs domesticAffairs = new DepartmentOfDomesticAffairs(empire);
		empire.AddAgency(domesticAffairs);
		float money = empire.GetPropertyValue("EmpireMoney");
		float influence = empire.GetPropertyValue("EmpireEmpirePointStock");
		OrderActivateLaw freeTrade = new OrderActivateLaw(0, "LawFreeTrade");

		OrderJobTests.Post(empire, freeTrade);
		OrderJobTests.Post(empire, new OrderActivateLaw(0, "LawAcademies"));
		Assert.False(empire.PreprocessOrder(new OrderActivateLaw(0, "LawGrandProjects")));
		OrderJobTests.Post(empire, new OrderCancelLaw(0, freeTrade.LawGUID, true, false));

		Assert.Equal("LawAcademies", Assert.Single(domesticAffairs.Senate.ActiveLaws).LawDefinition.Name.ToString());
		Assert.Equal(money - 50f, empire.GetPropertyValue("EmpireMoney"));
		Assert.Equal(influence - 10f, empire.GetPropertyValue("EmpireEmpirePointStock"));
	}

	[Fact]
	public void AnElectionCountsThePopulationsVotesAndSeatsASenatorForEachPoliticsTheyChose()
	{
		Empire empire = EconomyJobTests.NewEmpireWithHomeSystem();
		EconomyJobTests.Load<PopulationDefinition>("Populations.xml");
		DepartmentOfDomesticAffairs domesticAffairs = new DepartmentOfDomesticAffairs(empire);
		empire.AddAgency(domesticAffairs);
		Senate senate = domesticAffairs.Senate;
		Voters voters = new Voters(empire);
		voters.PopulationsByAffinity.Add("AffinityTerrans", new PopulationStarSystem(senate, Databases.GetDatabase<PopulationDefinition>(false).GetValue("AffinityTerrans")));
		CouncilElectionProcess process = new CouncilElectionProcess();

		Steps.Run(process.StartElectionProcess(domesticAffairs.Election, empire, empire, voters, senate, senate, senate, senate, domesticAffairs.Election));
		OrderJobTests.Post(empire, new OrderApplySenateElectionResult(0, process.ElectionResult));

		Assert.Equal(new[] { "PoliticsIndustrialist", "PoliticsScientist" }, senate.Senators.ConvertAll(senator => senator.Politics.Name.ToString()));
		Assert.Equal(0.6f, senate.Senators[0].Support, 3);
		Assert.Equal("PoliticsIndustrialist", senate.MainPoliticsName.ToString());
		OrderJobTests.Post(empire, new OrderActivateLaw(0, "LawAcademies"));
	}

	[Fact]
	public void TwoLawsAreVotedFromTheLawsWindowsCardsAndOneIsAbrogatedFromTheActiveLawsPanel()
	{
		float[] money = new float[4];
		float[] influence = new float[4];
		Senate senate = null;
		EconomyJobTests.Play(4, (turn, empire) =>
		{
			money[turn] = empire.GetPropertyValue("EmpireMoney");
			influence[turn] = empire.GetPropertyValue("EmpireEmpirePointStock");
			senate = empire.GetAgency<DepartmentOfDomesticAffairs>().Senate;
			if (turn == 1)
			{
				EconomyJobTests.VoteFromTheLawsWindow("LawFreeTrade");
				EconomyJobTests.VoteFromTheLawsWindow("LawAcademies");
			}
			else if (turn == 2)
			{
				EconomyJobTests.AbrogateFromTheActiveLawsPanel("LawFreeTrade");
			}
		});

		Assert.Equal("LawAcademies", Assert.Single(senate.ActiveLaws).LawDefinition.Name.ToString());
		Assert.Equal(money[1] - 50f, money[2]);
		// Abrogated a turn after it was voted, the law had 4 of its 5 turns left, at 2 each.
		Assert.Equal(influence[2] - 8f, influence[3]);
	}

	// Free trade gives each colonized system 10 money and the academies 10 research while in force
	// (the system's own yield beside its planets' draws): voted at turn 2, free trade is abrogated at
	// turn 4 and the academies expire after their 5 turns.
	[Fact]
	public void TwoVotedLawsGiveTheirEffectsToTheEmpireUntilAbrogatedOrExpired()
	{
		List<float> money = new List<float>();
		List<float> research = new List<float>();
		EconomyJobTests.Play(8, (turn, empire) =>
		{
			if (turn == 1)
			{
				EconomyJobTests.SuperColonize(empire);
				return;
			}
			ColonizedStarSystem homeSystem = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
			if (homeSystem == null)
			{
				return;
			}
			money.Add(homeSystem.GetPropertyValue("NetEmpireMoney") - homeSystem.Node.Planets.ConvertAll(planet => planet.GetPropertyValue("NetEmpireMoney")).Sum());
			research.Add(homeSystem.GetPropertyValue("NetEmpireResearch") - homeSystem.Node.Planets.ConvertAll(planet => planet.GetPropertyValue("NetEmpireResearch")).Sum());
			if (turn == 2)
			{
				EconomyJobTests.VoteFromTheLawsWindow("LawFreeTrade");
				EconomyJobTests.VoteFromTheLawsWindow("LawAcademies");
			}
			else if (turn == 4)
			{
				EconomyJobTests.AbrogateFromTheActiveLawsPanel("LawFreeTrade");
			}
		});

		Assert.Equal(new[] { 15f, 25f, 25f, 15f, 15f, 15f }, money);
		Assert.Equal(new[] { 20f, 30f, 30f, 30f, 30f, 20f }, research);
	}

	[Fact]
	public void AColonizationQueuedInTheHomeSystemIsBuiltFromItsProductionAndAnotherIsBoughtOut()
	{
		ColonizedStarSystem homeSystem = null;
		List<Planet> planets = new List<Planet>();
		float[] money = new float[5];
		float[] production = new float[5];
		EconomyJobTests.Play(5, (turn, empire) =>
		{
			money[turn] = empire.GetPropertyValue("EmpireMoney");
			homeSystem = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
			DepartmentOfIndustry industry = empire.GetAgency<DepartmentOfIndustry>();
			if (turn == 0)
			{
				return;
			}
			if (turn == 1)
			{
				EconomyJobTests.SuperColonize(empire);
				return;
			}
			production[turn] = homeSystem.GetPropertyValue("SystemProductionStock");
			StarSystemScreen screen = StarSystemScreenTests.OpenTheHomeSystem(empire);
			if (turn == 2)
			{
				planets.AddRange(homeSystem.Node.Planets.FindAll(planet => !planet.IsColonized).GetRange(0, 2));
				planets.ForEach(planet => EconomyJobTests.ColonizeFromItsLabel(planet));
			}
			else if (turn == 3)
			{
				ConstructionQueue queue = industry.GetConstructionQueue(homeSystem);
				Assert.Equal(production[2] + homeSystem.GetPropertyValue("NetSystemProduction"), queue.PendingConstructions[0].CurrentStocks[0].Stock);
				Assert.False(planets[0].IsColonized);
				EconomyJobTests.QueueLines(screen)[1].SendMessage("OnBuyoutCb", null);
			}
		});

		Assert.True(planets[0].IsColonized && planets[1].IsColonized);
		Assert.Equal(money[3] + (money[3] - money[2]) - 50f, money[4]);
	}

	[Fact]
	public void AtTheElectionsPhaseEachMajorEmpireHoldsItsElection()
	{
		EconomyJobTests.Play(2, (turn, empire) => { });

		foreach (MajorEmpire empire in ((Game)Services.GetService<IGameService>().Game).EnumerableMajorEmpires)
		{
			Assert.Equal(Election.ElectionProcessingState.Acknowledged, empire.GetAgency<DepartmentOfDomesticAffairs>().Election.CurrentElectionProcessingState);
		}
	}

	// The player's election window: at the first election Next is pressed with nothing picked, at the
	// second the player picks the action that isn't the default and a politics that isn't the main one.
	[Fact]
	public void ThePlayerPicksTheElectionActionAndThePoliticsItFavoursInTheElectionWindow()
	{
		List<string> applied = new List<string>();
		int elections = 0;
		Databases.Clear();
		EngineLoop loop = EconomyJobTests.StartTheGame("ElectionTests", 3);
		try
		{
			while (loop.FrameCount < 10000 && !Cyrotor.Unity.Framework.Application.IsQuitting)
			{
				loop.RunFrame();
				ElectionModalWindow window = (Gui.GuiService != null) ? Gui.GuiService.GetWindow<ElectionModalWindow>(false) : null;
				ElectionBeforePanel panel = (window != null && window.Shown) ? window.ElectionPanels.OfType<ElectionBeforePanel>().First() : null;
				if (panel == null || !panel.Shown || Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>().Election.CurrentElectionProcessingState != Election.ElectionProcessingState.SelectingElectionAction)
				{
					continue;
				}
				if (elections++ == 1)
				{
					panel.ElectionActionsTable.GetChildren<ElectionActionToggle>(true).First(item => item.ElectionActionDefinition.Name == "ElectionActionAbstain").Toggle.Switch();
					panel.PoliticsTable.GetChildren<AgeControlToggle>(true).First(toggle => ((PoliticsDefinition)toggle.OnSwitchData).Name == "PoliticsScientist").Switch();
				}
				window.NextStepButton.Activate();
				while (Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>().Election.CurrentElectionProcessingState == Election.ElectionProcessingState.SelectingElectionAction)
				{
					loop.RunFrame();
				}
				// The server's empire holds what the order applied.
				ElectionActionInfo info = ((GameServer)Services.GetService<ISessionService>().Session.GameServer).Game.Empires[0].GetAgency<DepartmentOfDomesticAffairs>().Election.ElectionActionInfo;
				applied.Add(info.SelectedAction.Name + " " + info.SelectedPolitics.Name);
			}
		}
		finally
		{
			UnityEngine.Application.isPlaying = false;
		}

		Assert.Equal(new string[] { "ElectionActionCampaign PoliticsNeutral", "ElectionActionAbstain PoliticsScientist" }, applied.Take(2));
	}

	// The registry's probability formula reads the system's rebellion value: at its top the roll at
	// the turn's end always calls the rebellion. The home system is unhappy from turn 5 (6 people).
	[Fact]
	public void AColonyAtTheTopOfItsRebellionRollsARebellionAtTheTurnsEnd()
	{
		bool shouldTriggerRebellion = false;
		EconomyJobTests.Play(7, (turn, empire) =>
		{
			if (turn == 1)
			{
				EconomyJobTests.SuperColonize(empire);
			}
			else if (turn == 5)
			{
				empire.GetAgency<DepartmentOfTheInterior>().HomeSystem.RebellionValue = 100f;
			}
			else if (turn == 6)
			{
				shouldTriggerRebellion = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem.ShouldTriggerRebellion;
			}
		});

		Assert.True(shouldTriggerRebellion);
	}

	// The home system is unhappy from turn 5; brought near the top of its rebellion there, it warns
	// once as it passes the imminent threshold, then rebels: a quarter of its 6 people leave and come
	// back as the pirates' rogue fleet at the system, a scout for each (20 military power a rebel),
	// of which the player is told.
	[Fact]
	public void AnUnhappySystemWarnsOnceThenRebelsAndARogueFleetStandsAtIt()
	{
		List<string> notifications = new List<string>();
		ColonizedStarSystem homeSystem = null;
		Fleet rogueFleet = null;
		string log = EconomyJobTests.Play(8, (turn, empire) =>
		{
			if (turn == 1)
			{
				EconomyJobTests.SuperColonize(empire);
			}
			else if (turn == 5)
			{
				homeSystem = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
				homeSystem.RebellionValue = 80f;
			}
			notifications.AddRange(Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications().ConvertAll(notification => notification.GetType().Name).FindAll(name => name.StartsWith("NotificationRebellion")));
			PirateEmpire pirates = ((Game)Services.GetService<IGameService>().Game).EnumerablePirateEmpires.First();
			rogueFleet = pirates.GetAgency<DepartmentOfDefense>().Fleets.FirstOrDefault(fleet => homeSystem != null && fleet.NodePosition == homeSystem.NodePosition);
		});

		Assert.Equal(new[] { "NotificationRebellionImminent", "NotificationRebellionRogueFleetCreated" }, notifications);
		Assert.Equal(2, rogueFleet.Ships.Count);
		Assert.DoesNotContain("Exception", log);
	}

	// The dust mine yields 10 money and the laboratory 10 research from the planets they are built
	// on; the orbital elevator's 1000 production can't be bought out with the empire's money.
	[Fact]
	public void TwoBuildingsQueuedFromThePlanetsPanelAreBuiltAndYieldAndAnUnaffordableOneIsNotBoughtOut()
	{
		List<string> improvements = new List<string>();
		List<float> yields = new List<float>();
		float money = 0f;
		string log = EconomyJobTests.Play(6, (turn, empire) =>
		{
			if (turn == 1)
			{
				EconomyJobTests.SuperColonize(empire);
			}
			if (turn < 2)
			{
				return;
			}
			ColonizedStarSystem homeSystem = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
			List<Planet> planets = homeSystem.Node.Planets;
			if (turn == 2)
			{
				EconomyJobTests.BuildFromThePlanetsPanel(planets[0], "PlanetImprovementDustMine");
				StarSystemScreenTests.OpenTheHomeSystem(empire);
				EconomyJobTests.ColonizeFromItsLabel(planets[1]);
			}
			else if (turn == 3)
			{
				Assert.Single(EconomyJobTests.QueueLines(StarSystemScreenTests.OpenTheHomeSystem(empire))).SendMessage("OnBuyoutCb", null);
			}
			else if (turn == 4)
			{
				EconomyJobTests.BuildFromThePlanetsPanel(planets[1], "PlanetImprovementLaboratory");
				EconomyJobTests.BuildFromThePlanetsPanel(planets[0], "PlanetImprovementOrbitalElevator");
			}
			else if (turn == 5)
			{
				money = empire.GetPropertyValue("EmpireMoney");
				ConstructionLine line = Assert.Single(EconomyJobTests.QueueLines(StarSystemScreenTests.OpenTheHomeSystem(empire)));
				Assert.False(line.BuyoutButtons[0].AgeTransform.Enable);
				line.SendMessage("OnBuyoutCb", null);
				Assert.Equal(money, empire.GetPropertyValue("EmpireMoney"));
				improvements.AddRange(planets.FindAll(planet => planet.ColonizedPlanet != null).ConvertAll(planet => string.Join(",", System.Linq.Enumerable.Select(planet.ColonizedPlanet.PlanetImprovements, improvement => improvement.PlanetImprovementDefinition.Name.ToString()))));
				yields.Add(planets[0].ColonizedPlanet.PlanetImprovements[0].GetPropertyValue("NetEmpireMoney"));
				yields.Add(planets[1].ColonizedPlanet.PlanetImprovements[0].GetPropertyValue("NetEmpireResearch"));
				yields.Add(empire.GetPropertyValue("NetEmpireMoney"));
				yields.Add(empire.GetPropertyValue("NetEmpireResearch"));
			}
		});

		Assert.Equal(new[] { "PlanetImprovementDustMine", "PlanetImprovementLaboratory" }, improvements);
		// The empire's own 15 money and 20 research, a building's 10 and the two colonies' draws of 5.
		Assert.Equal(new[] { 10f, 10f, 35f, 40f }, yields);
		Assert.Contains("preprocessor failed: Cannot buy out construction", log);
	}

	// The home planet's colony draws 5 dust and 5 science a turn from the planet's reserves (of 10,
	// refilled by 2) while they hold 5 or more, for the empire's money and research.
	[Fact]
	public void AColonyDrawsAPlanetsReserveForItsEmpireAndTheReserveRefills()
	{
		List<float> dust = new List<float>();
		List<float> science = new List<float>();
		List<float> money = new List<float>();
		EconomyJobTests.Play(6, (turn, empire) =>
		{
			if (turn == 1)
			{
				EconomyJobTests.SuperColonize(empire);
			}
			else if (turn > 1)
			{
				Planet homePlanet = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem.Node.Planets[0];
				dust.Add(homePlanet.GetPropertyValue("PlanetDustReserve"));
				science.Add(homePlanet.GetPropertyValue("PlanetScienceReserve"));
				money.Add(empire.GetPropertyValue("EmpireMoney"));
			}
		});

		Assert.Equal(new[] { 10f, 7f, 4f, 6f }, dust);
		Assert.Equal(new[] { 10f, 7f, 4f, 6f }, science);
		Assert.Equal(new[] { 20f, 20f, 15f }, new[] { money[1] - money[0], money[2] - money[1], money[3] - money[2] });
	}

	// Engines give the ships 2 more movement (the mothership, in the home system's hangar);
	// hydroponics give the star systems 25 more growth.
	[Fact]
	public void TwoResearchedTechnologiesGiveTheirEffectsToTheEmpiresShipsAndSystems()
	{
		List<float> movement = new List<float>();
		List<float> growth = new List<float>();
		EconomyJobTests.Play(5, (turn, empire) =>
		{
			if (turn == 1)
			{
				EconomyJobTests.SuperColonize(empire);
				EconomyJobTests.ResearchFromTheTechnologyScreen("TechnologyEngines", "TechnologyHydroponics");
			}
			else if (turn > 1)
			{
				Hangar hangar = Assert.Single(empire.GetAgency<DepartmentOfDefense>().HangarsByGameEntityGUID.Values);
				movement.Add(Assert.Single(hangar.Ships).GetPropertyValue("MaximumMovement"));
				growth.Add(empire.GetAgency<DepartmentOfTheInterior>().HomeSystem.GetPropertyValue("NetSystemGrowth"));
			}
		});

		Assert.Equal(new[] { 4f, 6f, 6f }, movement);
		Assert.Equal(new[] { 25f, 25f, 50f }, growth);
	}

	[Fact]
	public void ALawExpiresAtTheEndOfItsTurnsAndMayBeVotedAgain()
	{
		List<int> activeLaws = new List<int>();
		EconomyJobTests.Play(8, (turn, empire) =>
		{
			Senate senate = empire.GetAgency<DepartmentOfDomesticAffairs>().Senate;
			activeLaws.Add(senate.ActiveLaws.Count);
			if (turn == 1 || turn == 6)
			{
				EconomyJobTests.VoteFromTheLawsWindow("LawAcademies");
			}
		});

		// Voted at turn 1 for 5 turns, the law is in force from turn 2 to turn 5.
		Assert.Equal(new[] { 0, 0, 1, 1, 1, 1, 0, 1 }, activeLaws);
	}

	[Fact]
	public void TheGovernmentChangedFromTheSenateScreenGoesThroughItsAnarchyAndThenCoolsDown()
	{
		List<string> governments = new List<string>();
		List<string> refusals = new List<string>();
		EconomyJobTests.Play(6, (turn, empire) =>
		{
			DepartmentOfDomesticAffairs domesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
			governments.Add(domesticAffairs.Senate.Government.Definition.Name.ToString());
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
				refusals.Add(EconomyJobTests.ChangeGovernmentFromTheSenateScreen("GovernmentDictatorship"));
				EconomyJobTests.ResearchFromTheTechnologyScreen("TechnologyDefinitionEmpireDevelopment6");
			}
			else if (domesticAffairs.GovernmentGameplayUnlocked && refusals.Count == 1)
			{
				refusals.Add(EconomyJobTests.ChangeGovernmentFromTheSenateScreen("GovernmentDictatorship"));
			}
			else if (governments[governments.Count - 1] == "GovernmentDictatorship" && refusals.Count == 2)
			{
				refusals.Add(EconomyJobTests.ChangeGovernmentFromTheSenateScreen("GovernmentRepublic"));
			}
		});

		// Refused before the technology, validated, then refused during the cooldown.
		Assert.Equal(3, refusals.Count);
		Assert.Contains("FailureTechnology", refusals[0]);
		Assert.Null(refusals[1]);
		Assert.Contains("GovernmentChangeCooldown", refusals[2]);
		// Validated at turn 2, the two turns' anarchy ends as turn 4 begins.
		Assert.Equal(new[] { "GovernmentRepublic", "GovernmentRepublic", "GovernmentRepublic", "GovernmentAnarchy", "GovernmentDictatorship", "GovernmentDictatorship" }, governments);
	}

	[Fact]
	public void TheHomeSystemsPopulationGrowsUntilItIsUnhappyAndItsRebellionRises()
	{
		List<int> population = new List<int>();
		List<float> rebellion = new List<float>();
		EconomyJobTests.Play(8, (turn, empire) =>
		{
			if (turn == 1)
			{
				EconomyJobTests.SuperColonize(empire);
			}
			ColonizedStarSystem homeSystem = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem;
			if (homeSystem != null)
			{
				population.Add(Assert.Single(homeSystem.PopulationsByAffinity.Values).Count);
				rebellion.Add(homeSystem.RebellionValue);
			}
		});

		Assert.Equal(new[] { 4, 5, 5, 6, 6, 7 }, population);
		Assert.Equal(new[] { 0f, 0f, 0f, 0f, 10f, 20f }, rebellion);
	}

	// The user opens the senate screen from the control banner, its government panel's change button opens
	// the government window, where the user picks a government's card and validates when the button lets
	// them: null then, else the button's tooltip (the reason).
	private static string ChangeGovernmentFromTheSenateScreen(string governmentName)
	{
		ControlBannerToggle toggle = Gui.GuiService.GetWindow<GameOverlayWindow>(false).ControlBanner.Toggles.First(candidate => candidate.Screen is SenateScreen);
		toggle.Toggle.Switch();
		((SenateScreen)toggle.Screen).GovernmentTypeSidePanel.SendMessage("OnChangeGovernmentCb", null);
		GovernmentModalWindow window = Gui.GuiService.GetWindow<GovernmentModalWindow>(false);
		Assert.True(window.Shown);
		window.AvailableGovernmentsTable.GetComponentsInChildren<GovernmentItem>().First(item => item.GuiGovernment.Name == governmentName).SendMessage("OnClickCb", null);
		string refusal = window.ValidateButton.Enable ? null : window.ValidateButton.AgeTooltip.Content;
		window.gameObject.SendMessage(window.ValidateButton.Enable ? "OnValidateCb" : "OnCancelCb", null);
		toggle.Toggle.Switch();
		return refusal;
	}

	// The user opens the senate screen from the control banner, its active laws panel's manage button
	// opens the laws window, where the user picks a law's card and validates; the screen is closed again.
	private static void VoteFromTheLawsWindow(string lawName)
	{
		ControlBannerToggle toggle = Gui.GuiService.GetWindow<GameOverlayWindow>(false).ControlBanner.Toggles.First(candidate => candidate.Screen is SenateScreen);
		toggle.Toggle.Switch();
		((SenateScreen)toggle.Screen).ActiveLawsPanel.SendMessage("OnManageLawsCb", null);
		LawsManagementModalWindow window = Gui.GuiService.GetWindow<LawsManagementModalWindow>(false);
		Assert.True(window.Shown);
		window.RefreshNow();
		EconomyJobTests.Pick(window.LawCardsTable, lawName);
		Assert.True(window.ValidateButton.Enable);
		window.gameObject.SendMessage("OnValidateCb", null);
		toggle.Toggle.Switch();
	}

	private static void Pick(AgeTransform lawCardsTable, string lawName)
	{
		LawCard lawCard = lawCardsTable.GetChildren<LawCard>(true).Find(card => card.GuiLaw != null && card.GuiLaw.Name == lawName);
		lawCard.Toggle.State = true;
		lawCard.gameObject.SendMessage("OnSwitchCb", null);
	}

	// The user opens the planet's system from its galaxy label, presses the planet label's build button
	// and picks a building in the construction panel it shows; the panel tells the window to close.
	internal static void BuildFromThePlanetsPanel(Planet planet, string name)
	{
		Gui.GuiService.GetWindow<StarSystemLabelsWindow>(false).GetComponentsInChildren<StarSystemLabel>().First(label => label.GameNode == planet.StarSystemNode).SendMessage("OnRequestManagementView", null);
		PlanetLabelsWindow_SystemManagement window = Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemManagement>(false);
		window.PlanetLabelsContainer.GetChildren<PlanetLabel_SystemManagement>(true).Find(label => label.Shown && label.Planet == planet).SendMessage("OnBuildInfrastructureCb", null);
		window.ConstructiblePanel.ConstructibleTable.GetChildren<StarSystemConstructibleItem>(true).Find(candidate => candidate.GuiConstructible.Name == name).SendMessage("OnClickCb", null);
	}

	// The mothership founds the home system on the first planet of its node. The player does it through
	// the windows, in frames of the turn that it ends once done: the end-turn window's next-idle-fleet
	// button opens the fleets screen on the fleet, whose super-colonize button takes the view to the
	// node's level, where the planet's label founds it. An AI empire's founding is the AI's move: the
	// order is posted for it.
	internal static void SuperColonize(Empire empire)
	{
		Fleet fleet = empire.GetAgency<DepartmentOfDefense>().Fleets[0];
		StarSystemNode node = (StarSystemNode)((Game)Services.GetService<IGameService>().Game).Galaxy.GetGameNode(fleet.NodePosition);
		if (empire != Gui.PlayerEmpire)
		{
			EntityActionDefinition superColonize = EntityActionDefinition.GetEntityActionDefinition(SuperColonizeFleetAction.ActionDefinitionReference);
			EconomyJobTests.PostAsThePlayer(new OrderEntityAction(empire.Index, superColonize, fleet, new EntityActionContext_Planet(node.Planets[0])));
			return;
		}
		Func<bool, bool> founding = silent => false;
		Services.GetService<IEndTurnService>().RegisterValidator(founding);
		EndTurnWindow endTurnWindow = Gui.GuiService.GetWindow<EndTurnWindow>(false);
		endTurnWindow.StartCoroutine(EconomyJobTests.SuperColonizeFromTheFleetsScreen(endTurnWindow, fleet, node, founding));
	}

	private static IEnumerator SuperColonizeFromTheFleetsScreen(EndTurnWindow endTurnWindow, Fleet fleet, StarSystemNode node, Func<bool, bool> founding)
	{
		FleetsScreen fleetsScreen = Gui.GuiService.GetWindow<FleetsScreen>(false);
		IVisibleDockingSlotRepositoryService dockingSlots = Services.GetService<IVisibleDockingSlotRepositoryService>();
		Cyrotor.Unity.View.ICursorService cursor = Services.GetService<Cyrotor.Unity.View.ICursorService>();
		// At the game's first turn the mothership is still docking: the button wakes once it has docked, and the
		// user presses it once the fleet shows in its docking slot.
		while (!endTurnWindow.NextIdleFleetButton.Enable || dockingSlots.GetDockingSlotWithFleet(fleet) == null)
		{
			yield return null;
		}
		endTurnWindow.SendMessage("OnNextIdleFleetCb", null);
		while (!fleetsScreen.SelectedGarrisons.Contains(fleet))
		{
			yield return null;
		}
		fleetsScreen.RefreshNow();
		fleetsScreen.FleetActionsPanel.FleetActionsTable.GetChildren<FleetActionButtonSuperColonize>(true)[0].SendMessage("OnClickCb", null);
		List<PlanetLabel_SystemOrbital> labels = Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemOrbital>(false).PlanetLabelsContainer.GetChildren<PlanetLabel_SystemOrbital>(true);
		labels.Find(label => label.Shown && label.Planet == node.Planets[0]).SendMessage("OnColonizePlanetCb", null);
		// The system screen's close button takes the view back to the galaxy, where the fleets screen still
		// shows the mothership: a click on its docking slot and then away from it closes that screen.
		Gui.GuiService.GetWindow<StarSystemScreen>(false).SendMessage("OnTitleCloseCb", null);
		cursor.Select(dockingSlots.GetDockingSlotWithFleet(fleet));
		cursor.Select(null);
		Services.GetService<IEndTurnService>().UnregisterValidator(founding);
	}

	internal static void PostAsThePlayer(Cyrotor.Unity.Game.Order order)
	{
		Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.PostOrder(order);
	}

	// Starts a new game as the player does and plays the given turns; act runs as each turn's main
	// phase begins, with the player's empire. Returns the game's log.
	internal static string Play(int turns, Action<int, Empire> act)
	{
		TextWriter output = Console.Out;
		TextWriter error = Console.Error;
		StringWriter log = new StringWriter();
		GameClient client = null;
		Exception failure = null;
		Databases.Clear();
		try
		{
			Console.SetOut(log);
			Console.SetError(log);
			EngineLoop loop = EconomyJobTests.StartTheGame("EconomyJobTests", turns);
			while (loop.FrameCount < 10000 && !Cyrotor.Unity.Framework.Application.IsQuitting)
			{
				loop.RunFrame();
				ISessionService sessionService = Services.GetService<ISessionService>();
				if (client == null && sessionService != null && sessionService.Session != null && sessionService.Session.GameClient != null)
				{
					client = (GameClient)sessionService.Session.GameClient;
					client.StateChange += (sender, e) =>
					{
						if (e.Action == FiniteStateChangeAction.EnterState && e.State is GameClientState_Turn_Main)
						{
							try
							{
								act(client.Game.Turn, Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController.Empire);
							}
							catch (Exception exception)
							{
								failure = failure ?? exception;
							}
						}
					};
				}
			}
		}
		finally
		{
			UnityEngine.Application.isPlaying = false;
			Console.SetOut(output);
			Console.SetError(error);
		}
		if (failure != null)
		{
			throw new Xunit.Sdk.XunitException(failure.ToString());
		}
		Assert.True(Cyrotor.Unity.Framework.Application.IsQuitting, log.ToString());
		return log.ToString();
	}

	// Boots the game on a new engine loop as the player's start does, for the given turns.
	internal static EngineLoop StartTheGame(string name, int turns)
	{
		GameApplication.CommandLineArguments = new GameApplication.CommandLine(new string[] { "-empires", "2", "-turns", turns.ToString() });
		UnityEngine.Application.streamingAssetsPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Data");
		UnityEngine.Application.isPlaying = true;
		GameObject gameObject = new GameObject(name);
		EngineLoop loop = new EngineLoop(1f / 30f);
		loop.AddRoot(gameObject);
		gameObject.AddComponent<GameApplication>();
		loop.AwakeNewBehaviours();
		return loop;
	}

	private static Empire NewEmpireWithHomeSystem()
	{
		Services.AddService<IGameEntityRepositoryService>(new GameEntityRepositoryService());
		Services.AddService<IEventService>(new EventService());
		Services.AddService<IEndTurnService>(new EndTurnService());
		Databases.GetOrCreateDatabase<RecipeIngredientDefinition>();
		Databases.GetOrCreateDatabase<RecipeSpecialEffectDefinition>();
		Databases.GetOrCreateDatabase<RecipeSlotDefinition>();
		EconomyJobTests.Load<SimulationDescriptor>("SimulationDescriptors.xml");
		EconomyJobTests.Load<ResourceDefinition>("Resources.xml");
		EconomyJobTests.Load<ResourceConverterDefinition>("ResourceConverters.xml");
		EconomyJobTests.Load<TechnologyDefinition>("Technologies.xml");
		EconomyJobTests.Load<PoliticsDefinition>("Politics.xml");
		EconomyJobTests.Load<LawDefinition>("Laws.xml");
		IDatabase<SimulationDescriptor> descriptors = Databases.GetDatabase<SimulationDescriptor>(false);
		Empire empire = new Empire(new GameEntityGUID(1900UL), "EconomyJobTestsEmpire", null, 0);
		empire.Index = 0;
		empire.AddDescriptor(descriptors.GetValue("ClassEmpire"));
		SimulationObject homeSystem = new SimulationObject("EconomyJobTestsHomeSystem");
		homeSystem.AddDescriptor(descriptors.GetValue("ClassColonizedStarSystem"));
		empire.SimulationObject.AddChild(homeSystem);
		empire.Refresh();
		DepartmentOfTheTreasury treasury = new DepartmentOfTheTreasury(empire);
		empire.AddAgency(treasury);
		Steps.Run(treasury.Initialize());
		return empire;
	}

	private static void Load<T>(string fileName)
	{
		Databases.GetOrCreateDatabase<T>().LoadXmlFile(System.IO.Path.Combine(AppContext.BaseDirectory, "Data", fileName));
	}

	private static void EndTurn(Empire empire)
	{
		Steps.Run(empire.DoPasses("GameClientState_Turn_ResourcesCollection"));
		Steps.Run(empire.DoPasses("GameClientState_Turn_End"));
	}

	// The user opens the senate screen from the control banner, picks a law's card in its active laws
	// panel and presses the abrogate button; the screen is closed again.
	private static void AbrogateFromTheActiveLawsPanel(string lawName)
	{
		ControlBannerToggle toggle = Gui.GuiService.GetWindow<GameOverlayWindow>(false).ControlBanner.Toggles.First(candidate => candidate.Screen is SenateScreen);
		toggle.Toggle.Switch();
		ActiveLawsPanel panel = ((SenateScreen)toggle.Screen).ActiveLawsPanel;
		EconomyJobTests.Pick(panel.LawCardsTable, lawName);
		Assert.True(panel.AbrogateButton.Enable);
		panel.SendMessage("OnAbrogateCb", null);
		toggle.Toggle.Switch();
	}

	// The user opens the technology screen from the control banner and picks the technologies' items
	// in turn; the screen is closed again.
	internal static void ResearchFromTheTechnologyScreen(params string[] names)
	{
		ControlBannerToggle toggle = Gui.GuiService.GetWindow<GameOverlayWindow>(false).ControlBanner.Toggles.First(candidate => candidate.Screen is TechnologyScreen);
		toggle.Toggle.Switch();
		foreach (string name in names)
		{
			TechnologyItem2 item = ((TechnologyScreen)toggle.Screen).TechnologyItemByGuiTechnology.Values.First(candidate => candidate.GuiTechnology.Name == name);
			item.Toggle.State = true;
			item.SendMessage("OnToggleCb", null);
		}
		toggle.Toggle.Switch();
	}

	// The user clicks the colonize button of the planet's label on its star system's level.
	private static void ColonizeFromItsLabel(Planet planet)
	{
		PlanetLabelsWindow_SystemManagement window = Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemManagement>(false);
		window.PlanetLabelsContainer.GetChildren<PlanetLabel_SystemManagement>(true).First(label => label.Shown && label.Planet == planet).SendMessage("OnColonizeCb", null);
	}

	// The lines of the construction queue panel on the star system screen.
	private static List<ConstructionLine> QueueLines(StarSystemScreen screen)
	{
		return screen.GetComponentsInChildren<StarSystemQueuePanel>(true)[0].ConstructionTable.GetChildren<ConstructionLine>(false);
	}

	// The populations of a star system that elect its council.
	private class Voters : ICouncilOwner
	{
		public Voters(Empire empire)
		{
			this.Empire = empire;
			this.PopulationsByAffinity = new Dictionary<StaticString, Population>();
		}

		public Empire Empire { get; private set; }

		public GameEntityGUID GUID
		{
			get
			{
				return new GameEntityGUID(1902UL);
			}
		}

		public int PopulationCount
		{
			get
			{
				return this.PopulationsByAffinity.Count;
			}
		}

		public Dictionary<StaticString, Population> PopulationsByAffinity { get; private set; }

		public Council GetCouncil()
		{
			return null;
		}
	}
}
