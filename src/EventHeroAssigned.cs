/*
 * Empire event for a hero assigned to a fleet or a colonized star system, which feeds both scoring
 * and population events. The assignation's runtime type decides the score reference, the event
 * names and the raising context. The constructor accepts any other assignation type, but then
 * ScoreProviderReferenceName throws ArgumentException when read and PopulationEventDefinitions
 * throws it when enumerated.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System;
using System.Collections.Generic;

public class EventHeroAssigned : EmpireEvent, IPopulationEventProvider, IScoreProviderEvent, IPopulationEventDefinitionProvider
{
	private static readonly StaticString ReadOnlyPopulationEventDefinitionHeroAssignedToFleet = "PopulationPoliticalEventHeroAssignedToFleet";
	private static readonly StaticString ReadOnlyPopulationEventDefinitionHeroAssignedToSystem = "PopulationPoliticalEventHeroAssignedToSystem";
	/// <summary>
	/// Built once in the constructor, and the getter below only returns it.
	/// </summary>
	private readonly PopulationEventRaisingContext raisingContext;
	public Hero Hero { get; private set; }

	public IHeroAssignation HeroAssignation { get; private set; }

	public StaticString ScoreProviderReferenceName
	{
		get
		{
			if (this.HeroAssignation is Fleet)
			{
				return ScoreProviderEvent.HeroAssignedToFleet;
			}
			if (this.HeroAssignation is ColonizedStarSystem)
			{
				return ScoreProviderEvent.HeroAssignedToSystem;
			}
			throw new ArgumentException("Unhandled hero assignation");
		}
	}

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Empire
	{
		get
		{
			return base.Empire as Cyrotor.Unity.Game.Empire;
		}
	}

	Cyrotor.Unity.Game.Empire IScoreProviderEvent.Instigator
	{
		get
		{
			return base.Instigator as Cyrotor.Unity.Game.Empire;
		}
	}

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			// The iterator body runs lazily on each enumeration, so the lookups, the assert and
			// any ArgumentException happen then and not when the property is read.
			IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
			PopulationEventDefinition eventDefinition = null;
			// For a fleet, a hero whose Politics is P gives
			// PopulationPoliticalEventHeroAssignedToFleet_P, while a system uses the bare system
			// name.
			StaticString eventName = EventHeroAssigned.ResolveEventName(this.HeroAssignation, this.Hero);
			bool result = eventDatabase.TryGetValue(eventName, out eventDefinition);
			Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[] { eventName });
			yield return eventDefinition;

			// Systems also get an optional second definition, named by appending the hero's
			// politics reference with no separator and yielded only if found.
			if (this.HeroAssignation is ColonizedStarSystem)
			{
				eventName = EventHeroAssigned.ReadOnlyPopulationEventDefinitionHeroAssignedToSystem + this.Hero.Definition.PoliticsReference.Name;
				if (eventDatabase.TryGetValue(eventName, out eventDefinition))
				{
					yield return eventDefinition;
				}
			}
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

	public EventHeroAssigned(Empire empire, Hero hero, IHeroAssignation heroAssignation)
		: base(empire)
	{
		this.Hero = hero;
		this.HeroAssignation = heroAssignation;
		// Fleets use the empire itself as the context's third argument, while systems and any
		// other assignation pass the assignation object.
		if (heroAssignation is Fleet)
		{
			this.raisingContext = new PopulationEventRaisingContext(empire, empire, empire);
			return;
		}
		this.raisingContext = new PopulationEventRaisingContext(empire, empire, heroAssignation);
	}

	private static StaticString ResolveEventName(IHeroAssignation assignation, Hero hero)
	{
		if (assignation is Fleet)
		{
			return EventHeroAssigned.ReadOnlyPopulationEventDefinitionHeroAssignedToFleet + "_" + hero.Definition.Politics;
		}
		if (assignation is ColonizedStarSystem)
		{
			return EventHeroAssigned.ReadOnlyPopulationEventDefinitionHeroAssignedToSystem;
		}
		throw new ArgumentException("Unhandled hero assignation");
	}
}
