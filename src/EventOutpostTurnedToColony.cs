/*
 * Describes an outpost becoming a colony, turns that into a sequence of population event
 * definitions, and scores it under the system-colonized reference. The constructor counts resource
 * deposits across every colonized planet of the system once, so later changes to the system do not
 * alter that count. Enumeration yields the general turned-to-colony definition first. Then it
 * yields one definition per entry in planetTypes, each keyed by appending the type to a prefix.
 * Last comes the deposit definition, once per counted deposit.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public class EventOutpostTurnedToColony : EventOnColonizedStarSystem, IPopulationEventProvider, IScoreProviderEvent, IPopulationEventDefinitionProvider
{
	public EventOutpostTurnedToColony(Empire empire, ColonizedStarSystem colonizedStarSystem) : base(empire, colonizedStarSystem)
	{
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, colonizedStarSystem);
		// Sums the deposits over all colonized planets. For example, planets with 2, 0 and 1
		// deposits give depositCount 3, so the deposit definition is yielded three times.
		for (int i = 0; i < colonizedStarSystem.PlanetsColonized.Count; i++)
		{
			ColonizedPlanet colonizedPlanet = colonizedStarSystem.PlanetsColonized[i];
			this.depositCount += colonizedPlanet.ColonizedResourceDeposits.Count;
		}
	}

	public Cyrotor.StaticString ScoreProviderReferenceName
	{
		get
		{
			return ScoreProviderEvent.SystemColonized;
		}
	}

	public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
			PopulationEventDefinition eventDefinition = null;
			bool result = eventDatabase.TryGetValue(EventOutpostTurnedToColony.ReadOnlyPopulationPoliticalEventDefinitionName, out eventDefinition);
			Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[]
			{
				EventOutpostTurnedToColony.ReadOnlyPopulationPoliticalEventDefinitionName
			});
			yield return eventDefinition;
			// Each planet type forms its key by being appended to the colonization prefix.
			for (int i = 0; i < this.planetTypes.Count; i++)
			{
				Cyrotor.StaticString eventName = EventOutpostTurnedToColony.ReadOnlyPopulationPlanetPrefix + this.planetTypes[i];
				result = eventDatabase.TryGetValue(eventName, out eventDefinition);
				Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[]
				{
					eventName
				});
				yield return eventDefinition;
			}
			// The same deposit definition is yielded once per deposit, so the sequence can hold
			// duplicates.
			for (int j = 0; j < this.depositCount; j++)
			{
				result = eventDatabase.TryGetValue(EventOutpostTurnedToColony.ReadOnlyPopulationPlanetWithDeposit, out eventDefinition);
				Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[]
				{
					EventOutpostTurnedToColony.ReadOnlyPopulationPlanetWithDeposit
				});
				yield return eventDefinition;
			}
			yield break;
		}
	}

	private int depositCount;

	private static readonly Cyrotor.StaticString ReadOnlyPopulationPoliticalEventDefinitionName = "PopulationPoliticalEventOutpostTurnedToColony";

	private static readonly Cyrotor.StaticString ReadOnlyPopulationPlanetPrefix = "PopulationPoliticalEventColonization";

	private static readonly Cyrotor.StaticString ReadOnlyPopulationPlanetWithDeposit = "PopulationPoliticalEventColonizationWithDeposit";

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
