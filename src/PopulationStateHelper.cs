using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// Brings a population that has just appeared up to date with the population events of the game:
/// each known definition is replayed for it through a catch-up event.
/// </summary>
public static class PopulationStateHelper
{
	public static void ScanAllStatesAndRaiseEvents(Empire empire, IGameEntity context, Population population)
	{
		if (empire == null || population == null)
		{
			return;
		}
		IEventService eventService = Services.GetService<IEventService>();
		IDatabase<PopulationEventDefinition> database = Databases.GetDatabase<PopulationEventDefinition>(false);
		if (eventService == null || database == null)
		{
			return;
		}
		PopulationEventDefinition[] definitions = database.GetValues();
		for (int i = 0; i < definitions.Length; i++)
		{
			eventService.Notify(new EventPopulationStateCatchup(empire, context, population, definitions[i]));
		}
	}
}
