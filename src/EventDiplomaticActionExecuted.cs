/*
 * Carries a diplomatic action done on an empire, for scoring and for population reactions. It
 * keeps population event names and resolves them to definitions from the database on each
 * enumeration. The score interface reads empire and instigator from the base event.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

/// <summary>
/// A diplomatic action was carried out on an empire: its populations react by the named population
/// events, and the named score provider rates it.
/// </summary>
public class EventDiplomaticActionExecuted : EmpireEvent, IScoreProviderEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	private readonly string[] populationEventNames;

	public EventDiplomaticActionExecuted(Empire empire, string[] populationEventNames, string scoreProviderReferenceName) : base(empire)
	{
		// A null array becomes empty, so enumeration never meets null here.
		this.populationEventNames = populationEventNames ?? new string[0];
		this.ScoreProviderReferenceName = scoreProviderReferenceName;
		// The empire fills all three roles of the raising context.
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, empire);
	}

	public StaticString ScoreProviderReferenceName { get; private set; }

	public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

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

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			IDatabase<PopulationEventDefinition> database = Databases.GetDatabase<PopulationEventDefinition>(false);
			if (database == null)
			{
				// Without a database, the sequence is empty rather than failing.
				yield break;
			}
			foreach (string populationEventName in this.populationEventNames)
			{
				PopulationEventDefinition populationEventDefinition;
				// Unknown names are skipped; three names with one unknown give two definitions.
				if (database.TryGetValue(populationEventName, out populationEventDefinition))
				{
					yield return populationEventDefinition;
				}
			}
		}
	}
}
