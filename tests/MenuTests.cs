using System.Reflection;
using Cyrotor.Unity.Gui;
using Xunit;

// The confirmations, the in-game menu and the main menu, played from the start through the windows the game shows.
[Collection("Start")]
public class MenuTests
{
	// The academy's sell button asks its question in the message box: Cancel keeps the hero, Ok sells it.
	[Fact]
	public void AHeroSoldFromTheAcademyScreenIsSoldOnOkAndNotOnCancel()
	{
		System.Collections.Generic.List<int> heroes = new System.Collections.Generic.List<int>();
		EconomyJobTests.Play(5, (turn, empire) =>
		{
			heroes.Add(empire.GetAgency<DepartmentOfEducation>().ActiveHeroes.Count);
			if (turn == 1)
			{
				EconomyJobTests.PostAsThePlayer(new OrderRecruitHero(empire.Index, "HeroPilotAurora", 0));
			}
			else if (turn == 2 || turn == 3)
			{
				ControlBannerToggle toggle = System.Linq.Enumerable.First(Gui.GuiService.GetWindow<GameOverlayWindow>(false).ControlBanner.Toggles, candidate => candidate.Screen is AcademyScreen);
				toggle.Toggle.Switch();
				Assert.True(toggle.Screen.Shown);
				MenuTests.Click(toggle.Screen, "OnSellCb");
				MessageBoxNonBlockingWindow box = Gui.GuiService.GetWindow<MessageBoxNonBlockingWindow>(false);
				Assert.True(box.Shown);
				MenuTests.Click(box, (turn == 2) ? "OnCancelCb" : "OnValidateCb");
				Assert.False(box.Shown);
				toggle.Toggle.Switch();
			}
		});
		// The heroes at each turn: none until recruited, kept on Cancel, sold on Ok.
		Assert.Equal(new int[] { 0, 1, 1, 0 }, heroes.GetRange(heroes.Count - 4, 4).ToArray());
	}

	private static void Click(object window, string handler)
	{
		window.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, new object[] { });
	}
}
