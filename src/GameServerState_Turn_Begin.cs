using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;

/// <summary>
/// Runs the empires' turn-begin passes, then has the clients begin the turn and waits for their main phase.
/// </summary>
public class GameServerState_Turn_Begin : GameServerState<GameServerState_Turn_Begin>
{
	private Coroutine coroutine;

	private Type nextStateType;

	public GameServerState_Turn_Begin(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		// The visibility updates, held back since the last turn ended, go out again.
		IVisibilityService visibilityService = Services.GetService<IVisibilityService>();
		if (visibilityService != null)
		{
			visibilityService.AllowSendOrders(true);
		}
		this.nextStateType = typeof(GameServerState_Turn_AI_Begin);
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
		// A failed coroutine has already moved the state on (Coroutine_Exception).
		if (this.coroutine != null && this.coroutine.IsFinished)
		{
			this.coroutine = null;
			base.GameServer.PostStateChange(this.nextStateType);
		}
	}

	private IEnumerator RunAsync()
	{
		// Each turn begins with the clients' synchronization state refreshed.
		base.GameServer.RefreshSynchronizationState();
		// The visibility orders held back since the last turn's end go out again.
		IVisibilityService visibilityService = Services.GetService<IVisibilityService>();
		if (visibilityService != null)
		{
			visibilityService.AllowSendOrders(true);
		}
		// Truce proposals left unanswered too long are refused first.
		IDiplomaticWarRepositoryControl diplomaticWarRepositoryControl = Services.GetService<IDiplomaticWarRepositoryService>() as IDiplomaticWarRepositoryControl;
		if (diplomaticWarRepositoryControl != null)
		{
			diplomaticWarRepositoryControl.OnServerBeginTurn();
		}
		if (base.GameServer.Game != null)
		{
			Empire[] empires = base.GameServer.Game.Empires;
			for (int index = 0; index < empires.Length; index++)
			{
				yield return empires[index].DoPasses("GameServerState_Turn_Begin");
			}
			// The hacking programs begin their turn, and the minors and pirates start theirs.
			IPlayerControllerRepositoryControl playerControllerRepositoryControl = Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
			IHackingService hackingService = Services.GetService<IHackingService>();
			if (hackingService != null && playerControllerRepositoryControl != null)
			{
				hackingService.ServerBeginTurn(playerControllerRepositoryControl.GetPlayerControllerById("server"));
			}
		}
		while (base.GameServer.HasPendingOrders || !base.VerifyGameClientOrderProcessingSynchronization(false))
		{
			yield return null;
		}
		Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_Turn_Begin));
		base.GameServer.SendMessageToClients(ref message, true);
		while (!base.VerifyGameClientStateSynchronization<GameClientState_Turn_Main>())
		{
			yield return null;
		}
	}

	// On failure the state still moves on, so the turn loop never stalls.
	private void Coroutine_Exception(object sender, CoroutineExceptionEventArgs e)
	{
		Game.LogError("An exception was raised when executing {0}. Skipping to next state.", new object[]
		{
			this.GetType()
		});
		Game.LogException(e.Exception);
		this.coroutine = null;
		base.GameServer.PostStateChange(this.nextStateType);
	}
}
