using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class DestroyTraitorPopulationsSystemAction : StarSystemAction
{
	public DestroyTraitorPopulationsSystemAction(ulong entityActionID, DestroyTraitorPopulationsSystemActionDefinition definition, ColonizedStarSystem initiator) : base(entityActionID, definition, initiator, null) { }
	public DestroyTraitorPopulationsSystemAction() { }

	protected override void ClientTerminate()
	{
		Dictionary<Empire, int> traitorCounts = new Dictionary<Empire, int>();
		if (this.ColonizedStarSystem is ExploitedStarSystem)
		{
			Mothership mothership = ((ExploitedStarSystem)this.ColonizedStarSystem).Mothership;
			Game.AssertNotNull(mothership);
			int num = mothership.TraitorPopulations.Count;
			// Every traitor population is counted per empire that owns a share in it, so one
			// population can count toward several empires.
			for (int i = num - 1; i >= 0; i--)
			{
				TraitorPopulation traitorPopulation = mothership.TraitorPopulations[i];
				foreach (Empire key in traitorPopulation.Empires)
				{
					if (!traitorCounts.ContainsKey(key))
					{
						traitorCounts.Add(key, 1);
					}
					else
					{
						traitorCounts[key]++;
					}
				}
			}
			mothership.RemoveAllTraitors();
			// A mothership holds one affinity, so the first key is the one losing the traitors.
			Game.Assert(mothership.PopulationsByAffinity.Count == 1, "Motherships are supposed to have only 1 affinity.");
			StaticString affinity = null;
			foreach (KeyValuePair<StaticString, Population> keyValuePair in mothership.PopulationsByAffinity)
			{
				affinity = keyValuePair.Key;
				break;
			}
			// Removes as many population units as there were traitor populations.
			this.ColonizedStarSystem.RemovePopulation(affinity, num, null, false, true, false, null);
		}
		else
		{
			float f;
			float f2;
			this.ColonizedStarSystem.GetGrowthLimits(out f, out f2);
			float propertyValue = this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemGrowthStock);
			// Growth stock is kept as a fraction of the range between the limits, e.g. stock 30 in
			// limits 20..70 gives 0.2.
			float num2 = (propertyValue - f) / (f2 - f);
			Dictionary<StaticString, int> dictionary = new Dictionary<StaticString, int>();
			for (int j = 0; j < this.ColonizedStarSystem.PlanetsColonized.Count; j++)
			{
				ColonizedPlanet colonizedPlanet = this.ColonizedStarSystem.PlanetsColonized[j];
				dictionary.Clear();
				foreach (KeyValuePair<StaticString, Population> keyValuePair2 in colonizedPlanet.PopulationsByAffinity)
				{
					PopulationPlanet populationPlanet = keyValuePair2.Value as PopulationPlanet;
					Game.AssertNotNull(populationPlanet);
					if (populationPlanet.TraitorPopulations.Count > 0)
					{
						// Recorded before RemoveAllTraitors, which empties the list the count
						// comes from.
						dictionary[keyValuePair2.Key] = populationPlanet.TraitorPopulations.Count;
						foreach (TraitorPopulation traitorPopulation2 in populationPlanet.TraitorPopulations)
						{
							foreach (Empire key2 in traitorPopulation2.Empires)
							{
								if (!traitorCounts.ContainsKey(key2))
								{
									traitorCounts.Add(key2, 1);
								}
								else
								{
									traitorCounts[key2]++;
								}
							}
						}
						populationPlanet.RemoveAllTraitors();
					}
				}
				foreach (KeyValuePair<StaticString, int> keyValuePair3 in dictionary)
				{
					colonizedPlanet.RemovePopulation(keyValuePair3.Key, keyValuePair3.Value, true);
				}
			}
			// Refreshed so the growth limits reflect the smaller population; the same fraction is
			// then set back, e.g. 0.2 of new limits 10..60 gives 20.
			this.ColonizedStarSystem.Refresh(true);
			this.ColonizedStarSystem.GetGrowthLimits(out f, out f2);
			propertyValue = f + (f2 - f) * num2;
			this.ColonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.SystemGrowthStock, propertyValue);
		}
		((SimulationObjectWrapper)this.ColonizedStarSystem.Empire).Refresh(false);
		IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
		Game.AssertNotNull(service);
		service.RefreshTraitors(this.ColonizedStarSystem.Node);
		IHackingService service2 = Services.GetService<IHackingService>();
		Game.AssertNotNull(service2);
		service2.NotifyTraitorsChanged();

		
		IEventService service3 = Services.GetService<IEventService>();
		Game.AssertNotNull(service3);
		
		foreach (KeyValuePair<Empire, int> keyValuePair4 in traitorCounts)
		{
			service3.Notify(new EventTraitorRemoved(keyValuePair4.Key, this.ColonizedStarSystem.Empire, this.ColonizedStarSystem.Node, keyValuePair4.Value));
		}
		
		Game game = Game.GetGame();
		Game.AssertNotNull(game);
		// Records the turn after all removals so later checks see this purge.
		this.ColonizedStarSystem.TurnOfLastTraitorsDestruction = game.Turn;
		base.ClientTerminate();
	}
}
