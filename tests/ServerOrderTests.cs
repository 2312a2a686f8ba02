using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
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
		string log = ServerOrderTests.Play(client =>
		{
			tickets.Add(HackingJobTests.Post(new OrderAddDiplomaticPressure(0, 1, 5f)));
			tickets.Add(HackingJobTests.Post(new OrderAddDiplomaticPressure(0, 7, 5f)));
		}, () => tickets.Count == 2 && tickets.TrueForAll(ticket => ticket.IsRaised));

		Assert.True(tickets.Count == 2 && tickets.TrueForAll(ticket => ticket.IsRaised), log);
		Assert.Equal(PostOrderResponse.Processed, tickets[0].PostOrderResponse);
		Assert.Equal(PostOrderResponse.PreprocessError, tickets[1].PostOrderResponse);
		Assert.Contains("preprocessor failed: Invalid SecondEmpireIndex", log);
		Game game = Game.GetGame();
		Assert.Equal(5f, game.Empires[0].GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticEmpireSimulationObject(1).SimulationObject.GetPropertyBaseValue("PressureValue"));
		Assert.Equal(-5f, game.Empires[1].GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticEmpireSimulationObject(0).SimulationObject.GetPropertyBaseValue("PressureValue"));
	}

	// A processor that throws is logged and acknowledged, so the server takes up the next order.
	[Fact]
	public void AnOrderWhoseProcessingThrowsDoesNotHoldBackTheNextOrder()
	{
		Ticket next = null;
		string log = ServerOrderTests.Play(client =>
		{
			FieldInfo field = typeof(GameInterface).GetField("orderProcessorInfoByType", BindingFlags.Instance | BindingFlags.NonPublic);
			IDictionary processors = (IDictionary)field.GetValue(client);
			processors[typeof(OrderAddDiplomaticPressure)] = new OrderProcessorInfo(new FailingOwner(), typeof(OrderAddDiplomaticPressure), "Failing");
			HackingJobTests.Post(new OrderAddDiplomaticPressure(0, 1, 5f));
			next = HackingJobTests.Post(new OrderAddDiplomaticPressure(0, 7, 5f));
		}, () => next != null && next.IsRaised);

		Assert.True(next != null && next.IsRaised, log);
		Assert.Contains("The order processing has raised an exception", log);
	}

	// Starts a new game as the player does and runs its frames until done; act runs when the client
	// first enters a turn's main phase. Returns what the game logged.
	private static string Play(Action<GameClient> act, Func<bool> done)
	{
		TextWriter output = Console.Out;
		TextWriter error = Console.Error;
		StringWriter log = new StringWriter();
		GameClient client = null;
		bool acted = false;
		try
		{
			Console.SetOut(log);
			Console.SetError(log);
			// The game's data is read afresh, not left over from the other tests' tables.
			Databases.Clear();
			EngineLoop loop = EconomyJobTests.StartTheGame("ServerOrderTests", 2);
			while (loop.FrameCount < 5000 && !done())
			{
				loop.RunFrame();
				ISessionService sessionService = Services.GetService<ISessionService>();
				if (client == null && sessionService != null && sessionService.Session != null && sessionService.Session.GameClient != null)
				{
					client = (GameClient)sessionService.Session.GameClient;
					client.StateChange += (sender, e) =>
					{
						if (!acted && e.Action == FiniteStateChangeAction.EnterState && e.State is GameClientState_Turn_Main)
						{
							acted = true;
							act(client);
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
		return log.ToString();
	}

	private class FailingOwner
	{
		private IEnumerator FailingProcessor(OrderAddDiplomaticPressure order)
		{
			throw new InvalidOperationException("The processor fails.");
		}
	}
}
