/*
 * Describes the loss of an outpost at a star system node, caused by an instigator empire, and
 * feeds it to population and score handling. The constructor keeps a raising context built from
 * the lost system, while the base event is anchored on that system's node. Enumerating the
 * definitions looks up one fixed entry, and scoring uses the reference name "OutpostLost".
 */
using Cyrotor.Unity.Framework;

public class EventOutpostLost : EventOnStarSystemNode, IPopulationEventProvider, IScoreProviderEvent, IPopulationEventDefinitionProvider
{
	/// <summary>
	/// The system's Node is read here, so a null system fails at construction.
	/// </summary>
	public EventOutpostLost(Empire empire, Empire instigator, ColonizedStarSystem colonizedStarSystem) : base(empire, instigator, colonizedStarSystem.Node)
	{
		this.raisingContext = new PopulationEventRaisingContext(empire, instigator, colonizedStarSystem);
	}

	public System.Collections.Generic.IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
			PopulationEventDefinition eventDefinition = null;
			bool result = eventDatabase.TryGetValue(EventOutpostLost.ReadOnlyPopulationEventDefinitionOutpostLost, out eventDefinition);
			Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[]
			{
				EventOutpostLost.ReadOnlyPopulationEventDefinitionOutpostLost
			});
			yield return eventDefinition;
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

	public Cyrotor.StaticString ScoreProviderReferenceName
	{
		get
		{
			return EventOutpostLost.ReadOnlyPopulationScoreProviderReferenceName;
		}
	}

	private static readonly Cyrotor.StaticString ReadOnlyPopulationEventDefinitionOutpostLost = "PopulationPoliticalEventOutpostLost";

	private static readonly Cyrotor.StaticString ReadOnlyPopulationScoreProviderReferenceName = "OutpostLost";

	private readonly PopulationEventRaisingContext raisingContext;

	/// <summary>
	/// The score interface members forward to the base event's empire and instigator.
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
