using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

/// <summary>
/// The game's introduction: on a new game's first turn each empire is introduced (the player sees the
/// welcome of its affinity), then the turn goes on to its begin events.
/// </summary>
public class GameClientState_Introduction : GameClientState<GameClientState_Introduction>
{
	public GameClientState_Introduction(GameClient gameClient) : base(gameClient)
	{
	}

	public override void Begin(params object[] parameters)
	{
		base.Begin(parameters);
		IEventService eventService = Services.GetService<IEventService>();
		for (int index = 0; eventService != null && base.GameClient.Game != null && index < base.GameClient.Game.Empires.Length; index++)
		{
			eventService.Notify(new EventEmpireIntroduction(base.GameClient.Game.Empires[index]));
		}
		base.GameClient.PostStateChange(typeof(GameClientState_Turn_BeginEventDispatch));
	}
}
