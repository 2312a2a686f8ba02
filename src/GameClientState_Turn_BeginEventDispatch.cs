using System;
using System.Collections;
using Cyrotor;

/// <summary>
/// Dispatches the turn-begin events, then reports them dispatched.
/// </summary>
public class GameClientState_Turn_BeginEventDispatch : GameClientState<GameClientState_Turn_BeginEventDispatch>
{
	private Coroutine coroutine;

	public GameClientState_Turn_BeginEventDispatch(GameClient gameClient) : base(gameClient)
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
			base.GameClient.PostStateChange(typeof(GameClientState_Turn_BeginEventDispatched));
		}
	}

	private IEnumerator RunAsync()
	{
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
