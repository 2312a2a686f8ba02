using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

/// <summary>
/// Collects every empire's resources, then runs their end-of-turn passes.
/// </summary>
public class GameClientState_Turn_End : GameClientState<GameClientState_Turn_End>
{
	private Coroutine coroutine;

	public GameClientState_Turn_End(GameClient gameClient) : base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.coroutine = Coroutine.StartCoroutine(this.RunAsync(), new EventHandler<CoroutineExceptionEventArgs>(this.Coroutine_Exception));
	}

	public override void Run()
	{
		base.Run();
		if (this.coroutine == null)
		{
			return;
		}
		this.coroutine.Run();
		if (this.coroutine.IsFinished)
		{
			this.coroutine = null;
			base.GameClient.PostStateChange(typeof(GameClientState_Turn_Ended));
		}
	}

	private IEnumerator RunAsync()
	{
		if (base.GameClient.Game == null)
		{
			yield break;
		}
		Empire[] empires = base.GameClient.Game.Empires;
		// The resources are collected before the turn-end passes spend them.
		for (int index = 0; index < empires.Length; index++)
		{
			yield return empires[index].DoPasses("GameClientState_Turn_ResourcesCollection");
		}
		for (int index = 0; index < empires.Length; index++)
		{
			yield return empires[index].DoPasses("GameClientState_Turn_End");
		}
		// The wars age by a turn, then everyone hears that the turn ended.
		IDiplomaticWarRepositoryControl diplomaticWarRepositoryControl = Services.GetService<IDiplomaticWarRepositoryService>() as IDiplomaticWarRepositoryControl;
		if (diplomaticWarRepositoryControl != null)
		{
			diplomaticWarRepositoryControl.OnClientEndTurn();
		}
		// The forced truces' tributes are paid.
		IDiplomaticTributeService diplomaticTributeService = Services.GetService<IDiplomaticTributeService>();
		if (diplomaticTributeService != null)
		{
			diplomaticTributeService.ClientEndTurn();
		}
		// The marketplace closes its turn: the prices take in what was bought and sold.
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		if (tradingManagementService != null)
		{
			tradingManagementService.ClientEndTurn();
		}
		// The hacking operations move on and the programs count down.
		IHackingService hackingService = Services.GetService<IHackingService>();
		if (hackingService != null)
		{
			hackingService.ClientEndTurn();
		}
		IMinigamesManagementService minigamesManagementService = Services.GetService<IMinigamesManagementService>();
		if (minigamesManagementService != null)
		{
			minigamesManagementService.ClientEndTurn();
		}
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventEndTurn(base.GameClient.Game.Turn));
			eventService.Notify(new EventPostEndTurn(base.GameClient.Game.Turn));
		}
	}

	// A failing pass is logged and the state still moves on, so the turn never stalls on it.
	private void Coroutine_Exception(object sender, CoroutineExceptionEventArgs e)
	{
		Game.LogError("An exception was raised when executing {0}.", new object[]
		{
			this.GetType()
		});
		Game.LogException(e.Exception);
	}
}
