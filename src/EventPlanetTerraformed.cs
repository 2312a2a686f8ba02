/*
 * Event on a terraformed planet that reports to scoring under the planet-terraformed reference,
 * forwarding the base empire and instigator.
 */
using Cyrotor.Unity.Game;

public class EventPlanetTerraformed : EventOnPlanet, IScoreProviderEvent
{
	public EventPlanetTerraformed(global::Empire empire, Planet planet) : base(empire, planet)
	{
	}

	public Cyrotor.StaticString ScoreProviderReferenceName
	{
		get
		{
			return ScoreProviderEvent.PlanetTerraformed;
		}
	}

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Empire
	{
		get
		{
			return base.Empire;
		}
	}

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Instigator
	{
		get
		{
			return base.Instigator;
		}
	}
}
