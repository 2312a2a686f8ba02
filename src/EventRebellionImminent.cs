/// <summary>
/// Event on a star system node with only the empire and node.
/// </summary>
public class EventRebellionImminent: EventOnStarSystemNode
{
	public EventRebellionImminent(Cyrotor.Unity.Game.Empire empire, StarSystemNode node) : base(empire, node)
	{
	}
}
