/*
 * Star system node event whose InvadedEmpire is the base Instigator, or null if that is not an
 * Empire.
 */
using Cyrotor.Unity.Game;

public class EventGroundBattleWon : EventOnStarSystemNode
{
	public Empire InvadedEmpire { get { return base.Instigator as Empire; } }
	public EventGroundBattleWon(Empire empire, StarSystemNode starSystemNode, Empire otherEmpire) : base(empire, otherEmpire, starSystemNode) { }
}
