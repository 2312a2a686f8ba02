using System.Collections.Generic;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

/// <summary>
/// Population events happen to an empire, in the context of an entity.
/// </summary>
public class EventTriggerPopulationEvent : EmpireEvent
{
	public EventTriggerPopulationEvent(Empire empire, IGameEntity context, IEnumerable<PopulationEventDefinition> populationEventDefinitions) : base(empire)
	{
		this.Context = context;
		this.PopulationEventDefinitions = populationEventDefinitions;
	}

	public IGameEntity Context { get; private set; }

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions { get; private set; }
}
