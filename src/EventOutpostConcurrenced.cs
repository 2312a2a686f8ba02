/*
 * Describes an outpost concurrence on a star system node and supplies the one population event
 * definition it raises, looked up by a fixed key. The constructor builds the raising context once,
 * from the same empire, instigator and system it gives the base, and the property returns that
 * stored context.
 */
using Cyrotor.Unity.Framework;

public class EventOutpostConcurrenced : EventOnStarSystemNode, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	public EventOutpostConcurrenced(Empire empire, Empire instigator, ColonizedStarSystem colonizedStarSystem) : base(empire, instigator, colonizedStarSystem.Node)
	{
		this.raisingContext = new PopulationEventRaisingContext(empire, instigator, colonizedStarSystem);
	}

	public System.Collections.Generic.IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			// This is an iterator body, so the database lookup runs only when the sequence is
			// enumerated, and it runs again on each enumeration.
			IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
			PopulationEventDefinition eventDefinition = null;
			bool result = eventDatabase.TryGetValue(ReadOnlyPopulationEventDefinitionOutpostConcurrence, out eventDefinition);
			Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[]
			{
				ReadOnlyPopulationEventDefinitionOutpostConcurrence
			});
			yield return eventDefinition;
			yield break;
		}
	}

	private static readonly Cyrotor.StaticString ReadOnlyPopulationEventDefinitionOutpostConcurrence = "PopulationPoliticalEventOutpostConcurrenced";

	public PopulationEventRaisingContext PopulationEventRaisingContext
	{
		get
		{
			return this.raisingContext;
		}
	}

	private readonly PopulationEventRaisingContext raisingContext;
}
