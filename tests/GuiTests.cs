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

	private static string Start()
	{
		TextWriter output = Console.Out;
		StringWriter log = new StringWriter();
		try
		{
			Console.SetOut(log);
			Program.Main(new string[] { "-empires", "2", "-turns", "1", "-frames", "5000" });
		}
		finally
		{
			Console.SetOut(output);
		}
		return log.ToString();
	}
}
