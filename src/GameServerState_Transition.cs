/*
 * Holds the server until it has no pending orders and the clients' order processing checks as
 * synchronized, then posts a change to the state type fixed in Begin. Begin must run first: it
 * sets the target and starts the coroutine, which each Run call advances one step. Once it
 * finishes, Run clears it and posts the change.
 */
using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Messaging;

/// <summary>
/// Goes to the state given when entering, once orders are settled (the next turn otherwise).
/// </summary>
public class GameServerState_Transition : GameServerState<GameServerState_Transition>
{
	private Coroutine coroutine;

	private Type nextStateType;

	public GameServerState_Transition(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.nextStateType = typeof(GameServerState_Turn_Begin);
		// Only a Type in the first parameter overrides the default; no parameters, or any other
		// first argument, keeps GameServerState_Turn_Begin.
		if (parameters != null && parameters.Length > 0 && parameters[0] is Type)
		{
			this.nextStateType = (Type)parameters[0];
		}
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
		while (base.GameServer.HasPendingOrders || !base.VerifyGameClientOrderProcessingSynchronization(false))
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
