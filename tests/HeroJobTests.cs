using System;
using System.Collections.Generic;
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
			GuiNotification offer = Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications().Find(candidate => candidate is NotificationHeroRecruitment && ((NotificationHeroRecruitment)candidate).Choice.GaugeIndex == 0);
			Gui.GuiNotificationService.ShowGuiNotification(offer);
			HeroRecruitmentNotificationWindow window = (HeroRecruitmentNotificationWindow)offer.NotificationWindow;
			// The shown window lists its cards at the next frame's update.
			window.RefreshNow();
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
		actions[1] = () => QuestJobTests.Harness.Post(new OrderRecruitHero(0, "HeroPilotAurora", 0));
		actions[2] = () =>
		{
			hero = Gui.PlayerEmpire.GetAgency<DepartmentOfEducation>().ActiveHeroes[0];
			HeroInspectionModalWindow window = Gui.GuiService.GetWindow<HeroInspectionModalWindow>(true);
			window.Bind(hero);
			Gui.GuiService.ShowWindow(window, false);
			window.SwitchHubMode(HeroInspectionModalWindow.HeroHubMode.SkillTree, true);
			SkillTreeEditionPanel panel = window.SkillTreeEditionPanel;
			panel.SendMessage("OnSkillCb", panel.GuiHeroSkills.Find(skill => skill.HeroSkillDefinition.Name == "HeroSkillQuickLearner"));
		};
		string log = QuestJobTests.Harness.Run(actions, 4);
		Assert.True(hero != null, log);
		Assert.Equal(1, hero.SpentSkillPoints);
		Assert.Equal(0, hero.GetSkillLevel(Databases.GetDatabase<HeroSkillDefinition>(false).GetValue("HeroSkillQuickLearner")));
		// The pilot's 40 experience a turn, and the skill's 20.
		Assert.Equal(60f, hero.GetPropertyValue(SimulationProperties.Hero.ExperiencePerTurn));
	}
}
