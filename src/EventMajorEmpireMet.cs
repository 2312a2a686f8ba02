/*
 * Empire event for one empire seeing another, exposed for scoring, population events and vision
 * witnessing. The seeing empire is the base Empire, the seen empire is the base Instigator, and
 * the node argument is null. Population events always use one fixed definition, raised in a
 * context made only of the seeing empire.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System.Collections.Generic;

public class EventMajorEmpireMet : EmpireEvent, IScoreProviderEvent, IPopulationEventProvider, IEventWitnessed, IPopulationEventDefinitionProvider
{
	private static readonly StaticString ReadOnlyPopulationEventDefinitionMajorMet = "PopulationPoliticalEventMajorEmpireMet";
	public Cyrotor.Unity.Game.Empire EmpireWhoHasBeenSeen
	{
		get
		{
			return base.Instigator;
		}
	}

	public Cyrotor.Unity.Game.Empire EmpireWhoSaw
	{
		get
		{
			return base.Empire;
		}
	}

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

	public StaticString ScoreProviderReferenceName
	{
		get
		{
			return ScoreProviderEvent.MajorEmpireMet;
		}
	}

	/// <summary>
	/// Set once in the constructor, where the seeing empire fills all three context slots.
	/// </summary>
	public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

	public IGameEntityWithVision Witness { get; private set; }

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			// This is a lazy iterator that yields one item, and the lookup and assert rerun on
			// every enumeration.
			IDatabase<PopulationEventDefinition> eventDatabase = Databases.GetDatabase<PopulationEventDefinition>(false);
			PopulationEventDefinition eventDefinition = null;
			bool result = eventDatabase.TryGetValue(EventMajorEmpireMet.ReadOnlyPopulationEventDefinitionMajorMet, out eventDefinition);
			Game.Assert(result, "Could not find PopulationEventDefinition '{0}'", new object[] { EventMajorEmpireMet.ReadOnlyPopulationEventDefinitionMajorMet });
			yield return eventDefinition;
			yield break;
		}
	}

	public EventMajorEmpireMet(Empire empireWhoSaw, Cyrotor.Unity.Game.Empire empireWhoHasBeenSeen, IGameEntityWithVision witness)
		: base(empireWhoSaw, empireWhoHasBeenSeen, null)
	{
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empireWhoSaw, empireWhoSaw, empireWhoSaw);
		// Witness is stored as given, and nothing in this class checks it for null.
		this.Witness = witness;
	}
}
