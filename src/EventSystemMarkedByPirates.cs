using Cyrotor.Unity.Game;

/// <summary>
/// Pirates marked a star system; the instigator is the pirate empire.
/// </summary>
public class EventSystemMarkedByPirates : EventOnStarSystemNode
{
	public EventSystemMarkedByPirates(Empire empire, Empire instigator, StarSystemNode starSystemNode) : base(empire, instigator, starSystemNode)
	{
	}
}
