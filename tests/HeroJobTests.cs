using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Xunit;

// Heroes with the game's own data, played from the start (the harness of QuestJobTests).
[Collection("Start")]
public class HeroJobTests
{
	[Fact]
	public void FilledGaugesOfferTheirHeroesWhoAreRecruitedOnceAssignedToAFleetAndLevelUp()
	{
		NotificationHeroRecruitment offer = null;
		Dictionary<int, Action> actions = new Dictionary<int, Action>();
		// Each turn's begin fills the gauges by 20 of their 40 points: full at the second. No gauge offers a hero yet.
		actions[0] = () => QuestJobTests.Harness.Post(new OrderRecruitHero(0, "HeroPilotAurora", 0));
		actions[1] = () =>
		{
			offer = Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications().Find(candidate => candidate is NotificationHeroRecruitment) as NotificationHeroRecruitment;
			QuestJobTests.Harness.Post(new OrderRecruitHero(0, "HeroAdministratorKell", 0));
			QuestJobTests.Harness.Post(new OrderRecruitHero(0, "HeroPilotAurora", 0));
			QuestJobTests.Harness.Post(new OrderRecruitHero(0, "HeroAdministratorKell", 1));
		};
		actions[2] = () =>
		{
			// The pilots' offer was taken.
			QuestJobTests.Harness.Post(new OrderRecruitHero(0, "HeroPilotVesper", 0));
			QuestJobTests.Harness.Post(new OrderAssignHero(0, Gui.PlayerEmpire.GetAgency<DepartmentOfEducation>().ActiveHeroes[0], Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>().Fleets[0]));
		};
		string log = QuestJobTests.Harness.Run(actions, 4);
		Assert.True(offer != null, log);
		Assert.Equal(new string[] { "HeroPilotAurora", "HeroPilotVesper" }, Array.ConvertAll(offer.Choice.HeroDefinitionReferences, name => name.ToString()));
		DepartmentOfEducation education = Gui.PlayerEmpire.GetAgency<DepartmentOfEducation>();
		Assert.Equal(new string[] { "HeroPilotAurora", "HeroAdministratorKell" }, new List<Hero>(education.ActiveHeroes).ConvertAll(hero => hero.Definition.Name.ToString()).ToArray());
		Hero pilot = education.ActiveHeroes[0];
		Fleet fleet = Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>().Fleets[0];
		Assert.Same(pilot, fleet.AssignedHero);
		Assert.Same(pilot.HeroShip, fleet.HeroShip);
		// 40 experience at the ends of turns 1, 2 and 3 against 100 for the second level.
		Assert.Equal(2, pilot.Level);
		Assert.Equal(200f, pilot.NextLevelRequestedExperience);
		Assert.False(Gui.PlayerEmpire.PreprocessOrder(new OrderRecruitHero(0, "HeroPilotAurora", education.HeroUnlockGauges.Length)));
	}

	[Fact]
	public void AClickOnAnOfferedHerosCardPreparesItsChoice()
	{
		Dictionary<int, Action> actions = new Dictionary<int, Action>();
		int preparedCard = -1;
		actions[1] = () =>
		{
			GuiNotification offer = HeroJobTests.OpenFromItsItem(candidate => candidate is NotificationHeroRecruitment && ((NotificationHeroRecruitment)candidate).Choice.GaugeIndex == 0);
			HeroRecruitmentNotificationWindow window = (HeroRecruitmentNotificationWindow)offer.NotificationWindow;
			HeroDetailedCard card = Array.Find(window.HeroCardsTable.GetComponentsInChildren<HeroDetailedCard>(), candidate => candidate.GuiHero != null && candidate.GuiHero.Name == "HeroPilotVesper");
			card.SendMessage("OnSelectCB", card.gameObject);
			Assert.Equal("HeroPilotVesper", window.SelectedHeroDefinitionName.ToString());
		};
		actions[2] = () => preparedCard = Gui.PlayerEmpire.GetAgency<DepartmentOfEducation>().GetPreparedHeroCardIndex(0);
		string log = QuestJobTests.Harness.Run(actions, 3);
		Assert.True(preparedCard == 1, log);
	}

	[Fact]
	public void AHeroSpendsItsSkillPointOnASkillPickedInItsInspectionWindowsSkillTree()
	{
		Dictionary<int, Action> actions = new Dictionary<int, Action>();
		Hero hero = null;
		bool inspected = false;
		actions[1] = () => QuestJobTests.Harness.Post(new OrderRecruitHero(0, "HeroPilotAurora", 0));
		actions[2] = () =>
		{
			hero = Gui.PlayerEmpire.GetAgency<DepartmentOfEducation>().ActiveHeroes[0];
			// The recruited hero's notification window's inspect button opens the inspection on the
			// skill tree while the hero has a skill point to spend.
			((HeroUpdateNotificationWindow)HeroJobTests.OpenFromItsItem(candidate => candidate is NotificationHeroRecruited).NotificationWindow).OnInspectCb();
			HeroInspectionModalWindow window = Gui.GuiService.GetWindow<HeroInspectionModalWindow>(false);
			inspected = window.Shown && window.CurrentHubMode == HeroInspectionModalWindow.HeroHubMode.SkillTree;
			SkillTreeEditionPanel panel = window.SkillTreeEditionPanel;
			panel.SendMessage("OnSkillCb", panel.GuiHeroSkills.Find(skill => skill.HeroSkillDefinition.Name == "HeroSkillQuickLearner"));
		};
		string log = QuestJobTests.Harness.Run(actions, 4);
		Assert.True(hero != null, log);
		Assert.True(inspected);
		Assert.Equal(1, hero.SpentSkillPoints);
		Assert.Equal(0, hero.GetSkillLevel(Databases.GetDatabase<HeroSkillDefinition>(false).GetValue("HeroSkillQuickLearner")));
		// The pilot's 40 experience a turn, and the skill's 20.
		Assert.Equal(60f, hero.GetPropertyValue(SimulationProperties.Hero.ExperiencePerTurn));
	}

	// The academy's windows after the home level's planet labels were shown: a pilot picked in the fleet
	// window commands the fleet, an administrator picked in the system window governs the home system, and
	// the home planet's label shows its governor; the academy's hero unlock panel, left open, reads its gauges at each turn.
	[Fact]
	public void HeroesPickedInTheAcademysWindowsCommandAFleetAndGovernTheHomeSystemWhoseLabelsWereShown()
	{
		Hero governor = null;
		PlanetLabel homeLabel = null;
		HeroUnlockGaugeItem pilotsRow = null;
		string pilotsGauge = null;
		string log = EconomyJobTests.Play(4, (turn, empire) =>
		{
			if (turn == 1)
			{
				HeroJobTests.FoundTheHomeSystemAndRecruitTwoHeroes(empire);
			}
			else if (turn == 2)
			{
				StarSystemLabel label = Gui.GuiService.GetWindow<StarSystemLabelsWindow>(false).GetComponentsInChildren<StarSystemLabel>().First(candidate => candidate.GameNode == empire.GetAgency<DepartmentOfTheInterior>().HomeSystem.Node);
				label.SendMessage("OnRequestManagementView", null);
				homeLabel = Gui.GuiService.GetWindow<PlanetLabelsWindow_SystemManagement>(false).PlanetLabelsContainer.GetChildren<PlanetLabel_SystemManagement>(true).First(candidate => candidate.Shown && candidate.ColonizedPlanet != null);
				HeroJobTests.Academy("HeroPilotAurora").SendMessage("OnAssignToFleetCb", null);
				pilotsRow = Gui.GuiService.GetWindow<SidePanelsWindow>(true).GetComponentsInChildren<HeroUnlockGaugeItem>()[0];
				pilotsGauge = pilotsRow.NameLabel.Text + " " + pilotsRow.PointsLabel.Text;
				HeroJobTests.PickFleet(empire.GetAgency<DepartmentOfDefense>().Fleets[0]);
				HeroJobTests.Academy("HeroAdministratorKell").SendMessage("OnAssignToSystemCb", null);
				HeroJobTests.PickSystem(empire.GetAgency<DepartmentOfTheInterior>().HomeSystem);
			}
			else if (turn == 3)
			{
				governor = empire.GetAgency<DepartmentOfTheInterior>().HomeSystem.AssignedHero;
				pilotsGauge += ", " + pilotsRow.PointsLabel.Text;
				Assert.Same(empire.GetAgency<DepartmentOfTheInterior>().HomeSystem, governor.Role.Assignation);
				Hero pilot = empire.GetAgency<DepartmentOfEducation>().ActiveHeroes.First(hero => hero.Definition.Name == "HeroPilotAurora");
				Assert.Same(empire.GetAgency<DepartmentOfDefense>().Fleets[0], pilot.Role.Assignation);
			}
		});
		Assert.True(governor != null && governor.Definition.Name == "HeroAdministratorKell", log);
		Assert.Same(governor, homeLabel.AssignedHero);
		Assert.Equal("%HeroClassPilotTitle 20/40, 0/40", pilotsGauge);
		Assert.DoesNotContain("[Exception]", log);
	}

	// A fleet that the academy's test refuses (locked, as a frozen node's bubble locks its fleets) is
	// disabled and can't be picked; a hero picked for a fleet that has one asks the replace question, and
	// a fleet is made from a hero at the home system picked in the system window.
	[Fact]
	public void TheFleetWindowRefusesALockedFleetAndAsksBeforeReplacingAFleetsHeroAndAFleetIsMadeFromAHero()
	{
		bool lockedLineEnabled = true;
		bool askedForTheLockedFleet = true;
		bool askedForTheReplacement = false;
		Fleet fleet = null;
		Empire player = null;
		EconomyJobTests.Play(6, (turn, empire) =>
		{
			player = empire;
			fleet = empire.GetAgency<DepartmentOfDefense>().Fleets[0];
			MessageBoxNonBlockingWindow box = Gui.GuiService.GetWindow<MessageBoxNonBlockingWindow>(true);
			if (turn == 1)
			{
				HeroJobTests.FoundTheHomeSystemAndRecruitTwoHeroes(empire);
			}
			else if (turn == 2)
			{
				fleet.IsLocked = true;
				HeroJobTests.Academy("HeroPilotAurora").SendMessage("OnAssignToFleetCb", null);
				lockedLineEnabled = HeroJobTests.PickFleet(fleet).AgeTransform.Enable;
				askedForTheLockedFleet = box.Shown;
				fleet.IsLocked = false;
				HeroJobTests.Academy("HeroPilotAurora").SendMessage("OnAssignToFleetCb", null);
				HeroJobTests.PickFleet(fleet);
				HeroJobTests.Academy("HeroAdministratorKell").SendMessage("OnCreateFleetCb", null);
				HeroJobTests.PickSystem(empire.GetAgency<DepartmentOfTheInterior>().HomeSystem);
			}
			else if (turn == 3)
			{
				EconomyJobTests.PostAsThePlayer(new OrderRecruitHero(empire.Index, "HeroPilotVesper", 0));
			}
			else if (turn == 4)
			{
				HeroJobTests.Academy("HeroPilotVesper").SendMessage("OnAssignToFleetCb", null);
				HeroJobTests.PickFleet(fleet);
				askedForTheReplacement = box.Shown;
				box.GetType().GetMethod("OnValidateCb", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(box, new object[0]);
			}
		});
		Assert.False(lockedLineEnabled);
		Assert.False(askedForTheLockedFleet);
		Assert.True(askedForTheReplacement);
		Assert.Equal("HeroPilotVesper", fleet.AssignedHero.Definition.Name.ToString());
		Fleet heroFleet = player.GetAgency<DepartmentOfDefense>().Fleets.Single(candidate => candidate.AssignedHero != null && candidate.AssignedHero.Definition.Name == "HeroAdministratorKell");
		Assert.Equal(player.GetAgency<DepartmentOfTheInterior>().HomeSystem.NodePosition, heroFleet.NodePosition);
	}

	// A pilot put at the head of a fleet from the academy and then sold from it (its sell button, confirmed)
	// leaves that fleet.
	[Fact]
	public void AHeroSoldFromTheAcademyLeavesTheFleetItCommanded()
	{
		Hero pilot = null;
		Fleet fleet = null;
		bool commanded = false;
		string log = EconomyJobTests.Play(5, (turn, empire) =>
		{
			fleet = empire.GetAgency<DepartmentOfDefense>().Fleets[0];
			if (turn == 1)
			{
				HeroJobTests.FoundTheHomeSystemAndRecruitTwoHeroes(empire);
			}
			else if (turn == 2)
			{
				HeroJobTests.Academy("HeroPilotAurora").SendMessage("OnAssignToFleetCb", null);
				HeroJobTests.PickFleet(fleet);
			}
			else if (turn == 3)
			{
				pilot = fleet.AssignedHero;
				commanded = pilot != null && pilot.Definition.Name == "HeroPilotAurora";
				AcademyScreen academy = HeroJobTests.Academy("HeroPilotAurora");
				HackingJobTests.Call(academy, "OnSellCb");
				HackingJobTests.Call(academy, "OnConfirmSell", null, new MessageBoxResultEventArgs(MessageBoxResult.Ok));
			}
		});
		Assert.True(commanded, log);
		Assert.DoesNotContain(pilot, Gui.PlayerEmpire.GetAgency<DepartmentOfEducation>().ActiveHeroes);
		Assert.Null(fleet.AssignedHero);
		Assert.Null(fleet.HeroShip);
		Assert.Null(pilot.Role);
	}

	// The notification's window, which the game popped up or its item in the game's notification list
	// opens; the list and the window are refreshed at the next frame's update.
	internal static GuiNotification OpenFromItsItem(Predicate<GuiNotification> match)
	{
		NotificationItemsWindow items = Gui.GuiService.GetWindow<NotificationItemsWindow>(false);
		items.RefreshNow();
		NotificationItem item = items.NotificationItemsTable.GetChildren<NotificationItem>(true).First(candidate => match(candidate.GuiNotification));
		if (item.GuiNotification != Gui.GuiNotificationService.CurrentGuiNotification)
		{
			item.SendMessage("OnToggleCb", null);
		}
		Assert.Same(item.GuiNotification, Gui.GuiNotificationService.CurrentGuiNotification);
		item.GuiNotification.NotificationWindow.RefreshNow();
		return item.GuiNotification;
	}

	private static void FoundTheHomeSystemAndRecruitTwoHeroes(Empire empire)
	{
		EconomyJobTests.SuperColonize(empire);
		EconomyJobTests.PostAsThePlayer(new OrderRecruitHero(empire.Index, "HeroPilotAurora", 0));
		EconomyJobTests.PostAsThePlayer(new OrderRecruitHero(empire.Index, "HeroAdministratorKell", 1));
	}

	// The control banner opens the academy, which lists its heroes at the next frame's refresh, and the
	// hero's card is clicked.
	private static AcademyScreen Academy(string heroName)
	{
		ControlBannerToggle toggle = Gui.GuiService.GetWindow<GameOverlayWindow>(false).ControlBanner.Toggles.First(candidate => candidate.Screen is AcademyScreen);
		if (!toggle.Screen.Shown)
		{
			toggle.Toggle.Switch();
		}
		AcademyScreen academy = (AcademyScreen)toggle.Screen;
		academy.RefreshNow();
		academy.SendMessage("OnHeroCardCb", academy.HeroCardsTable.GetComponentsInChildren<HeroDetailedCard>().First(card => card.GuiHero != null && card.GuiHero.Name == heroName));
		// The screen selects the clicked card's hero at the next frame's refresh.
		academy.RefreshNow();
		return academy;
	}

	private static TargetFleetLine PickFleet(Fleet fleet)
	{
		FleetSelectionModalWindow window = Gui.GuiService.GetWindow<FleetSelectionModalWindow>(false);
		TargetFleetLine line = window.TargetFleetLinesTable.GetChildren<TargetFleetLine>(false).First(candidate => candidate.GuiGarrison.Garrison == fleet);
		window.SendMessage("OnTargetFleetLineCb", line.gameObject);
		return line;
	}

	private static void PickSystem(ColonizedStarSystem starSystem)
	{
		SystemSelectionModalWindow window = Gui.GuiService.GetWindow<SystemSelectionModalWindow>(false);
		window.SendMessage("OnSystemSelectionLineCb", window.SystemSelectionLinesTable.GetChildren<SystemSelectionLine>(false).First(line => line.ColonizedStarSystem == starSystem).gameObject);
	}
}
