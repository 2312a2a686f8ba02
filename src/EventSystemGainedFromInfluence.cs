/// <summary>
/// The empire gained a system through its influence.
/// </summary>
public class EventSystemGainedFromInfluence : EventOnSystemInfluenceCapture
{
	public EventSystemGainedFromInfluence(Empire empire, ColonizedStarSystem colonizedStarSystem, Empire previousOwner) : base(empire, colonizedStarSystem, previousOwner)
	{
	}
}
