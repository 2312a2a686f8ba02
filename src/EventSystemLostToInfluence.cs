/// <summary>
/// The empire lost a system to another empire's influence.
/// </summary>
public class EventSystemLostToInfluence : EventOnSystemInfluenceCapture
{
	public EventSystemLostToInfluence(Empire empire, ColonizedStarSystem colonizedStarSystem, Empire newOwner) : base(empire, colonizedStarSystem, newOwner)
	{
	}
}
