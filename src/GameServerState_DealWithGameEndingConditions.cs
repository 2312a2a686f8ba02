/*
 * Sends every client a state change to GameClientState_DealWithGameEndingConditions, then checks
 * on each tick until all connected clients report GameClientState_DealtWithGameEndingConditions.
 * Run then posts the change to Autosave, and the exception handler does the same after logging.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Messaging;

/// <summary>
/// Has the clients deal with the end of the game and waits until they have.
/// </summary>
public class GameServerState_DealWithGameEndingConditions : GameServerState<GameServerState_DealWithGameEndingConditions>
{
	private Coroutine coroutine;

	private Type nextStateType;

	public GameServerState_DealWithGameEndingConditions(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.nextStateType = typeof(GameServerState_Autosave);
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
			base.GameServer.PostStateChange(this.nextStateType);
		}
	}

	private IEnumerator RunAsync()
	{
		Message message = new GameServerPostStateChangeMessage(typeof(GameClientState_DealWithGameEndingConditions));
		base.GameServer.SendMessageToClients(ref message, true);
		// The state awaited is the one clients report after dealing with the game's end, not the
		// state requested above; with no connected clients the check passes at once.
		while (!base.VerifyGameClientStateSynchronization<GameClientState_DealtWithGameEndingConditions>())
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
