/*
 * Carries out the server's after-turn bookkeeping once the clients reach their turn-ended state.
 * The coroutine unlocks quest execution, refreshes outpost state and lets trading and pirates
 * react to the ended turn. It then runs each empire's ended-turn passes, distributes academy
 * heroes and flushes visibility updates. Between these groups it waits until no orders are pending
 * and clients have processed theirs. Run moves the server to the game-ending check when the
 * coroutine finishes, and Coroutine_Exception does the same directly after logging a failure.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;

public class GameServerState_Turn_Ended : GameServerState<GameServerState_Turn_Ended>
{
	private Coroutine coroutine;

	public GameServerState_Turn_Ended(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		// The server's encounters are cleared before any step of the coroutine runs.
		GameServer.ClearServerEncounters();
		coroutine = Coroutine.StartCoroutine(RunAsync(), new EventHandler<CoroutineExceptionEventArgs>(Coroutine_Exception));
	}

	public override void Run()
	{
		base.Run();
		coroutine.Run();
		if (coroutine.IsFinished)
		{
			GameServer.PostStateChange(typeof(GameServerState_CheckForGameEndingConditions));
		}
	}

	private IEnumerator RunAsync()
	{
		// Nothing else runs until VerifyGameClientStateSynchronization accepts
		// GameClientState_Turn_Ended.
		while (!VerifyGameClientStateSynchronization<GameClientState_Turn_Ended>())
		{
			yield return null;
		}
		IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
		Game.AssertNotNull(questManagementService);
		// Undoes the quest lock set at the end of GameServerState_Turn_End; yielding the result
		// waits on it before continuing.
		yield return questManagementService.UnlockExecution();
		// This is the first of three identical waits. Each polls every 4 frames until the server
		// has no pending orders and clients report their orders processed, so orders raised by the
		// steps before it are settled before the next group runs.
		do
		{
			yield return Coroutine.WaitForNumberOfFrames(4u);
		}
		while (GameServer.HasPendingOrders || !VerifyGameClientOrderProcessingSynchronization(false));
		IPlayerControllerRepositoryControl playerControllerRepositoryControl = Services.GetService<IPlayerControllerRepositoryService>() as IPlayerControllerRepositoryControl;
		PlayerController serverPlayerController = playerControllerRepositoryControl.GetPlayerControllerById("server");
		IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
		((IColonizedStarSystemRepositoryControl)colonizedStarSystemRepositoryService).ServerRefreshOutpostsState();
		ITradingManagementService tradingManagementService = Services.GetService<ITradingManagementService>();
		Game.AssertNotNull(tradingManagementService);
		tradingManagementService.ServerTurnEnded(serverPlayerController);
		IPiratesManagementService piratesManager = Services.GetService<IPiratesManagementService>();
		Game.AssertNotNull(piratesManager);
		piratesManager.ServerTurnEnded(serverPlayerController);
		do
		{
			yield return Coroutine.WaitForNumberOfFrames(4u);
		}
		while (GameServer.HasPendingOrders || !VerifyGameClientOrderProcessingSynchronization(false));
		int index = 0;
		while (index < GameServer.Game.Empires.Length)
		{
			Empire empire = GameServer.Game.Empires[index];
			// Unlike GameServerState_Turn_End, empires are not refreshed after these passes.
			yield return empire.DoPasses("GameServerState_Turn_Ended");
			index++;
		}
		GameServer.Game.Academy.ServerDistributeHeroes();
		IVisibilityService visibilityService = Services.GetService<IVisibilityService>();
		Game.AssertNotNull(visibilityService);
		visibilityService.ServerFlushUpdateOrder();
		do
		{
			yield return Coroutine.WaitForNumberOfFrames(4u);
		}
		while (GameServer.HasPendingOrders || !VerifyGameClientOrderProcessingSynchronization(false));
		yield break;
	}

	private void Coroutine_Exception(object sender, CoroutineExceptionEventArgs e)
	{
		Game.LogError("An exception was raised when executing {0}. Skipping to next state (without waiting for orders to be processed).", new object[]
		{
			GetType()
		});
		Game.LogException(e.Exception);
		// No client message is sent here; the server goes straight to the game-ending check.
		GameServer.PostStateChange(typeof(GameServerState_CheckForGameEndingConditions));
	}
}
