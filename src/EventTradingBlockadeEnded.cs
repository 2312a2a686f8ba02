using Cyrotor.Unity.Game;

/// <summary>
/// The blockade of a trading route of the empire ended at this node.
/// </summary>
public class EventTradingBlockadeEnded : EventOnGameNode
{
	public EventTradingBlockadeEnded(Cyrotor.Unity.Game.Empire empire, GameNode gameNode) : base(empire, gameNode)
	{
	}
}
