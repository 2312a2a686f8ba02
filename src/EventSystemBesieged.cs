using Cyrotor.Unity.Game;

/// <summary>
/// One of the empire's systems is put under siege; the instigator is the besieging empire.
/// </summary>
public class EventSystemBesieged : EventOnColonizedStarSystem
{
	public EventSystemBesieged(Empire empire, Empire besieger, ColonizedStarSystem colonizedStarSystem) : base(empire, besieger, colonizedStarSystem)
	{
	}
}
