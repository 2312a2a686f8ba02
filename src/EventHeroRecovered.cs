/*
 * Adds no members to its base hero event besides the forwarding constructor.
 */
using Cyrotor.Unity.Game;

public class EventHeroRecovered : EventOnHero
{
	public EventHeroRecovered(Empire empire, Hero hero) : base(empire, hero) { }
}
