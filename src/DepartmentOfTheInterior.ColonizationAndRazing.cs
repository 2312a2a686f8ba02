/*
 * Creates, populates and removes an empire's colonized star systems and planets, including pirate
 * lairs, and turns a razed system into either a full removal or a lost colony. Colonization looks
 * at every system registered at the node's position and reuses or takes over their planet
 * entities. It then binds the planets to this empire's system and moves populations in before
 * raising events. Creation goes through InitializeColonizedStarSystem, which registers the system
 * in both repositories. Removal reverses that work in RemoveColonizedStarSystemAndPlanets. A
 * server-side turn step also posts orders that attach a mothership to the home system and colonize
 * planets at exploited systems.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using UnityEngine;
using Cyrotor.Unity.Simulation.Advanced;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable<SpaceRoots>, IEnumerable
{
	/// <summary>
	/// Builds a pirate lair aimed at targetEmpireIndex and runs the shared system setup on it. It
	/// then marks every other system at the node as decaying, with this empire as the cause. It
	/// also destroys any mining probe on the node's planets and gives the lair a random offense and
	/// defense program from the hacking service.
	/// </summary>
	public PirateLair CreatePirateLair(StarSystemNode node, GameEntityGUID lairGUID, GameEntityGUID hangarGUID, int targetEmpireIndex)
	{
		PirateLair pirateLair = new PirateLair(lairGUID, base.Empire, node, targetEmpireIndex);
		this.InitializeColonizedStarSystem(pirateLair, hangarGUID);
		// Adds a zero-count entry for each affinity this department tracks, so the lair's
		// population table has every affinity before any unit arrives.
		foreach (KeyValuePair<StaticString, Population> keyValuePair in this.PopulationsByAffinity)
		{
			pirateLair.AddPopulation(keyValuePair.Key, 0, null, true, false, null);
		}
		// The lair starts with full manpower rather than an empty stock.
		pirateLair.SetLocalManpowerStock(pirateLair.GetMaximumLocalManpower());
		node.NotifyColonizationChanged();
		node.NotifyOrbitEntitiesCollectionChanged(CollectionChangeAction.Add, pirateLair);
		IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
		IEnumerable<ColonizedStarSystem> values = service.GetValues(node.NodePosition);
		foreach (ColonizedStarSystem colonizedStarSystem in values)
		{
			// The lair itself is also at this position and is skipped, so only neighbouring
			// systems get a decay cause.
			if (colonizedStarSystem != pirateLair)
			{
				colonizedStarSystem.SetEmpireWhoCausedDecay(this.Empire, this.Empire, true);
			}
		}
		for (int i = 0; i < node.Planets.Count; i++)
		{
			MiningProbe miningProbe = node.Planets[i].MiningProbe;
			if (miningProbe != null)
			{
				// Each probe is destroyed through its owner's treasury, which may be another
				// empire's agency.
				DepartmentOfTheTreasury agency = miningProbe.Empire.GetAgency<DepartmentOfTheTreasury>();
				Game.AssertNotNull(agency);
				agency.DestroyMiningProbe(miningProbe);
			}
		}
		IHackingService service2 = Services.GetService<IHackingService>();
		Game.AssertNotNull(service2);
		StaticString staticString;
		StaticString defenseProgram;
		service2.GetRandomPiratePrograms(out staticString, out defenseProgram);
		pirateLair.OffenseProgram = staticString;
		pirateLair.DefenseProgram = defenseProgram;
		return pirateLair;
	}

	/// <summary>
	/// Reads the parent system before the planet is unregistered and unbound, because the planet
	/// must then be taken out of that system. Release and Dispose come last, once no registry or
	/// system refers to the planet.
	/// </summary>
	public void RemoveColonizedPlanet(ColonizedPlanet colonizedPlanet)
	{
		ColonizedStarSystem colonizedStarSystem = colonizedPlanet.ColonizedStarSystem;
		this.gameEntityRepository.Target.Unregister(colonizedPlanet);
		colonizedStarSystem.RemovePlanetColonized(colonizedPlanet);
		colonizedPlanet.Decolonize();
		colonizedPlanet.Release();
		colonizedPlanet.Dispose();
	}

	/// <summary>
	/// Fully deletes a system: it razes the system, marks it destroyed, removes its planets, then
	/// detaches it from the hero, production queue, hangar and council. It then drops it from the
	/// empire, the local and lost lists and both repositories. Last, it notifies the node and the
	/// trading service.
	/// </summary>
	public void RemoveColonizedStarSystemAndPlanets(ColonizedStarSystem colonizedStarSystem)
	{
		if (colonizedStarSystem == null)
		{
			throw new NullReferenceException("colonizedStarSystem");
		}
		colonizedStarSystem.Raze();
		colonizedStarSystem.MarkAsDestroyed();
		Game.Log("[Colo] [Empire#{0}] System {1} ({2}) Removed.", new object[]
		{
			base.Empire.Index,
			colonizedStarSystem.LocalizedName,
			colonizedStarSystem.GUID
		});
		// Walks backwards because RemoveColonizedPlanet takes each planet out of PlanetsColonized,
		// which keeps the lower indices valid.
		for (int i = colonizedStarSystem.PlanetsColonized.Count - 1; i >= 0; i--)
		{
			ColonizedPlanet colonizedPlanet = colonizedStarSystem.PlanetsColonized[i];
			this.RemoveColonizedPlanet(colonizedPlanet);
		}
		if (colonizedStarSystem.AssignedHero != null)
		{
			// Clears the assigned hero's role so the hero is not left tied to a disposed system.
			colonizedStarSystem.AssignedHero.SetRole(null, false);
		}
		if (this.departmentOfIndustry != null)
		{
			this.departmentOfIndustry.RemoveQueueFrom<ColonizedStarSystem>(colonizedStarSystem);
		}
		DepartmentOfDefense agency = this.empire.GetAgency<DepartmentOfDefense>();
		if (agency != null)
		{
			agency.RemoveHangarFrom<ColonizedStarSystem>(colonizedStarSystem);
		}
		DepartmentOfDomesticAffairs agency2 = this.empire.GetAgency<DepartmentOfDomesticAffairs>();
		if (agency2 != null)
		{
			agency2.RemoveCouncilFrom<ColonizedStarSystem>(colonizedStarSystem);
		}
		colonizedStarSystem.SetMigrationDirty();
		base.Empire.RemoveChild(colonizedStarSystem);
		this.RemoveStarSystem(colonizedStarSystem);
		this.starSystemsLost.Remove(colonizedStarSystem);
		this.colonizedStarSystemRepository.Target.Unregister(colonizedStarSystem);
		this.gameEntityRepository.Target.Unregister(colonizedStarSystem);
		colonizedStarSystem.Node.NotifyColonizationChanged();
		// The node is told its orbit entities changed, passing Remove since the system is being
		// removed.
		colonizedStarSystem.Node.NotifyOrbitEntitiesCollectionChanged(CollectionChangeAction.Remove, colonizedStarSystem);
		// Release and Dispose run only after every registry and notification has dropped the
		// system.
		colonizedStarSystem.Release();
		colonizedStarSystem.Dispose();
		this.empire.Refresh(false);
		ITradingManagementService service = Services.GetService<ITradingManagementService>();
		Game.AssertNotNull(service);
		service.NotifyColonizationChanged();
	}

	/// <summary>
	/// Colonizes planet for this empire and always returns true; an unknown final system state
	/// throws instead. Other empires' systems at the same node are searched, and the target
	/// planet's existing entity is reused when one exists. For a colony-level request, the other
	/// planets of a foreign system at the node are taken over too.
	/// </summary>
	public bool ColonizePlanetAndStarSystem(Planet planet, GameEntityGUID colonizedStarSystemGUID, GameEntityGUID colonizedPlanetGUID, GameEntityGUID hangarGUID, TransitingPopulation[] populationToTransfer = null, StarSystemState starSystemState = StarSystemState.Outpost, TransitingPopulation[] additionalPopulation = null, ColonizationContext context = ColonizationContext.None, bool silent = false)
	{
		// An Outpost request becomes a Colony when any system at the node is neither Outpost nor
		// Ghost. For example, joining a node that already holds another empire's colony gives this
		// empire a colony rather than an outpost.
		if (starSystemState == StarSystemState.Outpost)
		{
			IEnumerable<ColonizedStarSystem> values = this.colonizedStarSystemRepository.Target.GetValues(planet.StarSystemNode.NodePosition);
			foreach (ColonizedStarSystem colonizedStarSystem in values)
			{
				if (colonizedStarSystem.State != StarSystemState.Outpost && colonizedStarSystem.State != StarSystemState.Ghost)
				{
					starSystemState = StarSystemState.Colony;
					break;
				}
			}
		}
		ColonizedStarSystem empireSystem = null;
		ColonizedStarSystem foreignSystem = null;
		ColonizedPlanet colonizedPlanet = null;
		List<ColonizedPlanet> planetsToTransfer = new List<ColonizedPlanet>();
		// Ghost and non-ghost systems at one node are kept apart: a ghost request looks only at
		// ghost systems, and any other request skips them.
		bool isGhostRequest = starSystemState == StarSystemState.Ghost;
		IEnumerable<ColonizedStarSystem> nodeSystems = this.colonizedStarSystemRepository.Target.GetValues(planet.StarSystemNode.NodePosition);
		foreach (ColonizedStarSystem nodeSystem in nodeSystems)
		{
			bool isGhostSystem = nodeSystem.State == StarSystemState.Ghost;
			if (isGhostRequest != isGhostSystem)
			{
				continue;
			}
			if (nodeSystem.Empire == this.Empire)
			{
				empireSystem = nodeSystem;
			}
			else if (starSystemState != StarSystemState.Outpost && starSystemState != StarSystemState.Ghost)
			{
				foreignSystem = nodeSystem;
				// Reverse walk because planets are removed from the foreign system while
				// iterating. The target planet is skipped here and handled by the
				// GetColonizedPlanet step below.
				for (int i = nodeSystem.PlanetsColonized.Count - 1; i >= 0; i--)
				{
					ColonizedPlanet foreignPlanet = nodeSystem.PlanetsColonized[i];
					if (!(foreignPlanet.Planet != planet))
						continue;
					nodeSystem.RemovePlanetColonized(foreignPlanet);
					planetsToTransfer.Add(foreignPlanet);
				}
			}
			// The target planet's existing entity, whether it is in this empire's or a foreign
			// system, is unbound and detached so it can be rebound below.
			ColonizedPlanet existingColonizedPlanet = nodeSystem.GetColonizedPlanet(planet);
			if (existingColonizedPlanet != null)
			{
				colonizedPlanet = existingColonizedPlanet;
				existingColonizedPlanet.Unbind();
				nodeSystem.RemovePlanetColonized(existingColonizedPlanet);
			}
		}
		// Without a system of our own at the node, one is built: from the foreign system's model
		// when one was found, otherwise fresh at the node position.
		bool isNewSystem = empireSystem == null;
		if (isNewSystem)
		{
			if (foreignSystem != null)
			{
				empireSystem = this.CreateStarSystemAndTransferPlanetsAndPopulationsFromModel(foreignSystem, colonizedStarSystemGUID, hangarGUID, false);
			}
			else
			{
				empireSystem = this.CreateColonizedStarSystem(colonizedStarSystemGUID, planet.StarSystemNode.NodePosition, hangarGUID, starSystemState);
			}
			Game.AssertNotNull(empireSystem);
		}
		else if (empireSystem.State == StarSystemState.Lost)
		{
			// An own system found in Lost state is brought back as a colony instead of being
			// created again.
			this.SetColonizedStarSystemFromLostStateToColony(empireSystem, hangarGUID);
		}
		// A new planet entity is created only when no system at the node already held one for this
		// planet, and the GUID must then be valid.
		if (colonizedPlanet == null)
		{
			Game.Assert(colonizedPlanetGUID.IsValid, "Invalid ColonizedPlanetGUID");
			colonizedPlanet = new ColonizedPlanet(colonizedPlanetGUID, empireSystem, planet);
			colonizedPlanet.Bind(empireSystem, true);
			this.gameEntityRepository.Target.Register(colonizedPlanet);
			colonizedPlanet.Load();
		}
		else
		{
			colonizedPlanet.Bind(empireSystem, true);
		}
		empireSystem.AddColonizedPlanet(colonizedPlanet);
		for (int j = 0; j < planetsToTransfer.Count; j++)
		{
			ColonizedPlanet transferredPlanet = planetsToTransfer[j];
			transferredPlanet.Bind(empireSystem, true);
			empireSystem.AddColonizedPlanet(transferredPlanet);
		}
		// Updates the set of colonized planet types that HasColonizedPlanetType checks.
		this.AddColonizedPlanetTypesFromSystem(empireSystem);
		if (populationToTransfer != null && populationToTransfer.Length > 0)
		{
			for (int k = 0; k < populationToTransfer.Length; k++)
			{
				TransitingPopulation transitingPopulation = populationToTransfer[k];
				// An entry without a population definition is logged and skipped, and the loop
				// goes on with the remaining entries.
				if (transitingPopulation.PopulationDefinition == null)
				{
					Diagnostics.LogError("TransitingPopulation.PopulationDefinition is null when colonizing system #{0}", new object[]
					{
						empireSystem.GUID
					});
				}
				else
				{
					this.TransferPopulationOnStarSystem(empireSystem, populationToTransfer[k], colonizedPlanet, false, silent, null);
					Population populationByAffinity = empireSystem.GetPopulationByAffinity(populationToTransfer[k].Affinity);
					Game.AssertNotNull(populationByAffinity);
				}
			}
		}
		if (additionalPopulation != null)
		{
			for (int l = 0; l < additionalPopulation.Length; l++)
			{
				// Additional population always moves with silent set to false, whatever the caller
				// passed.
				this.TransferPopulationOnStarSystem(empireSystem, additionalPopulation[l], colonizedPlanet, false, false, null);
			}
		}
		// Makes sure the system has an entry, at count zero, for every affinity living on any of
		// its planets.
		for (int m = 0; m < empireSystem.PlanetsColonized.Count; m++)
		{
			ColonizedPlanet systemPlanet = empireSystem.PlanetsColonized[m];
			foreach (Population population in systemPlanet.PopulationsByAffinity.Values)
			{
				empireSystem.AddPopulation(population.Affinity, 0, null, true, false, null);
			}
		}
		((Game)this.gameService.Target.Game).Galaxy.NotifyPlanetColonization(this.empire, planet);
		this.empire.Refresh(false);
		planet.StarSystemNode.NotifyColonizationChanged();
		if (isNewSystem)
		{
			planet.StarSystemNode.NotifyOrbitEntitiesCollectionChanged(CollectionChangeAction.Add, empireSystem);
		}
		// Gives an empty new planet one unit when the system has more than one unit in total and
		// is not exploited. The first planet with more than one unit donates one unit of its first
		// affinity that has a positive count and is movable. For example, a donor with affinity A
		// at 0 and affinity B at 3 gives 1 of B, leaving 2.
		if (colonizedPlanet.PopulationCount == 0 && !(empireSystem is ExploitedStarSystem) && empireSystem.PopulationCount > 1)
		{
			for (int n = 0; n < empireSystem.PlanetsColonized.Count; n++)
			{
				ColonizedPlanet donorPlanet = empireSystem.PlanetsColonized[n];
				if (donorPlanet.PopulationCount > 1)
				{
					bool movedPopulation = false;
					foreach (KeyValuePair<StaticString, Population> keyValuePair in donorPlanet.PopulationsByAffinity)
					{
						Population value = keyValuePair.Value;
						if (value.Count > 0 && !value.IsUnmovable)
						{
							this.TransferPopulationFromPlanetToPlanet(donorPlanet, colonizedPlanet, new TransitingPopulation(value.Affinity, 1, false), StaticString.Empty, null);
							movedPopulation = true;
							break;
						}
					}
					if (movedPopulation)
					{
						break;
					}
				}
			}
		}
		// Events and the colonization video depend on the system's resulting state and on the
		// context; Quest context suppresses the video for outposts and ghosts.
		switch (empireSystem.State)
		{
		case StarSystemState.Colony:
			if (context == ColonizationContext.ColonizationByImprovement)
			{
				this.eventService.Target.Notify(new EventPlanetColonized(this.empire, empireSystem, colonizedPlanet));
			}
			if (context == ColonizationContext.ColonizationByFleet)
			{
				this.ShowColonizationVideo(colonizedPlanet);
			}
			break;
		case StarSystemState.Outpost:
			this.eventService.Target.Notify(new EventOutpostCreated(this.empire, empireSystem, colonizedPlanet));
			{
				IEnumerable<ColonizedStarSystem> otherNodeSystems = this.colonizedStarSystemRepository.Target.GetValues(planet.StarSystemNode.NodePosition);
				// Every other empire with a system at this node is told that an outpost now
				// competes with theirs.
				foreach (ColonizedStarSystem otherNodeSystem in otherNodeSystems)
				{
					if (otherNodeSystem.Empire != this.empire)
					{
						this.eventService.Target.Notify(new EventOutpostConcurrenced(otherNodeSystem.Empire, this.empire, otherNodeSystem));
					}
				}
				GameNode node = empireSystem.Node;
				// The owner of the node's roots, if any, is told a foreign outpost appeared on
				// their node.
				if (node.Roots.Owner != null)
				{
					this.eventService.Target.Notify(new EventNewForeignOutpostOnRootedNode(node.Roots.Owner, empireSystem.Empire, node));
				}
				if (context != ColonizationContext.Quest)
				{
					this.ShowColonizationVideo(colonizedPlanet);
				}
			}
			break;
		case StarSystemState.Ghost:
			this.eventService.Target.Notify(new EventGhostSystemCreated(this.empire, empireSystem, colonizedPlanet));
			this.eventService.Target.Notify(new EventColonyEstablished(this.empire, empireSystem));
			if (context != ColonizationContext.Quest)
			{
				this.ShowColonizationVideo(colonizedPlanet);
			}
			break;
		default:
			throw new ArgumentOutOfRangeException("StarSystemState");
		}
		if (context == ColonizationContext.Quest)
		{
			this.eventService.Target.Notify(new EventColonizationByQuest(this.empire, empireSystem, colonizedPlanet));
		}
		if (planet.StarSystemNode.DiscoveryStatuses != null)
		{
			// Colonizing marks the node as discovered for this empire when the node keeps
			// discovery statuses.
			planet.StarSystemNode.DiscoveryStatuses[this.empire.Index] = true;
		}
		ITradingManagementService service = Services.GetService<ITradingManagementService>();
		Game.AssertNotNull(service);
		service.NotifyColonizationChanged();
		IColonizedStarSystemRepositoryService service2 = Services.GetService<IColonizedStarSystemRepositoryService>();
		IEnumerable<ColonizedStarSystem> values4 = service2.GetValues(planet.StarSystemNode.NodePosition);
		// Clears the decay cause on every system at the node, this empire's included, undoing
		// marks such as those set when a pirate lair was created.
		foreach (ColonizedStarSystem colonizedStarSystem6 in values4)
		{
			colonizedStarSystem6.SetEmpireWhoCausedDecay(null, null, true);
		}
		return true;
	}

	public int CountMaxLevelColonizedStarSystem()
	{
		int maxLevelSystemCount = 0;
		IEnumerable<ColonizedStarSystem> allColonizedStarSystems = this.AllColonizedStarSystems;
		foreach (ColonizedStarSystem colonizedStarSystem in allColonizedStarSystems)
		{
			if (colonizedStarSystem.IsLevelMax)
			{
				maxLevelSystemCount++;
			}
		}
		return maxLevelSystemCount;
	}

	public bool HasColonizedPlanetType(StaticString planetType)
	{
		return this.colonizedPlanetTypes.Contains(planetType);
	}

	/// <summary>
	/// Razes a system on behalf of empire, shown to players as diplayedEmpire. It strips wonder
	/// improvements, records the decay cause and the current turn, and notifies commerce.
	/// UnbindStarSystem then decides between full removal and lost state.
	/// </summary>
	public void RazeColonizedStarSystem(ColonizedStarSystem colonizedStarSystem, Empire empire, Empire diplayedEmpire)
	{
		colonizedStarSystem.RemoveWonderImprovements(false);
		colonizedStarSystem.SetEmpireWhoCausedDecay(empire, diplayedEmpire, true);
		Game game = Game.GetGame();
		Game.AssertNotNull(game);
		colonizedStarSystem.TurnOfRaze = game.Turn;
		DepartmentOfCommerce.NotifyColonizedStarSystemUpdated(colonizedStarSystem);
		this.UnbindStarSystem(colonizedStarSystem);
	}

	/// <summary>
	/// Convenience overload that wraps a single transiting population in a one-element array and
	/// forwards it to the array version.
	/// </summary>
	private bool ColonizePlanetAndStarSystem(Planet planet, GameEntityGUID colonizedStarSystemGUID, GameEntityGUID colonizedPlanetGUID, GameEntityGUID hangarGUID, TransitingPopulation populationToTransfer = null, StarSystemState starSystemState = StarSystemState.Outpost, TransitingPopulation[] additionalPopulation = null, ColonizationContext context = ColonizationContext.None, bool silent = false)
	{
		return this.ColonizePlanetAndStarSystem(planet, colonizedStarSystemGUID, colonizedPlanetGUID, hangarGUID, new TransitingPopulation[]
		{
			populationToTransfer
		}, starSystemState, additionalPopulation, context, silent);
	}

	/// <summary>
	/// Returns null when this empire already has a system at the position, when the position is not
	/// a star system node, or when an outpost cannot be settled there. Otherwise it initializes the
	/// system, sets its state and gives it a production queue.
	/// </summary>
	private ColonizedStarSystem CreateColonizedStarSystem(GameEntityGUID starSystemGUID, NodePosition position, GameEntityGUID hangarGUID, StarSystemState state = StarSystemState.Outpost)
	{
		if (this.GetStarSystem(position, true) != null)
		{
			Game.LogError("[DepartmentOfTheInterior] Star system {0} is already registered.", new object[]
			{
				position
			});
			return null;
		}
		Game.AssertNotNull(this.positioningService);
		Game.AssertNotNull(this.positioningService.Target);
		StarSystemNode starSystemNode = this.positioningService.Target.GetGameNode(position) as StarSystemNode;
		if (starSystemNode == null)
		{
			return null;
		}
		if (state == StarSystemState.Outpost && !this.colonizedStarSystemRepository.Target.CanSettleOutpost(this.empire, position, null))
		{
			return null;
		}
		bool isGhost = state == StarSystemState.Ghost;
		// The last constructor flag is true for ghost systems, and also for an empire with a
		// hidden home system when this node is that home.
		bool visible = this.empire.HasHiddenHomeSystem && starSystemNode.HomeSystemEmpireIndex == this.empire.Index;
		ColonizedStarSystem colonizedStarSystem = new ColonizedStarSystem(starSystemGUID, this.empire, starSystemNode, true, isGhost || visible);
		this.InitializeColonizedStarSystem(colonizedStarSystem, hangarGUID);
		colonizedStarSystem.SetState(state);
		this.departmentOfIndustry.AddQueueTo<ColonizedStarSystem>(colonizedStarSystem);
		return colonizedStarSystem;
	}

	/// <summary>
	/// Shared setup for new systems and pirate lairs. The system is added to the local list and
	/// loaded before populations, hangar, vision, exploration and improvements are applied. It is
	/// registered in the repositories only after the empire has been refreshed with it as a child.
	/// </summary>
	private void InitializeColonizedStarSystem(ColonizedStarSystem colonizedStarSystem, GameEntityGUID hangarGUID)
	{
		this.AddStarSystem(colonizedStarSystem);
		colonizedStarSystem.Load();
		colonizedStarSystem.LoadGame(this.Game);
		// A faction with a major affinity gets a zero-count population entry for it, bound right
		// away to the empire's population.
		if (this.empire.Faction.MajorPopulationAffinity != null)
		{
			colonizedStarSystem.AddPopulation(this.empire.Faction.MajorPopulationAffinity.Affinity, 0, null, true, false, null);
			this.BindStarSystemPopulation(colonizedStarSystem);
		}
		// The hangar is attached only when a valid GUID was given.
		if (hangarGUID.IsValid)
		{
			base.Empire.GetAgency<DepartmentOfDefense>().AddHangarTo<ColonizedStarSystem>(colonizedStarSystem, hangarGUID);
		}
		colonizedStarSystem.SetVisionActive(true, true);
		colonizedStarSystem.SetVisionAndFogOfWarDirty();
		colonizedStarSystem.Node.Exploration.SetState(this.empire, EntityExploration.State.Owned);
		colonizedStarSystem.SetMigrationDirty();
		Game.Assert(this.eternalService != null && this.eternalService.IsAlive);
		// Eternal improvements already present on the node are attached to the new system.
		foreach (StarSystemImprovement improvement in this.eternalService.Target.GetEternalImprovements(colonizedStarSystem.Node))
		{
			this.AddStarSystemImprovement(colonizedStarSystem, improvement, false);
		}
		// Sets the property to 1 when the node is this empire's native home system and 0
		// otherwise.
		colonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.HasNativeHomeSystemOwner, (!(colonizedStarSystem.Node.HomeSystemEmpireIndex == this.empire.Index)) ? 0f : 1f);
		base.Empire.AddChild(colonizedStarSystem);
		this.empire.Refresh(false);
		this.colonizedStarSystemRepository.Target.Register(colonizedStarSystem);
		this.gameEntityRepository.Target.Register(colonizedStarSystem);
		colonizedStarSystem.RefreshHappinessStatus(false);
	}

	/// <summary>
	/// Server-side turn step that runs to completion on its first step. First, an empire still
	/// needing a home system tries to attach its first mothership fleet to HomeSystemNode. Then
	/// every exploited system posts a colonize order for each uncolonized, colonizable planet on
	/// its node.
	/// </summary>
	private IEnumerator GameServerState_Turn_Begin_ManageExploitedStarSystems(string context, string name)
	{
		Game.Assert(this.empire.PlayerControllers.Server != null, "Server-side function.");
		if (this.needsAHomeSystem)
		{
			Fleet fleet = null;
			DepartmentOfDefense agency = base.Empire.GetAgency<DepartmentOfDefense>();
			// The loop stops at the first fleet that contains a mothership.
			for (int i = 0; fleet == null && i < agency.Fleets.Count; i++)
			{
				if (Mothership.FleetContainsMothership(agency.Fleets[i]))
				{
					fleet = agency.Fleets[i];
				}
			}
			if (fleet != null)
			{
				EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(AttachMothershipFleetAction.ActionDefinitionReference);
				Game.AssertNotNull(entityActionDefinition);
				EntityActionContext context2 = entityActionDefinition.BuildEntityActionContext(fleet, new object[]
				{
					this.HomeSystemNode
				});
				// The attach order carries a callback for when the order completes, and one action
				// point goes to the mothership alongside it.
				if (context2 != null && entityActionDefinition.CanBeExecuted(fleet, context2, null, null))
				{
					Order order = new OrderEntityAction(base.Empire.Index, entityActionDefinition, fleet, context2);
					Ticket ticket = null;
					this.empire.PlayerControllers.Server.PostOrder(order, out ticket, new EventHandler<TicketRaisedEventArgs>(this.OnMothershipAttachedOnHomeSystem));
					Mothership mothershipInFleet = Mothership.GetMothershipInFleet(fleet);
					Order order2 = new OrderTransferResource(base.Empire.Index, mothershipInFleet.GUID, DepartmentOfTheTreasury.Resources.ActionPoint, 1f);
					this.empire.PlayerControllers.Server.PostOrder(order2);
				}
				// The flag is cleared once a mothership fleet exists, even if the attach action
				// could not run this turn.
				this.needsAHomeSystem = false;
			}
			else
			{
				Game.LogError("{0} has no home system and no mothership", new object[]
				{
					base.Empire
				});
			}
		}
		for (int j = 0; j < this.ColonizedStarSystems.Count; j++)
		{
			ExploitedStarSystem exploitedStarSystem = this.ColonizedStarSystems[j] as ExploitedStarSystem;
			if (exploitedStarSystem != null)
			{
				StarSystemNode node = exploitedStarSystem.Node;
				for (int k = 0; k < node.Planets.Count; k++)
				{
					Planet planet = node.Planets[k];
					if (!planet.IsColonized && planet.IsColonizable(this.empire, null))
					{
						OrderColonizeExploitedStarSystemPlanet order3 = new OrderColonizeExploitedStarSystemPlanet(this.empire.Index, planet.GUID, exploitedStarSystem.Mothership.GUID);
						exploitedStarSystem.Empire.PlayerControllers.Server.PostOrder(order3);
					}
				}
			}
		}
		yield break;
	}

	/// <summary>
	/// Outposts, ghosts and every system of a minor or pirate empire are deleted outright. A colony
	/// of any other empire is put into lost state instead: it leaves the empire's children and
	/// local list, and its entity stays registered.
	/// </summary>
	private void UnbindStarSystem(ColonizedStarSystem colonizedStarSystem)
	{
		if (colonizedStarSystem == null)
		{
			throw new NullReferenceException("colonizedStarSystem");
		}
		Game.Assert(colonizedStarSystem.State == StarSystemState.Colony || colonizedStarSystem.State == StarSystemState.Outpost || colonizedStarSystem.State == StarSystemState.Ghost, "Invalid ColonizedStarSystem State : {0}", new object[]
		{
			colonizedStarSystem.State
		});
		if (this.departmentOfDomesticAffairs != null)
		{
			// Population event modifiers are ended before the system's populations stop belonging
			// to the empire.
			foreach (KeyValuePair<StaticString, Population> keyValuePair in colonizedStarSystem.PopulationsByAffinity)
			{
				this.departmentOfDomesticAffairs.EndPopulationEventModifiersRelatedToPopulation(keyValuePair.Value);
			}
		}
		if (colonizedStarSystem.State == StarSystemState.Outpost || colonizedStarSystem.State == StarSystemState.Ghost || this.empire is MinorEmpire || this.empire is PirateEmpire)
		{
			this.RemoveColonizedStarSystemAndPlanets(colonizedStarSystem);
		}
		else
		{
			if (colonizedStarSystem.State == StarSystemState.Colony)
			{
				this.SetColonizedStarSystemInLostState(colonizedStarSystem);
				// Exploited systems keep their vision and construction queue when lost; other
				// colonies lose vision and have their queue cleared.
				if (!(colonizedStarSystem is ExploitedStarSystem))
				{
					colonizedStarSystem.SetVisionActive(false, false);
					colonizedStarSystem.SetVisionAndFogOfWarDirty();
					base.Empire.GetAgency<DepartmentOfIndustry>().ClearConstructionQueue<ColonizedStarSystem>(colonizedStarSystem, null);
				}
			}
			base.Empire.RemoveChild(colonizedStarSystem);
			this.RemoveStarSystem(colonizedStarSystem);
			this.empire.Refresh(false);
			ITradingManagementService service = Services.GetService<ITradingManagementService>();
			Game.AssertNotNull(service);
			service.NotifyColonizationChanged();
		}
	}
}
