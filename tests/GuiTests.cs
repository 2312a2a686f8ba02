using System;
using System.IO;
using Xunit;

[Collection("Start")]
public class GuiTests
{
	[Fact]
	public void AfterTheStartAScreenOpensAndClosesThroughTheGuiServiceForThePlayersEmpire()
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
		Assert.True(Gui.GuiGameWindowService.GameReady, log.ToString());
		Assert.Equal("Empire#0", Gui.PlayerEmpire.Name.ToString());
		EconomyScreen screen = Gui.GuiService.GetWindow<EconomyScreen>(true);
		Gui.GuiService.ShowWindow(screen);
		Assert.True(screen.Shown);
		Assert.True(Gui.GuiGameWindowService.IsAnyScreenVisible);
		Gui.GuiService.HideWindow(screen);
		Assert.False(Gui.GuiGameWindowService.IsAnyScreenVisible);
	}
}
