using System;
using System.Collections.Generic;
using System.IO;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Session;
using UnityEngine;
using Xunit;

[Collection("Start")]
public class ServerOrderTests
{
	// Posted by the human player at the first turn's main phase, the order goes through the server's
	// own preprocessor and the client's processor; an unknown empire is refused by the preprocessor.
	[Fact]
	public void TheServerProcessesADiplomaticPressureOrderAndRefusesAnUnknownEmpire()
	{
		List<Ticket> tickets = new List<Ticket>();
		GameClient client = null;
		TextWriter output = Console.Out;
		TextWriter error = Console.Error;
		StringWriter log = new StringWriter();
		try
		{
			Console.SetOut(log);
			Console.SetError(log);
			GameApplication.CommandLineArguments = new GameApplication.CommandLine(new string[] { "-empires", "2", "-turns", "2" });
			UnityEngine.Application.streamingAssetsPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Data");
			UnityEngine.Application.isPlaying = true;
			GameObject gameObject = new GameObject("ServerOrderTests");
			EngineLoop loop = new EngineLoop(1f / 30f);
			loop.AddRoot(gameObject);
			gameObject.AddComponent<GameApplication>();
			loop.AwakeNewBehaviours();
			while (loop.FrameCount < 5000 && !(tickets.Count == 2 && tickets.TrueForAll(ticket => ticket.IsRaised)))
			{
				loop.RunFrame();
				ISessionService sessionService = Services.GetService<ISessionService>();
				if (client == null && sessionService != null && sessionService.Session != null && sessionService.Session.GameClient != null)
				{
					client = (GameClient)sessionService.Session.GameClient;
					client.StateChange += (sender, e) =>
					{
						if (tickets.Count == 0 && e.Action == FiniteStateChangeAction.EnterState && e.State is GameClientState_Turn_Main)
						{
							PlayerController player = Services.GetService<IPlayerControllerRepositoryService>().ActivePlayerController;
							Ticket ticket;
							player.PostOrder(new OrderAddDiplomaticPressure(0, 1, 5f), out ticket, null);
							tickets.Add(ticket);
							player.PostOrder(new OrderAddDiplomaticPressure(0, 7, 5f), out ticket, null);
							tickets.Add(ticket);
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
		Assert.True(tickets.Count == 2 && tickets.TrueForAll(ticket => ticket.IsRaised), log.ToString());
		Assert.Equal(PostOrderResponse.Processed, tickets[0].PostOrderResponse);
		Assert.Equal(PostOrderResponse.PreprocessError, tickets[1].PostOrderResponse);
		Assert.Contains("preprocessor failed: Invalid SecondEmpireIndex", log.ToString());
		Game game = client.Game;
		Assert.Equal(5f, game.Empires[0].GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticEmpireSimulationObject(1).SimulationObject.GetPropertyBaseValue("PressureValue"));
		Assert.Equal(-5f, game.Empires[1].GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticEmpireSimulationObject(0).SimulationObject.GetPropertyBaseValue("PressureValue"));
	}
}
