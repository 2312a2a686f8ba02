/*
 * Fleet-based resource transfer event whose population event definition is named by the caller.
 * The empire is both owner and instigator, for the base and for the raising context, which is
 * built from the fleet. Enumeration looks up the stored name and yields the definition, or logs an
 * error and ends empty when it is missing.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public class EventResourcesTransferStartedOnFleet : EventOnFleet, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	public EventResourcesTransferStartedOnFleet(Empire empire, Fleet fleet, string populationEventName) : base(empire, empire, fleet)
	{
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, fleet);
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
