/*
 * Empire event for a happiness status change that resolves at most one population event definition
 * from the status name. It raises that definition in a context built from the empire and the
 * happiness provider.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System.Collections.Generic;

public class EventHappinessStatusChanged : EmpireEvent, IPopulationEventProvider, IPopulationEventDefinitionProvider
{
	public HappinessStatusDefinition HappinessStatusDefinition { get; private set; }

	public PopulationEventRaisingContext PopulationEventRaisingContext { get; private set; }

	public IEnumerable<PopulationEventDefinition> PopulationEventDefinitions
	{
		get
		{
			// The key is the fixed prefix plus the status name, so a status named Calm looks up
			// PopulationPoliticalEventCalm.
			StaticString populationEventName = "PopulationPoliticalEvent" + this.HappinessStatusDefinition.Name;
			IDatabase<PopulationEventDefinition> database = Databases.GetDatabase<PopulationEventDefinition>(false);
			PopulationEventDefinition definition = null;
			// A missing definition yields an empty sequence, without the assert that the other
			// population events use.
			if (!database.TryGetValue(populationEventName, out definition))
			{
				yield break;
			}
			yield return definition;
			yield break;
		}
	}

	public EventHappinessStatusChanged(Empire empire, IHappinessProvider happinessProvider, HappinessStatusDefinition happinessStatusDefinition) : base(empire)
	{
		this.HappinessStatusDefinition = happinessStatusDefinition;
		this.PopulationEventRaisingContext = new PopulationEventRaisingContext(empire, empire, happinessProvider);
	}
}
