using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Gui;
using Xunit;

// The senate screen and its governments, played from the start through the game's windows.
[Collection("Start")]
public class SenateTests
{
	[Fact]
	public void TheSenateScreensSupportHistoryStartsAnewWithEachElectionCycle()
	{
		List<int> records = new List<int>();
		EconomyJobTests.Play(12, (turn, empire) =>
		{
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
			}
			else if (turn >= 9)
			{
				SenateScreen screen = SenateTests.SwitchSenateScreen();
				screen.SupportHistorySidePanel.RefreshNow();
				records.Add(screen.SupportHistorySidePanel.Senate.PoliticalSupportHistory.Records.Count);
				SenateTests.SwitchSenateScreen();
			}
		});

		// Ten turns between elections: the eleventh record begins the next cycle's history.
		Assert.Equal(new[] { 9, 10, 1 }, records);
	}

	[Fact]
	public void AGovernmentsEffectsAreTheEmpiresWhileItRulesAndItsAnarchyIsNotified()
	{
		List<string> governments = new List<string>();
		List<string> effectLines = new List<string>();
		List<float> manpower = new List<float>();
		List<bool> dictatorshipTags = new List<bool>();
		List<bool> anarchyNotified = new List<bool>();
		bool changed = false;
		EconomyJobTests.Play(6, (turn, empire) =>
		{
			Senate senate = empire.GetAgency<DepartmentOfDomesticAffairs>().Senate;
			governments.Add(senate.Government.Definition.Name.ToString());
			manpower.Add(empire.GetPropertyValue("NetEmpireManpower"));
			dictatorshipTags.Add(senate.GetTags().Contains(Senate.ReadOnlyGovernmentDictatorshipCommon));
			anarchyNotified.Add(Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications().Any(notification => notification is NotificationAnarchyStarted));
			AgeTransform linesTable = SenateTests.SwitchSenateScreen().GovernmentTypeSidePanel.PanelFeatureEffects.EffectMapper.EffectLinesTable;
			effectLines.Add(string.Join(" | ", linesTable.GetChildren<AgePrimitiveLabel>(false).Select(line => line.Text)));
			SenateTests.SwitchSenateScreen();
			if (turn == 0)
			{
				EconomyJobTests.SuperColonize(empire);
				EconomyJobTests.ResearchFromTheTechnologyScreen("TechnologyDefinitionEmpireDevelopment6");
			}
			else if (!changed && empire.GetAgency<DepartmentOfDomesticAffairs>().GovernmentGameplayUnlocked)
			{
				SenateTests.ChangeGovernmentFromTheSenateScreen("GovernmentDictatorship");
				changed = true;
			}
		});

		Assert.Equal(new[] { "GovernmentRepublic", "GovernmentRepublic", "GovernmentRepublic", "GovernmentAnarchy", "GovernmentDictatorship", "GovernmentDictatorship" }, governments);
		// The home system's 10 manpower, and 10 more under the dictatorship.
		Assert.Equal(new[] { 0f, 10f, 10f, 10f, 20f, 20f }, manpower);
		Assert.Equal(new[] { false, false, false, false, true, true }, dictatorshipTags);
		Assert.Equal(new[] { false, false, false, true, false, false }, anarchyNotified);
		// The senate screen's government panel shows the ruling government's effect, a line each.
		Assert.Equal(new[] { "+5 [prestigeColored]", "+5 [prestigeColored]", "+5 [prestigeColored]", "-5 [prestigeColored]", "+10 [manPower]", "+10 [manPower]" }, effectLines);
	}

	// The user switches the senate screen on or off by its toggle on the control banner.
	private static SenateScreen SwitchSenateScreen()
	{
		ControlBannerToggle toggle = Gui.GuiService.GetWindow<GameOverlayWindow>(false).ControlBanner.Toggles.First(candidate => candidate.Screen is SenateScreen);
		toggle.Toggle.Switch();
		return (SenateScreen)toggle.Screen;
	}

	// The senate screen's government panel opens the government window, where the user picks a card and validates.
	private static void ChangeGovernmentFromTheSenateScreen(string governmentName)
	{
		SenateTests.SwitchSenateScreen().GovernmentTypeSidePanel.SendMessage("OnChangeGovernmentCb", null);
		GovernmentModalWindow window = Gui.GuiService.GetWindow<GovernmentModalWindow>(false);
		window.AvailableGovernmentsTable.GetComponentsInChildren<GovernmentItem>().First(item => item.GuiGovernment.Name == governmentName).SendMessage("OnClickCb", null);
		Assert.True(window.ValidateButton.Enable);
		window.gameObject.SendMessage("OnValidateCb", null);
		SenateTests.SwitchSenateScreen();
	}
}
