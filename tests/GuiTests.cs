using System;
using System.IO;
using Xunit;

[Collection("Start")]
public class GuiTests
{
	[Fact]
	public void AfterTheStartAScreenOpensAndClosesThroughTheGuiServiceForThePlayersEmpire()
	{
		string log = GuiTests.Start();
		Assert.True(Gui.GuiGameWindowService.GameReady, log);
		Assert.Equal("Empire#0", Gui.PlayerEmpire.Name.ToString());
		EconomyScreen screen = Gui.GuiService.GetWindow<EconomyScreen>(true);
		Gui.GuiService.ShowWindow(screen);
		Assert.True(screen.Shown);
		Assert.True(Gui.GuiGameWindowService.IsAnyScreenVisible);
		Gui.GuiService.HideWindow(screen);
		Assert.False(Gui.GuiGameWindowService.IsAnyScreenVisible);
	}

	[Fact]
	public void AnUnlockedTechnologyIsListedInThePlayersNotifications()
	{
		GuiTests.Start();
		TechnologyDefinition technology = Cyrotor.Unity.Framework.Databases.GetDatabase<TechnologyDefinition>(true).GetValue("TechnologyEngines");
		Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Event.IEventService>().Notify(new EventTechnologyUnlocked(Gui.PlayerEmpire, technology));
		GuiNotification notification = Gui.GuiNotificationService.GetPlayerEmpireGuiNotifications().Find(candidate => candidate is NotificationTechnologyUnlocked);
		Assert.NotNull(notification);
		Assert.IsType<InformationNotificationWindow>(notification.NotificationWindow);
	}

	[Fact]
	public void AGuiOptionAndAGameplayOptionChangedAreStillSetAtTheNextStart()
	{
		string userDirectory = Path.Combine(Path.GetTempPath(), "GuiTests" + Guid.NewGuid().ToString("N"));
		GameApplication.UserDirectory = userDirectory;
		try
		{
			GuiTests.Start();
			Cyrotor.Unity.Framework.Services.GetService<IGuiOptionsService>().ExpandFleetPanels = true;
			Cyrotor.Unity.Framework.Services.GetService<IGameplayOptionsService>().EnableColonizationCutscenes = false;
			Cyrotor.Unity.Framework.Application.Quit();
			Cyrotor.Unity.Framework.Application.Registry.Remove("UserOptions/ExpandFleetPanels");
			Cyrotor.Unity.Framework.Application.Registry.Remove("UserOptions/EnableColonizationCutscenes");
			GuiTests.Start();
			Assert.True(Cyrotor.Unity.Framework.Services.GetService<IGuiOptionsService>().ExpandFleetPanels);
			Assert.False(Cyrotor.Unity.Framework.Services.GetService<IGameplayOptionsService>().EnableColonizationCutscenes);
		}
		finally
		{
			Cyrotor.Unity.Framework.Application.Registry.Remove("UserOptions/ExpandFleetPanels");
			Cyrotor.Unity.Framework.Application.Registry.Remove("UserOptions/EnableColonizationCutscenes");
			GameApplication.UserDirectory = null;
			Directory.Delete(userDirectory, true);
		}
	}

	[Fact]
	public void WithTheLightingOptionOnAControlBannerToggleLightsItsScreensKeyAndWithItOffNothingIsSent()
	{
		GuiTests.Start();
		IGuiOptionsService guiOptionsService = Cyrotor.Unity.Framework.Services.GetService<IGuiOptionsService>();
		ControlBannerToggle toggle = Gui.GuiService.GetWindow<GameOverlayWindow>(false).ControlBanner.Toggles[2];
		Assert.IsType<EconomyScreen>(toggle.Screen);
		Corale.Colore.Core.Keyboard keyboard = Corale.Colore.Core.Chroma.Instance.Keyboard;
		try
		{
			guiOptionsService.EnableRazerChroma = true;
			keyboard.Clear();
			toggle.Toggle.Switch();
			Assert.True(toggle.Screen.Shown);
			Assert.Equal(255, keyboard[Corale.Colore.Razer.Keyboard.Key.F3].Green);
			toggle.Toggle.Switch();
			guiOptionsService.EnableRazerChroma = false;
			keyboard.Clear();
			toggle.Toggle.Switch();
			Assert.True(toggle.Screen.Shown);
			Assert.False(keyboard.IsSet(Corale.Colore.Razer.Keyboard.Key.F3));
		}
		finally
		{
			Cyrotor.Unity.Framework.Application.Registry.Remove("UserOptions/EnableRazerChroma");
			Gui.GuiService.HideWindow(toggle.Screen);
		}
	}

	[Fact]
	public void TheEndTurnWindowsButtonAsksToEndTheTurn()
	{
		GuiTests.Start();
		EndTurnWindow window = Gui.GuiService.GetWindow<EndTurnWindow>(false);
		Assert.True(window.Shown);
		IEndTurnService endTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
		bool requested = false;
		EventHandler onRequested = (sender, e) => requested = true;
		endTurnService.EndTurnRequested += onRequested;
		try
		{
			window.SendMessage("OnEndTurnCb");
		}
		finally
		{
			endTurnService.EndTurnRequested -= onRequested;
		}
		Assert.True(requested);
	}

	private static string Start()
	{
		TextWriter output = Console.Out;
		StringWriter log = new StringWriter();
		try
		{
			Console.SetOut(log);
			// The game's data is read afresh, not left over from the other tests' tables.
			Cyrotor.Unity.Framework.Databases.Clear();
			Program.Main(new string[] { "-empires", "2", "-turns", "1", "-frames", "5000" });
		}
		finally
		{
			Console.SetOut(output);
		}
		return log.ToString();
	}
}
