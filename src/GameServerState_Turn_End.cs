/*
 * Performs the server's end-of-turn work as a coroutine that Run steps each tick. Each empire runs
 * its end-turn passes and is refreshed, one after another. Then the trading, minigames, pirates,
 * visibility and hacking services close their turn on behalf of the server player controller. The
 * coroutine waits until no orders are pending and clients have processed theirs, then locks quest
 * execution. When it finishes normally, or when Coroutine_Exception handles a failure, clients are
 * told to enter pre-resource collection and the server moves to the bailiff state.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;

public class GameServerState_Turn_End : GameServerState<GameServerState_Turn_End>
{
	private Coroutine coroutine;

	public GameServerState_Turn_End(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		// Registering Coroutine_Exception means a failure inside RunAsync still leads on to the
		// next state.
		coroutine = Coroutine.StartCoroutine(RunAsync(), new EventHandler<CoroutineExceptionEventArgs>(Coroutine_Exception));
	}

	public override void Run()
	{
		base.Run();
		if (coroutine == null)
		{
			return;
		}
		coroutine.Run();
		// Coroutine_Exception sets the field to null, so it is checked again after stepping.
		if (coroutine != null && coroutine.IsFinished)
		{
			coroutine = null;
			Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_Turn_PreResourceCollection));
			GameServer.SendMessageToClients(ref message, true);
			GameServer.PostStateChange(typeof(GameServerState_Turn_Bailiff));
		}
	}

	private IEnumerator RunAsync()
	{
		int index = 0;
		while (index < GameServer.Game.Empires.Length)
		{
			Empire empire = GameServer.Game.Empires[index];
			// Empires are handled in array order, and each is refreshed only after its passes have
			// been yielded.
			yield return empire.DoPasses("GameServerState_Turn_End");
			empire.Refresh(false);
			index++;
		}
		// The id "server" selects the server's own player controller, which is handed to each
		// service's end-turn call below.
		IPlayerControllerRepositoryControl playerControllerRepositoryControl = Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
		PlayerController serverPlayerController = playerControllerRepositoryControl.GetPlayerControllerById("server");
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		Game.AssertNotNull(tradingManagementService);
		tradingManagementService.ServerEndTurn(serverPlayerController);
		IMinigamesManagementService minigamesManager = Services.GetService<IMinigamesManagementService>();
		Game.AssertNotNull(minigamesManager);
		minigamesManager.ServerEndTurn(serverPlayerController);
		IPiratesManagementService piratesManager = Services.GetService<IPiratesManagementService>();
		Game.AssertNotNull(piratesManager);
		piratesManager.ServerEndTurn(serverPlayerController);
		IVisibilityService visibilityService = Services.GetService<IVisibilityService>();
		Game.AssertNotNull(visibilityService);
		visibilityService.ServerFlushUpdateOrder();
		// Pending visibility updates are flushed first, then sending of visibility orders is
		// switched off; no state in this group switches it back on.
		visibilityService.AllowSendOrders(false);
		IHackingService hackingService = Services.GetService<IHackingService>();
		Game.AssertNotNull(hackingService);
		yield return hackingService.ServerEndTurn(serverPlayerController);
		// Polls every 4 frames and exits only when the server has no pending orders and the
		// clients report their orders processed.
		do
		{
			yield return Coroutine.WaitForNumberOfFrames(4u);
		}
		while (GameServer.HasPendingOrders || !VerifyGameClientOrderProcessingSynchronization(false));
		IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
		Game.AssertNotNull(questManagementService);
		// Quest execution stays locked until GameServerState_Turn_Ended unlocks it.
		questManagementService.LockExecution();
	}

	/// <summary>
	/// Logs the failure and skips the rest of RunAsync. It sends the same client message and posts
	/// the same state change as a normal finish in Run. Clearing coroutine stops Run from stepping
	/// it again.
	/// </summary>
	private void Coroutine_Exception(object sender, CoroutineExceptionEventArgs e)
	{
		Game.LogError("An exception was raised when executing {0}. Skipping to next state (without waiting for orders to be processed).", new object[]
		{
			GetType()
		});
		Game.LogException(e.Exception);
		coroutine = null;
		Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_Turn_PreResourceCollection));
		GameServer.SendMessageToClients(ref message, true);
		GameServer.PostStateChange(typeof(GameServerState_Turn_Bailiff));
	}
}
