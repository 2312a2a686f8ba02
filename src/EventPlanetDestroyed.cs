/*
 * Describes a planet destroyed by a fleet. Alongside the base's source type, it keeps whether the
 * planet was colonized, its former owner's guid and the source's gameplay type. Its population
 * event definition is one fixed entry. Unlike the assert-based lookups in the outpost events, a
 * missing entry here is logged as an error.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public class EventPlanetDestroyed : EventOnPlanetDestruction
{
	public EventPlanetDestroyed(Empire empire, Fleet fleet, Planet planet, Cyrotor.StaticString sourceType, Cyrotor.StaticString sourceGameplayType, bool wasColonized, ulong ownerEmpireGuid) : base(empire, fleet, planet, sourceType)
	{
		this.WasColonized = wasColonized;
		this.OwnerEmpireGuid = ownerEmpireGuid;
		this.SourceGameplayType = sourceGameplayType;
	}

	public ulong OwnerEmpireGuid { get; private set; }

	public bool WasColonized { get; private set; }

	public Cyrotor.StaticString SourceGameplayType { get; private set; }

	public override IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
			PopulationEventDefinition eventDefinition;
			// On a failed lookup nothing is yielded, so callers get an empty sequence.
			if (!eventDatabase.TryGetValue(EventPlanetDestroyed.ReadOnlyPopulationEventDefinitionName, out eventDefinition))
			{
				Game.LogError("Could not find PopulationEventDefinition '{0}'", new object[]
				{
					EventPlanetDestroyed.ReadOnlyPopulationEventDefinitionName
				});
				yield break;
			}
			yield return eventDefinition;
			yield break;
		}
	}

	private static readonly Cyrotor.StaticString ReadOnlyPopulationEventDefinitionName = "PopulationPoliticalEventPlanetDestroyedByOwnedFleet";
}
