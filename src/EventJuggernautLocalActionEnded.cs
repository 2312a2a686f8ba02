/*
 * Game node event that records the name of the juggernaut action that ended at that node.
 */
using Cyrotor;
using Cyrotor.Unity.Game;

public class EventJuggernautLocalActionEnded : EventOnGameNode
{

	public StaticString ActionName { get; private set; }

	public EventJuggernautLocalActionEnded(Cyrotor.Unity.Game.Empire empire, GameNode gameNode, StaticString actionName)
		: base(empire, gameNode)
	{
		this.ActionName = actionName;
	}

}
