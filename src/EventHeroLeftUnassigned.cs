/*
 * Hero event that adds nothing beyond the empire and hero it forwards.
 */
using Cyrotor.Unity.Game;

public class EventHeroLeftUnassigned : EventOnHero
{
	public EventHeroLeftUnassigned(Cyrotor.Unity.Game.Empire empire, Hero hero) : base(empire, hero) { }
}
