using System;
using System.Collections;
using Cyrotor;

/// <summary>
/// Runs every empire's turn-begin passes, then dispatches the turn-begin events.
/// </summary>
public class GameClientState_Turn_Begin : GameClientState<GameClientState_Turn_Begin>
{
	private Coroutine coroutine;

	public GameClientState_Turn_Begin(GameClient gameClient) : base(gameClient)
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
			// A new game's first turn opens with each empire's introduction; every turn goes on to its begin events.
			base.GameClient.PostStateChange((base.GameClient.Game != null && base.GameClient.Game.Turn == 0) ? typeof(GameClientState_Introduction) : typeof(GameClientState_Turn_BeginEventDispatch));
		}
	}

	private IEnumerator RunAsync()
	{
		if (base.GameClient.Game == null)
		{
			yield break;
		}
		Empire[] empires = base.GameClient.Game.Empires;
		for (int index = 0; index < empires.Length; index++)
		{
			yield return empires[index].DoPasses("GameClientState_Turn_Begin");
		}
		IHackingService hackingService = Services.GetService<IHackingService>();
		if (hackingService != null)
		{
			hackingService.ClientBeginTurn();
		}
		// The turn's figures are recorded for the statistics, and the empires nearing a victory are told.
		IGameStatisticsManagementService gameStatisticsManagementService = Services.GetService<IGameStatisticsManagementService>();
		if (gameStatisticsManagementService != null)
		{
			gameStatisticsManagementService.TakeSnapshot(base.GameClient.Game.Turn);
		}
		IVictoryManagementService victoryManagementService = Services.GetService<IVictoryManagementService>();
		if (victoryManagementService != null)
		{
			victoryManagementService.ClientBeginTurn();
		}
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
