using System;
using System.Collections;
using System.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Xunit;

// Heroes with the game's own data, after the game's start has played its turns.
[Collection("Start")]
public class HeroJobTests
{
	[Fact]
	public void AFilledGaugeOffersItsHeroesWhoAreRecruitedAssignedToAFleetAndLevelUp()
	{
		string log = HeroJobTests.Start();
		Empire empire = Gui.PlayerEmpire;
		DepartmentOfEducation education = empire.GetAgency<DepartmentOfEducation>();
		// Each turn's begin filled the gauges by 20 of their 40 points; the played turns' offers left with the game.
		HeroUnlockGauge gauge = education.HeroUnlockGauges[0];
		Assert.True(gauge.Points == 20f, log);
		HeroJobTests.Post(empire, new OrderAddHeroUnlockGaugeClassPoints(empire.Index, gauge.ResourceName, 20f));
		Assert.Equal(0f, gauge.Points);
		NotificationHeroRecruitment offer = Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications().Find(candidate => candidate is NotificationHeroRecruitment) as NotificationHeroRecruitment;
		Assert.NotNull(offer);
		Assert.Equal(new string[] { "HeroPilotAurora", "HeroPilotVesper" }, Array.ConvertAll(offer.Choice.HeroDefinitionReferences, name => name.ToString()));
		Assert.False(empire.PreprocessOrder(new OrderRecruitHero(empire.Index, "HeroPilotAurora", education.HeroUnlockGauges.Length)));
		HeroJobTests.Post(empire, new OrderRecruitHero(empire.Index, "HeroPilotAurora", 0));
		HeroJobTests.Post(empire, new OrderRecruitHero(empire.Index, "HeroPilotVesper", 0));
		Assert.Equal(2, education.ActiveHeroes.Count);
		Assert.True(offer.ChoiceHasBeenProcessed);
		Hero hero = education.ActiveHeroes[0];
		Fleet fleet = empire.GetAgency<DepartmentOfDefense>().Fleets[0];
		HeroJobTests.Post(empire, new OrderAssignHero(empire.Index, hero, fleet));
		Assert.Same(hero, fleet.AssignedHero);
		// 40 experience a turn against 100 for the second level.
		HeroJobTests.Run(empire.DoPasses("GameClientState_Turn_End"));
		HeroJobTests.Run(empire.DoPasses("GameClientState_Turn_End"));
		Assert.Equal(1, hero.Level);
		HeroJobTests.Run(empire.DoPasses("GameClientState_Turn_End"));
		Assert.Equal(2, hero.Level);
		Assert.Equal(200f, hero.NextLevelRequestedExperience);
	}

	private static void Post(Empire empire, Cyrotor.Unity.Game.Order order)
	{
		Assert.True(empire.PreprocessOrder(order));
		HeroJobTests.Run(empire.ProcessOrder(order));
	}

	private static void Run(IEnumerator steps)
	{
		while (steps.MoveNext())
		{
			IEnumerator inner = steps.Current as IEnumerator;
			if (inner != null)
			{
				HeroJobTests.Run(inner);
			}
		}
	}

	private static string Start()
	{
		TextWriter output = Console.Out;
		StringWriter log = new StringWriter();
		try
		{
			Console.SetOut(log);
			Program.Main(new string[] { "-empires", "2", "-turns", "3", "-frames", "5000" });
		}
		finally
		{
			Console.SetOut(output);
		}
		return log.ToString();
	}
}
