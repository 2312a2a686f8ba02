/*
 * Manages an empire's interior department across its lifecycle and turn cycle: rebuilding state
 * after a save loads, tearing it down on release, and running per-frame and per-turn work. Loading
 * first resolves saved GUIDs into live objects, then rebuilds dependent state (populations, time
 * bubbles, roots) and finally prunes corrupted systems and applies game-speed descriptors.
 * Server-side work clears siege flags, posts decolonization, auto-upgrade and best-system orders,
 * and drains the pending lists it reads. Client-side work recomputes trade, leech and
 * orbiting-fleet values either on dirty flags every update or unconditionally at turn boundaries,
 * and raises player notifications.
 */
#define DEBUG
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Cyrotor.Unity.Simulation.Advanced;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable<SpaceRoots>, IEnumerable
{
	protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
	{
		// The base load runs to completion before anything here, so repositories and services it
		// sets up can be used below.
		yield return base.OnLoadGame(game);
		base.Game = (global::Game)game;
		// A zero GUID means no home node was saved, and the home node is then left unset.
		if (this.serializeHomeSystemNodeGUID != GameEntityGUID.Zero)
		{
			StarSystemNode starSystemNode = this.gameEntityRepository.Target[this.serializeHomeSystemNodeGUID] as StarSystemNode;
			this.SetHomeSystemNode(starSystemNode);
		}
		this.majorEmpires = this.Game.EnumerableMajorEmpires.ToArray<MajorEmpire>();
		// Each system is refreshed before its happiness status, so happiness is computed from
		// freshly refreshed values.
		for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
		{
			this.ColonizedStarSystems[i].Refresh(false);
			this.ColonizedStarSystems[i].RefreshHappinessStatus(false);
		}
		// Registers every improvement of every colonized system with the entity repository, so
		// later GUID lookups can resolve them.
		for (int j = 0; j < this.ColonizedStarSystems.Count; j++)
		{
			ReadOnlyCollection<StarSystemImprovement> starSystemImprovements = this.ColonizedStarSystems[j].StarSystemImprovements;
			for (int k = 0; k < starSystemImprovements.Count; k++)
			{
				StarSystemImprovement loadedImprovement = starSystemImprovements[k];
				this.gameEntityRepository.Target.Register(loadedImprovement);
			}
		}
		// Each pirate empire that has an interior department gets a population for every major and
		// minor affinity of this empire's faction; null affinity data is skipped.
		using (IEnumerator<PirateEmpire> enumerator = base.Game.EnumerablePirateEmpires.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				PirateEmpire pirateEmpire = enumerator.Current;
				DepartmentOfTheInterior agency = pirateEmpire.GetAgency<DepartmentOfTheInterior>();
				if (!(agency == null))
				{
					if (empire.Faction.MajorPopulationAffinity != null)
					{
						agency.CreatePopulation(empire.Faction.MajorPopulationAffinity.Affinity);
					}
					if (empire.Faction.MinorPopulationAffinities != null)
					{
						for (int l = 0; l < empire.Faction.MinorPopulationAffinities.Length; l++)
						{
							agency.CreatePopulation(empire.Faction.MinorPopulationAffinities[l].Affinity);
						}
					}
				}
			}
		}
		// Population bonuses, time bubbles and roots are rebuilt only after all populations above
		// exist.
		this.UpdatePopulationCollectionBonuses(true);
		this.LoadTimeBubbles();
		this.LoadRoots((global::Game)game);
		// Walks backwards so indices still to be visited stay valid if the removal below shrinks
		// this list.
		for (int i2 = this.ColonizedStarSystems.Count - 1; i2 >= 0; i2--)
		{
			ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i2];
			// Only plain ColonizedStarSystem instances are checked, since the exact type match
			// excludes subclasses; a colony with zero colonized planets is treated as corrupted
			// and removed.
			if (colonizedStarSystem.PlanetsColonized.Count == 0 && colonizedStarSystem.State == StarSystemState.Colony && colonizedStarSystem.GetType() == typeof(ColonizedStarSystem))
			{
				Diagnostics.LogError("Star system {0} of empire {1} is corrupted", new object[]
				{
					colonizedStarSystem.LocalizedName,
					colonizedStarSystem.EmpireIndex
				});
				this.RemoveColonizedStarSystemAndPlanets(colonizedStarSystem);
			}
		}
		IDatabase<SimulationDescriptor> descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
		global::Game.AssertNotNull(descriptorDatabase);
		SimulationDescriptor simulationDescriptor;
		// The descriptor name is built from the game speed, for example a speed named Fast gives
		// "PlanetGameSpeedFast". If no such descriptor exists, no planet is changed.
		if (descriptorDatabase.TryGetValue(string.Format("PlanetGameSpeed{0}", ((global::Game)game).GameSpeed), out simulationDescriptor))
		{
			// Every colonized planet in every system has its speed descriptor swapped, and each
			// system is refreshed once, after all of its planets are swapped.
			foreach (ColonizedStarSystem speedSwappedSystem in this.AllColonizedStarSystems)
			{
				for (int m = 0; m < speedSwappedSystem.PlanetsColonized.Count; m++)
				{
					speedSwappedSystem.PlanetsColonized[m].SwapDescriptor(simulationDescriptor);
				}
				speedSwappedSystem.Refresh(false);
			}
		}
		IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
		global::Game.AssertNotNull(service);
		// Turns the saved quest-effect GUIDs into live objects. An effect that can't be found is
		// logged and skipped, so the live list may be shorter than the saved one.
		for (int i3 = 0; i3 < this.serializableQuestEffectsAffectingPopulation.Count; i3++)
		{
			QuestEffect item;
			if (!service.TryGetValue<QuestEffect>(this.serializableQuestEffectsAffectingPopulation[i3], out item))
			{
				global::Game.LogError("Could not retrieve QuestEffect #{0}", new object[]
				{
					this.serializableQuestEffectsAffectingPopulation[i3]
				});
			}
			else
			{
				this.questEffectsAffectingPopulation.Add(item);
			}
		}
		IDatabase<PopulationLossResourceGainDefinition> populationLossGainDatabase = Databases.GetDatabase<PopulationLossResourceGainDefinition>(false);
		global::Game.AssertNotNull(populationLossGainDatabase);
		// Caches all loss-to-gain definitions once, so later lookups need no database access.
		this.populationLossResourceGainDefinitions = populationLossGainDatabase.GetValues();
		yield break;
	}

	protected override void OnRelease()
	{
		base.OnRelease();
		this.eventService = null;
		this.majorEmpires = null;
		// Each time bubble is released before it is disposed, and its slot is nulled before the
		// list is cleared.
		for (int i = 0; i < this.timeBubbles.Count; i++)
		{
			this.timeBubbles[i].Release();
			this.timeBubbles[i].Dispose();
			this.timeBubbles[i] = null;
		}
		this.timeBubbles.Clear();
		// The uniques object is detached from the empire before disposal so the empire keeps no
		// child that is already disposed.
		if (this.uniques != null)
		{
			if (base.Empire != null)
			{
				base.Empire.RemoveChild(this.uniques);
			}
			this.uniques.Dispose();
			this.uniques = null;
		}
		// This handler is unsubscribed only for minor empires with a home node, matching the only
		// case in which it is expected to be subscribed.
		if (this.HomeSystemNode != null && this.empire != null && this.empire is MinorEmpire)
		{
			this.HomeSystemNode.SystemWhichInfluencesChanged -= this.MinorHomeSystemNode_SystemWhichInfluencesChanged;
		}
		// Removing with new delegate instances works because .NET delegates compare equal when
		// target and method match. Each pairing of definition type and handler here must mirror
		// the registration exactly, or the handler stays attached.
		if (this.departmentOfIndustry != null)
		{
			this.departmentOfIndustry.RemoveConstructionChangeEventHandler<AnomalyReductionDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_AnomalyReductionConstructionchange));
			this.departmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetColonizationConstructibleElement>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_PlanetColonizationConstructionchange));
			this.departmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetCuriosityExpeditionDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_PlanetCuriosityExpeditionConstructionchange));
			this.departmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_PlanetImprovementConstructionchange));
			this.departmentOfIndustry.RemoveConstructionChangeEventHandler<PlanetTerraformationDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_PlanetTerraformationConstructionchange));
			this.departmentOfIndustry.RemoveConstructionChangeEventHandler<Recipe>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_RecipeConstructionchange));
			this.departmentOfIndustry.RemoveConstructionChangeEventHandler<StarSystemDecolonizeImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_StarSystemResourceImprovementConstructionchange));
			this.departmentOfIndustry.RemoveConstructionChangeEventHandler<StarSystemImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_StarSystemImprovementConstructionchange));
			this.departmentOfIndustry.RemoveConstructionChangeEventHandler<TradeCompanyHeadquartersStarSystemImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_StarSystemImprovementConstructionchange));
			this.departmentOfIndustry.RemoveConstructionChangeEventHandler<TradeCompanySubsidiaryStarSystemImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_StarSystemImprovementConstructionchange));
			this.departmentOfIndustry.RemoveConstructionChangeEventHandler<StarSystemPopulationTransformImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_StarSystemPopulationTransformImprovementConstructionChange));
			this.departmentOfIndustry.RemoveConstructionChangeEventHandler<StarSystemResourceImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_StarSystemResourceImprovementConstructionchange));
			this.departmentOfIndustry.RemoveConstructionChangeEventHandler<StarSystemTimeBubbleImprovementDefinition>(new DepartmentOfIndustry.ConstructionChangeEventHandler(this.DepartmentOfIndustry_StarSystemTimeBubbleImprovementConstructionChange));
		}
		if (this.departmentOfForeignAffairs != null)
		{
			this.departmentOfForeignAffairs.OnDiplomaticAbilityChanged -= this.DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
			this.departmentOfForeignAffairs = null;
		}
		if (this.departmentOfScience != null)
		{
			this.departmentOfScience.TechnologyUnlocked -= this.DepartmentOfScience_TechnologyUnlocked;
			this.departmentOfScience = null;
		}
		this.departmentOfTheTreasury = null;
		this.departmentOfDomesticAffairs = null;
		// Populations are disposed before the dictionary is cleared, because clearing alone would
		// drop them undisposed.
		foreach (Population population in this.populationsByAffinity.Values)
		{
			population.Dispose();
		}
		this.populationsByAffinity.Clear();
		this.gameEntityRepository = null;
		this.colonizedStarSystemRepository = null;
		this.positioningService = null;
		this.gameService = null;
		this.eternalService = null;
		this.timeBubbleRepositoryService = null;
		this.starSystems.Clear();
		this.starSystemsLost.Clear();
		this.nodeExplorationStates = null;
		this.nodeExplorationStatesProgress = null;
		// The validator is unregistered only while the end-turn service is still alive.
		if (this.endTurnService != null && this.endTurnService.IsAlive)
		{
			this.endTurnService.Target.UnregisterValidator(new Func<bool, bool>(this.EndTurnValidator));
			this.endTurnService = null;
		}
		if (this.interpreterContext != null)
		{
			this.interpreterContext.Clear();
			this.interpreterContext = null;
		}
		if (this.lostSystemsSimulationWrapper != null)
		{
			this.lostSystemsSimulationWrapper.Dispose();
			this.lostSystemsSimulationWrapper = null;
		}
		this.failureInfoCache.Clear();
		this.questEffectsAffectingPopulation.Clear();
		this.roots.Clear();
		if (this.influenceConversionGainInterpreterContext != null)
		{
			this.influenceConversionGainInterpreterContext.Clear();
		}
		// These two contexts are static and shared by every instance, so they are cleared here but
		// not set to null.
		if (DepartmentOfTheInterior.growthInterpreterContext != null)
		{
			DepartmentOfTheInterior.growthInterpreterContext.Clear();
		}
		if (DepartmentOfTheInterior.planetScoreInterpreterContext != null)
		{
			DepartmentOfTheInterior.planetScoreInterpreterContext.Clear();
		}
		this.populationLossResourceGainDefinitions = null;
	}

	private void ServerUpdate()
	{
		// Reads the global flag once, so a request to redo every siege covers every system in this
		// pass before the flag is reset at the end.
		bool allSystemsSiegeDirty = this.AllSystemsSiegeDirty;
		for (int i = 0; i < this.starSystems.Count; i++)
		{
			ColonizedStarSystem ownedSystem = this.starSystems[i];
			// The dirty flag is cleared before the siege start is attempted, so each system's
			// start is attempted once per request.
			if (allSystemsSiegeDirty || ownedSystem.SiegeDirty)
			{
				ownedSystem.SiegeDirty = false;
				ownedSystem.ServerStartSiegeIFN();
			}
		}
		// Second pass: systems owned by other empires whose influencing system belongs to this
		// empire also get their siege start attempted here.
		if (this.colonizedStarSystemRepository.Target != null)
		{
			MultiMap<NodePosition, ColonizedStarSystem> unsafe_ColonizedStarSystems = this.colonizedStarSystemRepository.Target.Unsafe_ColonizedStarSystems;
			foreach (KeyValuePair<NodePosition, List<ColonizedStarSystem>> keyValuePair in unsafe_ColonizedStarSystems)
			{
				for (int j = 0; j < keyValuePair.Value.Count; j++)
				{
					ColonizedStarSystem influencedSystem = keyValuePair.Value[j];
					if ((allSystemsSiegeDirty || influencedSystem.SiegeDirty) && influencedSystem.Empire != base.Empire && influencedSystem.SystemWhichInfluences != null && influencedSystem.SystemWhichInfluences.Empire == base.Empire)
					{
						influencedSystem.SiegeDirty = false;
						influencedSystem.ServerStartSiegeIFN();
					}
				}
			}
		}
		this.AllSystemsSiegeDirty = false;
	}

	/// <summary>
	/// Work per system is driven by its own dirty flags. Each flag is reset only after its
	/// recomputation, so a clean system costs only the flag checks.
	/// </summary>
	private void ClientUpdate()
	{
		for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
			if (colonizedStarSystem.IntermediateTradingRouteIncomeDirty)
			{
				DepartmentOfCommerce.UpdateIntermediateTradingRoutesIncome(colonizedStarSystem);
				colonizedStarSystem.IntermediateTradingRouteIncomeDirty = false;
			}
			if (colonizedStarSystem.LeechDirty)
			{
				TransferResourcesFleetAction.UpdateLeechValues(colonizedStarSystem);
				colonizedStarSystem.LeechDirty = false;
			}
			if (colonizedStarSystem.OrbitingFleetEffectsDirty)
			{
				colonizedStarSystem.UpdateOrbitingFleetEffects();
				colonizedStarSystem.OrbitingFleetEffectsDirty = false;
			}
		}
		// Migration runs after all systems' values are up to date.
		this.ClientUpdateMigration();
	}

	private bool EndTurnValidator(bool force)
	{
		bool canEndTurn = true;
		IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
		global::Game.Assert(service != null);
		// The checks run only for the local active player's own empire and only when ending the
		// turn is not forced; otherwise the result is always true.
		if (service.ActivePlayerController.Empire == base.Empire && !force)
		{
			for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
			{
				ColonizedStarSystem outpostSystem = this.ColonizedStarSystems[i];
				// Only outposts with no migration source are checked, and only on turns where
				// TurnsSpentWithoutAColony is a multiple of 5 (0, 5, 10, ...). This keeps the
				// event from repeating every turn.
				if (outpostSystem.State == StarSystemState.Outpost && outpostSystem.OutpostMigrationSource == null && outpostSystem.TurnsSpentWithoutAColony % 5 == 0)
				{
					bool hasMigrationProvider = false;
					for (int j = 0; j < this.ColonizedStarSystems.Count; j++)
					{
						ColonizedStarSystem migrationSourceSystem = this.ColonizedStarSystems[j];
						if (migrationSourceSystem.CanEmigrateToOutpost(outpostSystem, null))
						{
							hasMigrationProvider = true;
							break;
						}
					}
					// When at least one owned system can emigrate to the outpost, an event is
					// raised and the turn end is blocked. Every matching outpost raises its own
					// event.
					if (hasMigrationProvider)
					{
						this.eventService.Target.Notify(new EventOutpostHasNoMigrationProvider(this.empire, outpostSystem));
						canEndTurn = false;
					}
				}
			}
			// An unused time bubble also blocks ending the turn. The AND keeps any earlier
			// blocking.
			canEndTurn &= !this.NotifyUnusedTimeBubble();
		}
		return canEndTurn;
	}

	/// <summary>
	/// The enumerator is disposed in finally, even if an ownership update throws.
	/// </summary>
	private IEnumerator GameClientState_Turn_End_UpdateOwnership(string context, string name)
	{
		IEnumerator<ColonizedStarSystem> enumerator = this.AllColonizedStarSystems.GetEnumerator();
		try
		{
			while (enumerator.MoveNext())
			{
				ColonizedStarSystem colonizedStarSystem = enumerator.Current;
				colonizedStarSystem.UpdateOwnership(false);
			}
		}
		finally
		{
			if (enumerator != null)
			{
				enumerator.Dispose();
			}
		}
		yield break;
	}

	private IEnumerator GameClientState_Turn_End_RevealTraitors(string context, string name)
	{
		for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
			// Traitors are revealed only where the property reaches 1 or more. For example 0.9
			// reveals nothing and 1.0 reveals all of them.
			if (colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SeesTraitors) >= 1f)
			{
				colonizedStarSystem.RevealAllTraitors(false);
			}
		}
		yield break;
	}

	private IEnumerator GameClientState_Turn_End_ComputeLostSystemsDecay(string context, string name)
	{
		// Walks backwards because a decayed system is removed during the loop.
		for (int i = this.starSystemsLost.Count - 1; i >= 0; i--)
		{
			ColonizedStarSystem colonizedStarSystem = this.starSystemsLost[i];
			if (colonizedStarSystem.ClientComputeDecay())
			{
				// Trading-company structures at the node are destroyed before the system is
				// removed, while its node position is still at hand.
				DepartmentOfCommerce agency = this.empire.GetAgency<DepartmentOfCommerce>();
				if (agency != null)
				{
					agency.DestroyTradingCompanyStructuresAtNodePosition(colonizedStarSystem.NodePosition);
				}
				this.RemoveColonizedStarSystemAndPlanets(colonizedStarSystem);
			}
		}
		yield break;
	}

	private IEnumerator GameClientState_Turn_End_UpdateNeighbourEmpiresCount(string context, string name)
	{
		// Meant only for minor empires with a home node in a constellation; the asserts enforce
		// this.
		global::Game.Assert(this.empire is MinorEmpire);
		global::Game.AssertNotNull(this.HomeSystemNode);
		global::Game.AssertNotNull(this.HomeSystemNode.Constellation);
		List<int> minorEmpireIndexes = new List<int>();
		List<int> majorEmpireIndexes = new List<int>();
		using (IEnumerator<StarSystemNode> enumerator = this.HomeSystemNode.Constellation.StarSystemNodes.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				StarSystemNode star = enumerator.Current;
				// Counts distinct empire indices among all colonized systems in the home
				// constellation, this empire included. For example two systems of major empire 3
				// and one of major empire 5 give a major count of 2.
				foreach (ColonizedStarSystem colonizedStarSystem in this.colonizedStarSystemRepository.Target.GetValues(star.NodePosition))
				{
					if (colonizedStarSystem.Empire is MajorEmpire && !majorEmpireIndexes.Contains(colonizedStarSystem.Empire.Index))
					{
						majorEmpireIndexes.Add(colonizedStarSystem.Empire.Index);
					}
					else if (colonizedStarSystem.Empire is MinorEmpire && !minorEmpireIndexes.Contains(colonizedStarSystem.Empire.Index))
					{
						minorEmpireIndexes.Add(colonizedStarSystem.Empire.Index);
					}
				}
			}
		}
		this.Empire.SetPropertyBaseValue(SimulationProperties.Empire.NeighbouringMajorEmpiresCount, (float)majorEmpireIndexes.Count);
		this.Empire.SetPropertyBaseValue(SimulationProperties.Empire.NeighbouringMinorEmpiresCount, (float)minorEmpireIndexes.Count);
		// The base values only take effect after the empire is refreshed.
		this.Empire.Refresh(false);
		yield break;
	}

	private IEnumerator GameClientState_Turn_End_UpdateMigration(string context, string name)
	{
		// Marks everything dirty so this migration pass recomputes every system, not only the ones
		// already flagged.
		this.AllMigrationDirty = true;
		this.ClientUpdateMigration();
		yield break;
	}

	private IEnumerator GameClientState_Turn_Begin_NotifyLockedOutposts(string context, string name)
	{
		for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
			// Covers outposts that already hold population and have not been notified yet. The
			// flag below makes the notification a one-time event per outpost.
			if (colonizedStarSystem.State == StarSystemState.Outpost && colonizedStarSystem.PopulationCount > 0 && !colonizedStarSystem.OutpostLockedNotified)
			{
				if (this.eventService.Target != null)
				{
					// Outposts that turn into a colony automatically get a different event from
					// those that do not.
					if (colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.AutomaticallyTurnsIntoColony) > 0f)
					{
						this.eventService.Target.Notify(new EventOutpostLocked(this.empire, colonizedStarSystem));
					}
					else
					{
						this.eventService.Target.Notify(new EventOutpostLockedWithHonor(this.empire, colonizedStarSystem));
					}
				}
				// The flag is set even when no event service exists, so such an outpost is never
				// notified later.
				colonizedStarSystem.OutpostLockedNotified = true;
			}
		}
		yield break;
	}

	private IEnumerator GameClientState_Turn_Begin_NotifyFreeSuperColonization(string context, string name)
	{
		if (!this.empire.HasSuperColonizer)
		{
			yield break;
		}
		// The remaining-turns property is rounded up, so 0.3 counts as 1 turn and only a value of
		// 0 or less means the free colonization is available.
		int turnsBeforeFreeSuperColonization = Mathf.CeilToInt(this.Empire.GetPropertyValue(SimulationProperties.Empire.TurnsBeforeNextFreeSuperColonization));
		// Notifies only when the free colonization first becomes available. For example the values
		// 1, 0, 0 notify only on the second turn, because the stored flag is already true on the
		// third.
		if (turnsBeforeFreeSuperColonization <= 0 && !this.superColonizationWasFree)
		{
			IEventService service = Services.GetService<IEventService>();
			service.Notify(new EventEmpireFreeSuperColonization(this.empire));
		}
		this.superColonizationWasFree = (turnsBeforeFreeSuperColonization <= 0);
		yield break;
	}

	private IEnumerator GameClientState_Turn_Begin_UpdateSystemsValues(string context, string name)
	{
		for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
			// Unlike ClientUpdate, this recomputes every system at turn start whatever its dirty
			// flags are.
			DepartmentOfCommerce.UpdateIntermediateTradingRoutesIncome(colonizedStarSystem);
			TransferResourcesFleetAction.UpdateLeechValues(colonizedStarSystem);
			colonizedStarSystem.UpdateOrbitingFleetEffects();
		}
		yield break;
	}

	private IEnumerator GameServerState_Turn_Begin_UpdateBestSystem(string context, string name)
	{
		// An existing best system that is still a colony is kept; otherwise the server posts an
		// order to pick a new one.
		if (this.BestSystem != null && this.BestSystem.State == StarSystemState.Colony)
		{
			yield break;
		}
		Order order = new OrderUpdateBestSystem(this.empire.Index);
		this.empire.PlayerControllers.Server.PostOrder(order);
		yield break;
	}

	private IEnumerator GameServerState_Turn_Begin_ClearGhostSpawnedFleets(string context, string name)
	{
		for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
		{
			// Clears each system's last spawned fleet so no reference carries over into the new
			// turn.
			this.ColonizedStarSystems[i].LastSpawnedFleet = null;
		}
		yield break;
	}

	private IEnumerator GameClientState_Turn_End_UpdateSystemsValues(string context, string name)
	{
		for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
			DepartmentOfCommerce.UpdateIntermediateTradingRoutesIncome(colonizedStarSystem);
			TransferResourcesFleetAction.UpdateLeechValues(colonizedStarSystem);
			colonizedStarSystem.UpdateOrbitingFleetEffects();
		}
		yield break;
	}

	private IEnumerator GameClientState_Turn_Begin_NotifyAvailablePopulationBoosts(string context, string name)
	{
		IPopulationsManagementService service = Services.GetService<IPopulationsManagementService>();
		global::Game.AssertNotNull(service);
		foreach (KeyValuePair<StaticString, Population> keyValuePair in this.PopulationsByAffinity)
		{
			// Only populations with members and no active boost are checked, and an event is
			// raised only when the boost cost could be paid.
			if (keyValuePair.Value.Count > 0)
			{
				StaticString populationAffinityName = keyValuePair.Key;
				if (service.GetPopulationBoost(this.empire, populationAffinityName) == null)
				{
					ResourceStock populationBoostCost = service.GetPopulationBoostCost(this.empire, populationAffinityName);
					// The cost is negated into a withdrawal, for example a stock of 50 gives -50.
					// The amount is passed by ref, so the treasury check may adjust it.
					float transferAmount = -populationBoostCost.Stock;
					if (this.departmentOfTheTreasury.IsTransferOfResourcePossible(this.empire, populationBoostCost.ResourceName, ref transferAmount))
					{
						global::Game.Assert(this.eventService != null && this.eventService.IsAlive);
						this.eventService.Target.Notify(new EventPopulationBoostAvailable(this.empire, populationAffinityName));
					}
				}
			}
		}
		yield break;
	}

	private IEnumerator GameServerState_Turn_Ended_AutoDiscoverCuriosities(string context, string name)
	{
		for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
			colonizedStarSystem.ServerAutoDiscoverCuriosities();
		}
		yield break;
	}

	private IEnumerator GameServerState_Turn_Ended_SendInteriorPendingOrders(string context, string name)
	{
		for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
		{
			ColonizedStarSystem colonizedStarSystem = this.ColonizedStarSystems[i];
			// Supervisors finish their turn before the pending lists below are drained.
			SystemSupervisor supervisor = colonizedStarSystem.Supervisor;
			if (supervisor != null)
			{
				supervisor.ServerEndTurn();
			}
		}
		bool canBuyOutposts = this.CanBuyOutposts;
		bool canUseRoots = this.CanUseRoots();
		for (int j = 0; j < this.pendingDecolonizations.Count; j++)
		{
			// The third argument is true only when neither outposts can be bought nor roots used.
			// The fourth passes whether outposts can be bought.
			OrderDecolonize decolonizeOrder = new OrderDecolonize(this.empire.Index, this.pendingDecolonizations[j], !canBuyOutposts && !canUseRoots, canBuyOutposts);
			this.empire.PlayerControllers.Server.PostOrder(decolonizeOrder);
		}
		// Each list is cleared right after its orders are posted, so every pending entry is sent
		// exactly once.
		this.pendingDecolonizations.Clear();
		for (int k = 0; k < this.pendingAutoUpgrades.Count; k++)
		{
			OrderUpdateAutoImprovements autoImprovementsOrder = new OrderUpdateAutoImprovements(this.pendingAutoUpgrades[k]);
			this.empire.PlayerControllers.Server.PostOrder(autoImprovementsOrder);
		}
		this.pendingAutoUpgrades.Clear();
		// Unlike the turn-begin check, a destroyed best system also triggers a new choice here.
		if (this.BestSystem == null || this.BestSystem.Destroyed || this.BestSystem.State != StarSystemState.Colony)
		{
			Order bestSystemOrder = new OrderUpdateBestSystem(this.empire.Index);
			this.empire.PlayerControllers.Server.PostOrder(bestSystemOrder);
		}
		yield break;
	}
}
