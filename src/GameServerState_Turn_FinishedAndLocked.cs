/*
 * Locks the finished turn. The coroutine tells clients to enter their finished-and-locked state
 * and waits until they do. It then runs every empire's locked-turn passes and waits until no
 * orders are pending and clients have processed theirs. Run moves the server to elections once it
 * finishes.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;
using Cyrotor.Unity.Simulation;
using System.Collections;

public class GameServerState_Turn_FinishedAndLocked : GameServerState<GameServerState_Turn_FinishedAndLocked>
{
	private Cyrotor.Coroutine coroutine;

	public GameServerState_Turn_FinishedAndLocked(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.coroutine = Cyrotor.Coroutine.StartCoroutine(this.RunAsync(), null);
	}

	/// <summary>
	/// On leaving the state, every server encounter is cleared but only finished ground battles
	/// are, so other battles are kept. Each clear is skipped if its service is not registered.
	/// </summary>
	public override void End(bool abort)
	{
		base.End(abort);
		IServerEncounterRepositoryService serverEncounterRepositoryService = Services.GetService<IServerEncounterRepositoryService>();
		if (serverEncounterRepositoryService != null)
		{
			serverEncounterRepositoryService.ClearServerEncounters();
		}
		IServerGroundBattleRepositoryService serverGroundBattleRepositoryService = Services.GetService<IServerGroundBattleRepositoryService>();
		if (serverGroundBattleRepositoryService != null)
		{
			serverGroundBattleRepositoryService.ClearFinishedServerGroundBattles();
		}
	}

	public override void Run()
	{
		base.Run();
		this.coroutine.Run();
		if (this.coroutine.IsFinished)
		{
			base.GameServer.PostStateChange(typeof(GameServerState_Turn_Elections), new object[0]);
		}
	}

	private IEnumerator RunAsync()
	{
		Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_Turn_FinishedAndLocked));
		base.GameServer.SendMessageToClients(ref message, true);
		while (!base.VerifyGameClientStateSynchronization<GameClientState_Turn_FinishedAndLocked>())
		{
			yield return null;
		}
		int index = 0;
		while (index < base.GameServer.Game.Empires.Length)
		{
			Empire empire = base.GameServer.Game.Empires[index];
			// Passes run one empire at a time, in array order.
			yield return empire.DoPasses("GameServerState_Turn_FinishedAndLocked");
			index++;
		}
		do
		{
			// Polls every 4 frames until the server has no pending orders and clients report their
			// orders processed.
			yield return Cyrotor.Coroutine.WaitForNumberOfFrames(4u);
		}
		while (base.GameServer.HasPendingOrders || !base.VerifyGameClientOrderProcessingSynchronization(false));
		yield break;
	}
}
