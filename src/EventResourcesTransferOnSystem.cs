/*
 * Resource transfer event on a colonized system whose population event definition is named by the
 * caller rather than fixed. The constructor stores that name and a raising context built from the
 * same empire, instigator and system. Enumeration looks the name up and yields the definition, or
 * logs an error and yields nothing if it is absent. Subclasses inherit both the lookup and the
 * protected setter of the context.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public class EventResourcesTransferOnSystem : EventOnResourcesTransfer, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	public EventResourcesTransferOnSystem(Empire empire, Empire instigator, ColonizedStarSystem colonizedStarSystem, string notificationEventName, string populationEventName) : base(empire, instigator, colonizedStarSystem, notificationEventName)
	{
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, instigator, colonizedStarSystem);
		this.PopulationEventName = populationEventName;
	}

	public string PopulationEventName { get; private set; }

	public PopulationEventRaisingContext PopulationEventRaisingContext { get; protected set; }

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
			PopulationEventDefinition eventDefinition;
			if (!eventDatabase.TryGetValue(this.PopulationEventName, out eventDefinition))
			{
				Game.LogError("Could not find PopulationEventDefinition '{0}'", new object[]
				{
					this.PopulationEventName
				});
				yield break;
			}
			yield return eventDefinition;
			yield break;
		}
	}
}
