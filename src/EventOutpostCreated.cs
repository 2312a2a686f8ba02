/*
 * Describes an outpost created on a colonized planet and reports it for scoring under the
 * outpost-created reference. It picks which population event definition to raise from how many
 * outposts share the node. The raising context uses the empire as both owner and instigator. The
 * choice is made when the sequence is enumerated, so it reflects the outpost count at that moment
 * rather than at construction.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

public class EventOutpostCreated : EventOnColonizedPlanet, IScoreProviderEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	public EventOutpostCreated(Empire empire, ColonizedStarSystem colonizedStarSystem, ColonizedPlanet colonizedPlanet) : base(empire, colonizedStarSystem, colonizedPlanet)
	{
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, colonizedStarSystem);
	}

	public Cyrotor.StaticString ScoreProviderReferenceName
	{
		get
		{
			return ScoreProviderEvent.OutpostCreated;
		}
	}

	public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
			PopulationEventDefinition eventDefinition = null;
			IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
			// A count of exactly 1 means this outpost is alone on the node and gets the lone
			// definition; any other count, including 0 or 2, takes the shared one.
			if (colonizedStarSystemRepositoryService.GetNumberOfOutpostOnNode(this.ColonizedStarSystem.NodePosition) == 1)
			{
				bool result = eventDatabase.TryGetValue(EventOutpostCreated.ReadOnlyPopulationEventDefinitionLoneOutpost, out eventDefinition);
				Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[]
				{
					EventOutpostCreated.ReadOnlyPopulationEventDefinitionLoneOutpost
				});
			}
			else
			{
				bool result2 = eventDatabase.TryGetValue(EventOutpostCreated.ReadOnlyPopulationEventDefinitionSharedOutpost, out eventDefinition);
				Game.Assert(result2, "Could not find PopulationEventDefinition '{0}'", new object[]
				{
					EventOutpostCreated.ReadOnlyPopulationEventDefinitionSharedOutpost
				});
			}
			yield return eventDefinition;
			yield break;
		}
	}

	private static readonly Cyrotor.StaticString ReadOnlyPopulationEventDefinitionLoneOutpost = "PopulationPoliticalEventLoneOutpostCreated";

	private static readonly Cyrotor.StaticString ReadOnlyPopulationEventDefinitionSharedOutpost = "PopulationPoliticalEventSharedOutpostCreated";

	/// <summary>
	/// The explicit interface members route the score interface to the base event's empire and
	/// instigator.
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
}
