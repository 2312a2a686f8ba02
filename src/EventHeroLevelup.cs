/*
 * Hero event subtype that forwards the empire and hero and has no state of its own.
 */
using Cyrotor.Unity.Game;

public class EventHeroLevelup : EventOnHero
{
	public EventHeroLevelup(Empire empire, Hero hero) : base(empire, hero) { }
}
