using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.AI;
using Cyrotor.Unity.Messaging;

/// <summary>
/// Lets the AI start its turn once orders are settled, then opens the main phase.
/// </summary>
public class GameServerState_Turn_AI_Begin : GameServerState<GameServerState_Turn_AI_Begin>
{
	private Coroutine coroutine;

	private Type nextStateType;

	public GameServerState_Turn_AI_Begin(GameServer gameServer) : base(gameServer)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		this.nextStateType = typeof(GameServerState_Turn_Main);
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
		// The AI was locked when the last turn finished: its new turn may begin.
		IAIService aiService = Services.GetService<IAIService>();
		if (aiService != null)
		{
			aiService.UnlockAICurrentState();
		}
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
