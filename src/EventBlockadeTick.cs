using Cyrotor.Unity.Game;

/// <summary>
/// The empire's blockade at this node went on for one more turn.
/// </summary>
public class EventBlockadeTick : EventOnGameNode
{
	public EventBlockadeTick(Cyrotor.Unity.Game.Empire empire, GameNode gameNode) : base(empire, gameNode)
	{
	}
}
