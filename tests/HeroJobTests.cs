using System;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using Xunit;

// Heroes with the game's own data, played from the start (the harness of QuestJobTests).
[Collection("Start")]
public class HeroJobTests
{
	[Fact]
	public void AFilledGaugeOffersItsHeroesWhoAreRecruitedAssignedToAFleetAndLevelUp()
	{
		NotificationHeroRecruitment offer = null;
		Dictionary<int, Action> actions = new Dictionary<int, Action>();
		// Each turn's begin fills the gauges by 20 of their 40 points: full at the second.
		actions[1] = () =>
		{
			offer = Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications().Find(candidate => candidate is NotificationHeroRecruitment) as NotificationHeroRecruitment;
			QuestJobTests.Harness.Post(new OrderRecruitHero(0, "HeroPilotAurora", 0));
			QuestJobTests.Harness.Post(new OrderRecruitHero(0, "HeroPilotVesper", 0));
		};
		actions[2] = () => QuestJobTests.Harness.Post(new OrderAssignHero(0, Gui.PlayerEmpire.GetAgency<DepartmentOfEducation>().ActiveHeroes[0], Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>().Fleets[0]));
		string log = QuestJobTests.Harness.Run(actions, 4);
		Assert.True(offer != null, log);
		Assert.Equal(new string[] { "HeroPilotAurora", "HeroPilotVesper" }, Array.ConvertAll(offer.Choice.HeroDefinitionReferences, name => name.ToString()));
		Assert.True(offer.ChoiceHasBeenProcessed);
		DepartmentOfEducation education = Gui.PlayerEmpire.GetAgency<DepartmentOfEducation>();
		Assert.Equal(2, education.ActiveHeroes.Count);
		Hero hero = education.ActiveHeroes[0];
		Assert.Same(hero, Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>().Fleets[0].AssignedHero);
		// 40 experience at the ends of turns 1, 2 and 3 against 100 for the second level.
		Assert.Equal(2, hero.Level);
		Assert.Equal(200f, hero.NextLevelRequestedExperience);
		Assert.False(Gui.PlayerEmpire.PreprocessOrder(new OrderRecruitHero(0, "HeroPilotAurora", education.HeroUnlockGauges.Length)));
	}
}
