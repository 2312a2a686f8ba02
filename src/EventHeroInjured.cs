/*
 * Hero event that scores a hero injury and raises one fixed population event in a context built
 * entirely from the event's empire.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System.Collections.Generic;

public class EventHeroInjured : EventOnHero, IPopulationEventProvider, IScoreProviderEvent, IPopulationEventDefinitionProvider
{
	private static readonly StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventHeroInjured";

	private readonly PopulationEventRaisingContext raisingContext;

	/// <summary>
	/// These explicit implementations hand back the base Empire and Instigator directly, with no
	/// cast needed here.
	/// </summary>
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

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			// This is a lazy iterator, so the database lookup and the assert run each time the
			// sequence is enumerated, and it yields one item.
			IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
			PopulationEventDefinition eventDefinition = null;
			bool result = eventDatabase.TryGetValue(EventHeroInjured.ReadOnlyPopulationEventDefinitionName, out eventDefinition);
			Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[] { EventHeroInjured.ReadOnlyPopulationEventDefinitionName });
			yield return eventDefinition;
			yield break;
		}
	}

	public PopulationEventRaisingContext PopulationEventRaisingContext
	{
		get
		{
			return this.raisingContext;
		}
	}

	public StaticString ScoreProviderReferenceName
	{
		get
		{
			return ScoreProviderEvent.HeroInjured;
		}
	}

	public EventHeroInjured(Empire empire, Hero hero) : base(empire, hero)
	{
		// All three context arguments are the same empire.
		this.raisingContext = new PopulationEventRaisingContext(empire, empire, empire);
	}
}
