/*
 * Runs the server side of the elections phase. Begin starts a coroutine that tells clients to
 * enter their elections state, then waits until they reach the finished-elections state and have
 * processed their orders. Run steps the coroutine each tick and moves the server to the turn-end
 * state once it finishes.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Messaging;

public class GameServerState_Turn_Elections : GameServerState
{
	private Coroutine coroutine;

	public GameServerState_Turn_Elections(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		coroutine = Coroutine.StartCoroutine(RunAsync(), null);
	}

	public override void Run()
	{
		base.Run();
		if (coroutine != null)
		{
			coroutine.Run();
			if (coroutine.IsFinished)
			{
				// Clearing the field makes later Run calls skip the block, so the state change is
				// posted once.
				coroutine = null;
				GameServer.PostStateChange(typeof(GameServerState_Turn_End));
			}
		}
	}

	private IEnumerator RunAsync()
	{
		Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_Turn_Elections));
		GameServer.SendMessageToClients(ref message, true);
		while (!VerifyGameClientStateSynchronization<GameClientState_Turn_ElectionsFinished>())
		{
			yield return null;
		}
		while (!VerifyGameClientOrderProcessingSynchronization(false))
		{
			yield return null;
		}
	}
}
