using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

/// <summary>
/// Deals with the game-ending conditions the server found.
/// </summary>
public class GameClientState_DealWithGameEndingConditions : GameClientState<GameClientState_DealWithGameEndingConditions>
{
	private Coroutine coroutine;

	public GameClientState_DealWithGameEndingConditions(GameClient gameClient) : base(gameClient)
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
			base.GameClient.PostStateChange(typeof(GameClientState_DealtWithGameEndingConditions));
		}
	}

	/// <summary>
	/// Once an empire has won, the game has ended: its listeners are told, and the victory service
	/// lets no turn end after it.
	/// </summary>
	private IEnumerator RunAsync()
	{
		IVictoryManagementService victoryManagementService = Services.GetService<IVictoryManagementService>();
		if (victoryManagementService != null && victoryManagementService.HasAlreadyWon)
		{
			Services.GetService<IEventService>().Notify(new EventGameEnded());
		}
		yield break;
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
