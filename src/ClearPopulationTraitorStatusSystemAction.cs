/*
 * Removes traitor populations from a colonized star system on a repeating turn countdown.
 * ClientStart sets RemainingTurns from the definition's Duration scaled by the empire's game speed
 * multiplier. Each client end turn counts down unless the system's node is locked. At zero, one
 * removal pass runs, and the countdown restarts if the action is still in Main. RemainingTurns is
 * serialized so the countdown survives a reload.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

public class ClearPopulationTraitorStatusSystemAction : StarSystemAction
{
	public ClearPopulationTraitorStatusSystemAction(ulong entityActionID, ClearPopulationTraitorStatusSystemActionDefinition definition, ColonizedStarSystem initiator) : base(entityActionID, definition, initiator, null)
	{
	}

	public ClearPopulationTraitorStatusSystemAction()
	{
	}

	public override bool SkipSerialization
	{
		get { return false; }
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.RemainingTurns = serializer.SerializeAttribute("RemainingTurns", this.RemainingTurns);
	}

	public ClearPopulationTraitorStatusSystemActionDefinition ClearPopulationTraitorStatusSystemActionDefinition
	{
		get { return this.Definition as ClearPopulationTraitorStatusSystemActionDefinition; }
	}

	public int RemainingTurns { get; private set; }

	protected override void ClientStart()
	{
		base.ClientStart();
		// Rounded up. For example, Duration 4 with multiplier 1.5 gives 6, and with 1.25 gives
		// ceil(5.0) = 5.
		this.RemainingTurns = (int)Math.Ceiling(this.ClearPopulationTraitorStatusSystemActionDefinition.Duration * this.ColonizedStarSystem.Empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier));
	}

	public override void ClientEndTurn()
	{
		base.ClientEndTurn();
		// A locked node pauses the countdown without consuming a turn.
		if (this.ColonizedStarSystem.Node.IsLocked)
			return;
		this.RemainingTurns--;
		if (this.RemainingTurns <= 0)
		{
			ClearPopulationTraitorStatus();
			// The removal pass may terminate the action; in that case the countdown is not
			// restarted.
			if (State == EntityActionState.Main)
				this.RemainingTurns = (int)Math.Ceiling(this.ClearPopulationTraitorStatusSystemActionDefinition.Duration * this.ColonizedStarSystem.Empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier));
		}
	}

	/// <summary>
	/// Removes up to TraitorsRemovedPerTick traitor populations, always taking the first one in the
	/// list. It works on the mothership for exploited systems, and otherwise planet by planet
	/// across each affinity population. Each removal counts once for every empire listed on that
	/// traitor population, and those counts feed one event per empire.
	/// </summary>
	void ClearPopulationTraitorStatus()
	{
		var traitorsRemovedEmpire = new Dictionary<Empire, int>();
		int traitorsLeft = this.ClearPopulationTraitorStatusSystemActionDefinition.TraitorsRemovedPerTick;

		if (ColonizedStarSystem is ExploitedStarSystem)
		{
			Mothership mothership = ((ExploitedStarSystem)ColonizedStarSystem).Mothership;
			Game.AssertNotNull(mothership);
			while (traitorsLeft > 0 && mothership.TraitorPopulations.Count > 0)
			{
				TraitorPopulation traitorPopulation = mothership.TraitorPopulations[0];
				foreach (Empire empire in traitorPopulation.Empires)
				{
					if (!traitorsRemovedEmpire.ContainsKey(empire))
					{
						traitorsRemovedEmpire.Add(empire, 1);
					}
					else
					{
						traitorsRemovedEmpire[empire]++;
					}
				}
				mothership.RemoveTraitorPopulation(traitorPopulation, true, true);
				traitorsLeft--;
			}
		}
		else
		{
			for (int i = 0; i < ColonizedStarSystem.PlanetsColonized.Count && traitorsLeft > 0; i++)
			{
				ColonizedPlanet colonizedPlanet = ColonizedStarSystem.PlanetsColonized[i];
				foreach (var current in colonizedPlanet.PopulationsByAffinity)
				{
					PopulationPlanet populationPlanet = current.Value as PopulationPlanet;
					Game.AssertNotNull(populationPlanet);

					while (traitorsLeft > 0 && populationPlanet.TraitorPopulations.Count > 0)
					{
						TraitorPopulation traitorPopulation = populationPlanet.TraitorPopulations[0];
						foreach (Empire empire in traitorPopulation.Empires)
						{
							if (!traitorsRemovedEmpire.ContainsKey(empire))
							{
								traitorsRemovedEmpire.Add(empire, 1);
							}
							else
							{
								traitorsRemovedEmpire[empire]++;
							}
						}
						populationPlanet.RemoveTraitorPopulation(traitorPopulation, true, true);
						traitorsLeft--;
					}
					// Leaves the affinity loop once the budget is spent; the outer loop condition
					// also checks the budget.
					if (traitorsLeft <= 0) break;
				}
			}
		}
		// The hacking service is notified after every pass, even when nothing was removed.
		IHackingService hackingService = Services.GetService<IHackingService>();
		Game.AssertNotNull(hackingService);
		hackingService.NotifyTraitorsChanged();
		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(eventService);
		foreach(var kvp in traitorsRemovedEmpire)
		{
			eventService.Notify(new EventTraitorRemoved(kvp.Key, ColonizedStarSystem.Empire, ColonizedStarSystem.Node, kvp.Value));
		}
		// A remaining budget below the full budget means at least one population was removed.
		// Example: budget 3 with one removal leaves 2, so this is the success path. If nothing was
		// removed, failure is reported and the action terminates.
		if (traitorsLeft < this.ClearPopulationTraitorStatusSystemActionDefinition.TraitorsRemovedPerTick)
		{
			IColonizedStarSystemRepositoryService repositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
			Game.AssertNotNull(repositoryService);
			repositoryService.RefreshTraitors(ColonizedStarSystem.Node);
			eventService.Notify(new EventTraitorPopulationRemovalSuccessful(ColonizedStarSystem.Empire, ColonizedStarSystem));
			// On success, the action ends only if the system sees traitors and has none left.
			if (ColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SeesTraitors) >= 1f && !ColonizedStarSystem.HasTraitors())
			{
				TerminateAction();
			}
		}
		else
		{
			eventService.Notify(new EventTraitorPopulationRemovalFailed(ColonizedStarSystem.Empire, ColonizedStarSystem));
			TerminateAction();
		}
	}
}
