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

	// Whether the next turn's number was already given before the save.
	private bool turnBegun;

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
		if (this.coroutine != null && this.coroutine.IsFinished)
		{
			this.coroutine = null;
			this.BeginNextTurn();
		}
	}

	// The game goes on to the next turn.
	private void BeginNextTurn()
	{
		if (base.GameServer.Game != null && !this.turnBegun)
		{
			base.GameServer.Game.Turn++;
		}
		this.turnBegun = false;
		base.GameServer.PostStateChange(this.nextStateType);
	}

	// The game is saved as the next turn begins, under the next number of the autosaves' series.
	private IEnumerator RunAsync()
	{
		while (base.GameServer.HasPendingOrders || !base.VerifyGameClientOrderProcessingSynchronization(false))
		{
			yield return null;
		}
		IGameSerializationService service = Cyrotor.Unity.Framework.Services.GetService<IGameSerializationService>();
		if (service == null || base.GameServer.Game == null)
		{
			yield break;
		}
		base.GameServer.Game.Turn++;
		this.turnBegun = true;
		string directory = GameApplication.CurrentGameSaveDirectory;
		string fileName = string.Format("{0} {1}", "AutoSave", service.ProcessIncremental(directory, "AutoSave"));
		bool saved = false;
		Exception exceptionRaised = null;
		service.SaveGame(fileName, fileName, GameSaveOptions.None, delegate(string path)
		{
			saved = true;
		}, delegate(Exception exception)
		{
			exceptionRaised = exception;
		});
		while (!saved)
		{
			if (exceptionRaised != null)
			{
				throw exceptionRaised;
			}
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
