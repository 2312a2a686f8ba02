/*
 * Wraps a population event definition chosen by the caller so it can be raised against a given
 * population and context. The main constructor passes the instigator to the base as the event
 * argument and builds the raising context from it. The shorter constructor makes the empire its
 * own instigator. Enumeration yields exactly the stored definition, even if it is null.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class EventPopulationStateCatchup : EmpireEvent, ITargetedPopulationEventProvider, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	public EventPopulationStateCatchup(global::Empire empire, global::Empire instigator, IGameEntity context, Population population, PopulationEventDefinition populationEventDefinition) : base(empire, new object[]
	{
		instigator
	})
	{
		this.populationEventDefinition = populationEventDefinition;
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, instigator, context);
		this.Population = population;
	}

	public EventPopulationStateCatchup(global::Empire empire, IGameEntity context, Population population, PopulationEventDefinition populationEventDefinition) : this(empire, empire, context, population, populationEventDefinition)
	{
	}

	public Population Population { get; private set; }

	public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			yield return this.populationEventDefinition;
			yield break;
		}
	}

	private readonly PopulationEventDefinition populationEventDefinition;
}
