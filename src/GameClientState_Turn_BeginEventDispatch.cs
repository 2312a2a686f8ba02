using System;
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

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

	// Each empire hears that its turn begins (quests wait on it).
	private IEnumerator RunAsync()
	{
		IEventService eventService = Services.GetService<IEventService>();
		if (base.GameClient.Game == null || eventService == null)
		{
			yield break;
		}
		Empire[] empires = base.GameClient.Game.Empires;
		for (int index = 0; index < empires.Length; index++)
		{
			eventService.Notify(new EventBeginTurn(empires[index], base.GameClient.Game.Turn));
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
