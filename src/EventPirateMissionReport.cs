/// <summary>
/// Event on a game node that carries the pirate attack action being reported for the empire.
/// </summary>
public class EventPirateMissionReport : EventOnGameNode
{
	public EventPirateMissionReport(Empire empire, GameNode gameNode, AttackSystemPirateDiplomaticAction pirateAction) : base(empire, gameNode)
	{
		this.PirateAction = pirateAction;
	}

	public AttackSystemPirateDiplomaticAction PirateAction { get; private set; }
}
