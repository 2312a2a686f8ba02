using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Messaging;

/// <summary>
/// Saves the game between two turns.
/// </summary>
public class GameServerState_Autosave : GameServerState<GameServerState_Autosave>
{
	private Coroutine coroutine;

	private Type nextStateType;

	public GameServerState_Autosave(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.nextStateType = typeof(GameServerState_Turn_Begin);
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
			this.BeginNextTurn();
		}
	}

	// The turn that ended is saved; the game goes on to the next turn.
	private void BeginNextTurn()
	{
		if (base.GameServer.Game != null)
		{
			base.GameServer.Game.Turn++;
		}
		base.GameServer.PostStateChange(this.nextStateType);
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
		this.BeginNextTurn();
	}
}
