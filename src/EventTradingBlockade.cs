using Cyrotor.Unity.Game;

/// <summary>
/// A trading route of the empire is blockaded at this node.
/// </summary>
public class EventTradingBlockade : EventOnGameNode
{
	public EventTradingBlockade(Cyrotor.Unity.Game.Empire empire, GameNode gameNode) : base(empire, gameNode)
	{
	}
}
