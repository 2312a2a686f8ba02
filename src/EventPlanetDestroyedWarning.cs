/*
 * Warns about a planet destruction by a fleet and supplies one population event definition by a
 * fixed key. If the key is absent from the database, the error is logged and the sequence ends
 * without any definition.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public class EventPlanetDestroyedWarning : EventOnPlanetDestruction
{
	public EventPlanetDestroyedWarning(Empire empire, Fleet fleet, Planet planet, Cyrotor.StaticString sourceType) : base(empire, fleet, planet, sourceType)
	{
	}

	public override IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			// The database is fetched on each enumeration, not at construction.
			IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
			PopulationEventDefinition eventDefinition;
			if (!eventDatabase.TryGetValue(EventPlanetDestroyedWarning.ReadOnlyPopulationEventDefinitionName, out eventDefinition))
			{
				Game.LogError("Could not find PopulationEventDefinition '{0}'", new object[]
				{
					EventPlanetDestroyedWarning.ReadOnlyPopulationEventDefinitionName
				});
				yield break;
			}
			yield return eventDefinition;
			yield break;
		}
	}

	private static readonly Cyrotor.StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventPlanetDestroyedByEnemyFleet";
}
