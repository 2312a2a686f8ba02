/*
 * Removes every traitor population from a colonized star system when the action terminates on the
 * client, counting per empire how many traitor populations it was part of. A mothership system
 * loses all its traitors and that many units of its single affinity. A planetary system loses
 * traitors planet by planet, then has its growth stock rescaled to keep the same position between
 * the new growth limits. Afterwards the empire, the node's traitors and the hacking service are
 * refreshed, one event per counted empire is sent, and the turn is recorded.
 */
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
		// Per empire, the number of traitor populations it belongs to across the system; an empire
		// listed in several traitor populations is counted once for each.
		Dictionary<Empire, int> traitorCounts = new Dictionary<Empire, int>();
		if (this.ColonizedStarSystem is ExploitedStarSystem)
		{
			Mothership mothership = ((ExploitedStarSystem)this.ColonizedStarSystem).Mothership;
			Game.AssertNotNull(mothership);
			// Read before RemoveAllTraitors because it is also the amount of population removed
			// from the mothership afterwards.
			int traitorPopulationCount = mothership.TraitorPopulations.Count;
			for (int i = traitorPopulationCount - 1; i >= 0; i--)
			{
				TraitorPopulation traitorPopulation = mothership.TraitorPopulations[i];
				foreach (Empire traitorEmpire in traitorPopulation.Empires)
				{
					if (!traitorCounts.ContainsKey(traitorEmpire))
					{
						traitorCounts.Add(traitorEmpire, 1);
					}
					else
					{
						traitorCounts[traitorEmpire]++;
					}
				}
			}
			mothership.RemoveAllTraitors();
			Game.Assert(mothership.PopulationsByAffinity.Count == 1, "Motherships are supposed to have only 1 affinity.");
			StaticString affinity = null;
			// Takes the first, and by the assert the only, affinity key; with an empty dictionary
			// the affinity stays null.
			foreach (KeyValuePair<StaticString, Population> mothershipPopulation in mothership.PopulationsByAffinity)
			{
				affinity = mothershipPopulation.Key;
				break;
			}
			this.ColonizedStarSystem.RemovePopulation(affinity, traitorPopulationCount, null, false, true, false, null);
		}
		else
		{
			float lowerGrowthLimit;
			float upperGrowthLimit;
			this.ColonizedStarSystem.GetGrowthLimits(out lowerGrowthLimit, out upperGrowthLimit);
			float propertyValue = this.ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemGrowthStock);
			// Position of the growth stock between the limits; e.g. limits 0 and 100 with a stock
			// of 40 give 0.4.
			float growthStockRatio = (propertyValue - lowerGrowthLimit) / (upperGrowthLimit - lowerGrowthLimit);
			Dictionary<StaticString, int> traitorCountByAffinity = new Dictionary<StaticString, int>();
			for (int j = 0; j < this.ColonizedStarSystem.PlanetsColonized.Count; j++)
			{
				ColonizedPlanet colonizedPlanet = this.ColonizedStarSystem.PlanetsColonized[j];
				// Reused per planet; holds, per affinity, the number of traitor populations
				// removed from this planet.
				traitorCountByAffinity.Clear();
				foreach (KeyValuePair<StaticString, Population> planetPopulation in colonizedPlanet.PopulationsByAffinity)
				{
					PopulationPlanet populationPlanet = planetPopulation.Value as PopulationPlanet;
					Game.AssertNotNull(populationPlanet);
					if (populationPlanet.TraitorPopulations.Count > 0)
					{
						traitorCountByAffinity[planetPopulation.Key] = populationPlanet.TraitorPopulations.Count;
						foreach (TraitorPopulation planetTraitorPopulation in populationPlanet.TraitorPopulations)
						{
							foreach (Empire planetTraitorEmpire in planetTraitorPopulation.Empires)
							{
								if (!traitorCounts.ContainsKey(planetTraitorEmpire))
								{
									traitorCounts.Add(planetTraitorEmpire, 1);
								}
								else
								{
									traitorCounts[planetTraitorEmpire]++;
								}
							}
						}
						populationPlanet.RemoveAllTraitors();
					}
				}
				foreach (KeyValuePair<StaticString, int> affinityTraitorCount in traitorCountByAffinity)
				{
					// One unit of population per removed traitor population is taken from its
					// affinity on this planet.
					colonizedPlanet.RemovePopulation(affinityTraitorCount.Key, affinityTraitorCount.Value, true);
				}
			}
			// Refreshed before the limits are read again, so they reflect the removals. With new
			// limits 0 and 50, the 0.4 ratio sets the stock to 20.
			this.ColonizedStarSystem.Refresh(true);
			this.ColonizedStarSystem.GetGrowthLimits(out lowerGrowthLimit, out upperGrowthLimit);
			propertyValue = lowerGrowthLimit + (upperGrowthLimit - lowerGrowthLimit) * growthStockRatio;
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
		
		foreach (KeyValuePair<Empire, int> empireTraitorCount in traitorCounts)
		{
			service3.Notify(new EventTraitorRemoved(empireTraitorCount.Key, this.ColonizedStarSystem.Empire, this.ColonizedStarSystem.Node, empireTraitorCount.Value));
		}
		
		Game game = Game.GetGame();
		Game.AssertNotNull(game);
		// Stamped with the current game turn just before the base terminate.
		this.ColonizedStarSystem.TurnOfLastTraitorsDestruction = game.Turn;
		base.ClientTerminate();
	}
}
