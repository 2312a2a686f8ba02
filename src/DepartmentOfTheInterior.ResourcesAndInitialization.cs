/*
 * Tracks an empire's colonized and lost star systems and their populations, and evaluates resource
 * formulas for them. It turns per-affinity population counts into percentages, starts and ends
 * colony boost effects as systems gain or lose colony status, and tears down systems and roots
 * when the empire is eliminated without authorization. TransferResources and
 * ComputeResourceAmounts share one interpreter context; each locks it, clears it and registers
 * fresh variables before evaluating, so values from an earlier call do not carry over.
 * OnInitialize resolves services and sibling agencies, subscribes construction handlers, creates
 * the Uniques and LostSystems wrappers and registers turn passes. OnLoad later rebuilds the system
 * lists from saved GUIDs, rebinds populations and restores the best system.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;

public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, IEnumerable<SpaceRoots>, IEnumerable
{
	/// <summary>
	/// Returns each affinity's share of PopulationCount as a percentage; for example, 30 out of a
	/// total of 120 gives 30 / 120 * 100 = 25. The values add up to 100 only when PopulationCount
	/// equals the sum of the per-affinity counts.
	/// </summary>
	public Dictionary<StaticString, float> GetAffinityScores()
	{
		Dictionary<StaticString, float> affinityScores = new Dictionary<StaticString, float>();
		float totalPopulationCount = this.PopulationCount;
		// An empty or negative total returns an empty dictionary rather than dividing by zero.
		if (totalPopulationCount <= 0f)
		{
			return affinityScores;
		}
		foreach (KeyValuePair<StaticString, Population> item in this.PopulationsByAffinity)
		{
			affinityScores.Add(item.Key, (float)item.Value.Count / totalPopulationCount * 100f);
		}
		return affinityScores;
	}

	/// <summary>
	/// Each boost effect starts only when its empire property is above zero, and each needs the
	/// development agency; if that agency is absent, no effect starts but the best-system check
	/// below still runs.
	/// </summary>
	public void OnSystemTurnedToColony(ColonizedStarSystem colonizedStarSystem)
	{
		if (this.empire.GetPropertyValue(SimulationProperties.Empire.BoostHappinessOnColonies) > 0f)
		{
			global::DepartmentOfDevelopment agency = base.empire.GetAgency<global::DepartmentOfDevelopment>();
			if (agency != null)
			{
				agency.StartTemporaryEffect("ColonyHappinessBoost", colonizedStarSystem);
			}
		}
		if (this.empire.GetPropertyValue(SimulationProperties.Empire.BoostColonyShipReduction) > 0f)
		{
			global::DepartmentOfDevelopment agency2 = base.empire.GetAgency<global::DepartmentOfDevelopment>();
			if (agency2 != null)
			{
				agency2.StartTemporaryEffect("ColonyExpansionBoost", colonizedStarSystem);
			}
		}
		// The first system to become a colony while no best system is set becomes the best system.
		if (this.BestSystem == null)
		{
			this.SetBestSystem(colonizedStarSystem);
		}
	}

	public void OnSystemNoLongerColony(ColonizedStarSystem colonizedStarSystem)
	{
		// The boost properties are not checked here, so both effect names are ended even if only
		// one, or neither, was started.
		global::DepartmentOfDevelopment agency = base.empire.GetAgency<global::DepartmentOfDevelopment>();
		if (agency != null)
		{
			// This ends the "ColonyHappinessBoost" and "ColonyExpansionBoost" effects that
			// OnSystemTurnedToColony starts.
			agency.EndTemporaryEffectsAffectingTarget("ColonyHappinessBoost", colonizedStarSystem.SimulationObject, false);
			agency.EndTemporaryEffectsAffectingTarget("ColonyExpansionBoost", colonizedStarSystem.SimulationObject, false);
		}
	}

	/// <summary>
	/// Removes every colonized and lost system, then unbinds every root, for this agency's own
	/// empire when it is eliminated without authorization.
	/// </summary>
	public void OnEmpireEliminated(global::Empire empire, bool authorized)
	{
		// Any other empire, or an authorized elimination, returns without changing anything.
		if (empire.Index != base.Empire.Index || authorized)
		{
			return;
		}
		if (this.CanColonize)
		{
			// Walking from the last index down keeps the remaining indices valid if the removal
			// call shrinks the list being walked.
			for (int systemIndex = this.starSystems.Count - 1; systemIndex >= 0; systemIndex--)
			{
				this.RemoveColonizedStarSystemAndPlanets(this.starSystems[systemIndex]);
			}
			for (int lostSystemIndex = this.starSystemsLost.Count - 1; lostSystemIndex >= 0; lostSystemIndex--)
			{
				this.RemoveColonizedStarSystemAndPlanets(this.starSystemsLost[lostSystemIndex]);
			}
		}
		// Roots are left bound when the empire cannot use roots, even though systems have already
		// been removed.
		if (!this.CanUseRoots())
		{
			return;
		}
		for (int rootIndex = this.roots.Count - 1; rootIndex >= 0; rootIndex--)
		{
			this.roots[rootIndex].Unbind();
		}
	}

	/// <summary>
	/// Evaluates each definition's amount with only "Empire" registered, then hands it to the star
	/// system together with the clamped flag.
	/// </summary>
	public void TransferResources(ResourceProviderDefinition[] resources, ColonizedStarSystem starSystem, bool clamped = true)
	{
		if (resources == null)
		{
			return;
		}
		// The context is shared with ComputeResourceAmounts, so it is cleared and filled while the
		// lock is held.
		lock (this.interpreterContext)
		{
			this.interpreterContext.Clear();
			this.interpreterContext.Register("Empire", this.empire.SimulationObject);
			try
			{
				for (int i = 0; i < resources.Length; i++)
				{
					StaticString name = resources[i].Name;
					float amount = resources[i].GetAmount(this.interpreterContext);
					starSystem.TryTransferResources(name, amount, clamped);
				}
				// A single refresh runs after all transfers; if any evaluation or transfer throws,
				// earlier transfers remain applied and this refresh is skipped.
				base.Empire.Refresh();
			}
			catch (Exception exception)
			{
				global::Game.LogException(exception);
			}
		}
	}

	/// <summary>
	/// Evaluates the decolonize improvement's resource amounts with both "Empire" and
	/// "ColonizedStarSystem" registered. It returns null when the definition has no resources or
	/// when evaluation throws, so callers must handle null.
	/// </summary>
	public Pair<StaticString, float>[] ComputeResourceAmounts(StarSystemDecolonizeImprovementDefinition decolonizeImprovement, ColonizedStarSystem colonizedStarSystem)
	{
		if (decolonizeImprovement.Resources != null)
		{
			lock (this.interpreterContext)
			{
				this.interpreterContext.Clear();
				this.interpreterContext.Register("Empire", this.empire.SimulationObject);
				this.interpreterContext.Register("ColonizedStarSystem", colonizedStarSystem.SimulationObject);
				try
				{
					return ResourceProviderDefinition.GetAmounts(decolonizeImprovement.Resources, this.interpreterContext);
				}
				catch (Exception exception)
				{
					global::Game.LogException(exception);
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Both server turn states run the same ServerUpdate, and both client states below run
	/// ClientUpdate.
	/// </summary>
	void IGameStateUpdatable<GameServerState_Turn_Main>.Update(GameInterface gameInterface)
	{
		this.ServerUpdate();
	}

	void IGameStateUpdatable<GameServerState_Turn_Finished>.Update(GameInterface gameInterface)
	{
		this.ServerUpdate();
	}

	void IGameStateUpdatable<GameClientState_Turn_Main>.Update(GameInterface gameInterface)
	{
		this.ClientUpdate();
	}

	void IGameStateUpdatable<GameClientState_Turn_Finished>.Update(GameInterface gameInterface)
	{
		this.ClientUpdate();
	}

	/// <summary>
	/// Runs the base initialization first, then wires services, sibling agencies and turn passes.
	/// </summary>
	protected override IEnumerator OnInitialize()
	{
		yield return base.OnInitialize();
		this.gameEntityRepository = Services.GetServiceWeakRef<IGameEntityRepositoryService>();
		this.colonizedStarSystemRepository = Services.GetServiceWeakRef<IColonizedStarSystemRepositoryService>();
		this.gameService = Services.GetServiceWeakRef<IGameService>();
		this.eventService = Services.GetServiceWeakRef<IEventService>();
		this.eternalService = Services.GetServiceWeakRef<IEternalImprovementManagementService>();
		this.timeBubbleRepositoryService = Services.GetServiceWeakRef<ITimeBubbleRepositoryService>();
		this.departmentOfIndustry = base.Empire.GetAgency<global::DepartmentOfIndustry>();
		this.departmentOfTheTreasury = base.Empire.GetAgency<global::DepartmentOfTheTreasury>();
		this.departmentOfScience = this.empire.GetAgency<global::DepartmentOfScience>();
		if (this.departmentOfScience != null)
		{
			// The science and foreign affairs subscriptions are made only when those agencies
			// exist; the industry agency is used below without such a check.
			this.departmentOfScience.TechnologyUnlocked += DepartmentOfScience_TechnologyUnlocked;
		}
		this.departmentOfForeignAffairs = this.empire.GetAgency<global::DepartmentOfForeignAffairs>();
		if (this.departmentOfForeignAffairs != null)
		{
			this.departmentOfForeignAffairs.OnDiplomaticAbilityChanged += DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
		}
		this.departmentOfDomesticAffairs = this.empire.GetAgency<global::DepartmentOfDomesticAffairs>();
		this.positioningService = Services.GetServiceWeakRef<IPositioningService>();
		// Both the weak reference and its target must be present at this point.
		global::Game.AssertNotNull(this.positioningService);
		global::Game.AssertNotNull(this.positioningService.Target);
		this.departmentOfIndustry.AddConstructionChangeEventHandler<AnomalyReductionDefinition>(DepartmentOfIndustry_AnomalyReductionConstructionchange);
		this.departmentOfIndustry.AddConstructionChangeEventHandler<PlanetColonizationConstructibleElement>(DepartmentOfIndustry_PlanetColonizationConstructionchange);
		this.departmentOfIndustry.AddConstructionChangeEventHandler<PlanetCuriosityExpeditionDefinition>(DepartmentOfIndustry_PlanetCuriosityExpeditionConstructionchange);
		this.departmentOfIndustry.AddConstructionChangeEventHandler<PlanetImprovementDefinition>(DepartmentOfIndustry_PlanetImprovementConstructionchange);
		this.departmentOfIndustry.AddConstructionChangeEventHandler<PlanetTerraformationDefinition>(DepartmentOfIndustry_PlanetTerraformationConstructionchange);
		this.departmentOfIndustry.AddConstructionChangeEventHandler<Recipe>(DepartmentOfIndustry_RecipeConstructionchange);
		this.departmentOfIndustry.AddConstructionChangeEventHandler<StarSystemDecolonizeImprovementDefinition>(DepartmentOfIndustry_StarSystemDecolonizeImprovementConstructionchange);
		this.departmentOfIndustry.AddConstructionChangeEventHandler<StarSystemImprovementDefinition>(DepartmentOfIndustry_StarSystemImprovementConstructionchange);
		// Trade company headquarters and subsidiary improvements reuse the general star system
		// improvement handler.
		this.departmentOfIndustry.AddConstructionChangeEventHandler<TradeCompanyHeadquartersStarSystemImprovementDefinition>(DepartmentOfIndustry_StarSystemImprovementConstructionchange);
		this.departmentOfIndustry.AddConstructionChangeEventHandler<TradeCompanySubsidiaryStarSystemImprovementDefinition>(DepartmentOfIndustry_StarSystemImprovementConstructionchange);
		this.departmentOfIndustry.AddConstructionChangeEventHandler<StarSystemPopulationTransformImprovementDefinition>(DepartmentOfIndustry_StarSystemPopulationTransformImprovementConstructionChange);
		this.departmentOfIndustry.AddConstructionChangeEventHandler<StarSystemResourceImprovementDefinition>(DepartmentOfIndustry_StarSystemResourceImprovementConstructionchange);
		this.departmentOfIndustry.AddConstructionChangeEventHandler<StarSystemTimeBubbleImprovementDefinition>(DepartmentOfIndustry_StarSystemTimeBubbleImprovementConstructionChange);
		// The Uniques wrapper is tagged with ReadOnlyUniques and attached under the empire's
		// simulation object.
		this.uniques = new SimulationObjectWrapper("Uniques");
		this.uniques.SimulationObject.Tags.AddTag(DepartmentOfTheInterior.ReadOnlyUniques);
		base.Empire.AddChild(this.uniques);
		this.lostSystemsSimulationWrapper = new SimulationObjectWrapper("LostSystems");
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>();
		global::Game.AssertNotNull(database);
		SimulationDescriptor descriptor;
		// If the lost-systems descriptor is missing, an error is logged and the wrapper is still
		// attached to the empire, without that descriptor.
		if (database.TryGetValue(DepartmentOfTheInterior.classLostSystemsDescriptorReference, out descriptor))
		{
			this.lostSystemsSimulationWrapper.AddDescriptor(descriptor);
		}
		else
		{
			Data.LogError("Can't retrieve the simulation descriptor {0} from database.", new object[1] { DepartmentOfTheInterior.classLostSystemsDescriptorReference });
		}
		base.Empire.AddChild(this.lostSystemsSimulationWrapper);
		// Some registrations pass a fourth argument naming another pass. In the turn-end state
		// this forms a chain: ComputeIndustryBasedOutpostsProgress names ComputeGrowth, which
		// names UpdateMigration, which names ComputeParasite, which names UpgradeImprovements.
		base.Empire.RegisterPass("GameServerState_Turn_Begin", "ManageExploitedStarSystems", GameServerState_Turn_Begin_ManageExploitedStarSystems, "ComputeEmpireUnlocks");
		base.Empire.RegisterPass("GameServerState_Turn_Begin", "UpdateBestSystem", GameServerState_Turn_Begin_UpdateBestSystem);
		base.Empire.RegisterPass("GameServerState_Turn_Begin", "ClearGhostSpawnedFleets", GameServerState_Turn_Begin_ClearGhostSpawnedFleets);
		base.Empire.RegisterPass("GameClientState_Turn_Begin", "NotifyLockedOutposts", GameClientState_Turn_Begin_NotifyLockedOutposts);
		base.Empire.RegisterPass("GameClientState_Turn_Begin", "NotifyFreeSuperColonization", GameClientState_Turn_Begin_NotifyFreeSuperColonization);
		base.Empire.RegisterPass("GameClientState_Turn_Begin", "UpdateSystemsValues", GameClientState_Turn_Begin_UpdateSystemsValues);
		base.Empire.RegisterPass("GameClientState_Turn_Begin", "UpdateDisplacementEffects", GameClientState_Turn_Begin_UpdateDisplacementEffects);
		base.Empire.RegisterPass("GameClientState_Turn_Begin", "ClearIdentifiedNodes", GameClientState_Turn_Begin_ClearIdentifiedNodes);
		// Handlers with Turn_End in their names are registered here under the
		// PreResourceCollection state. The pass name "UpdateSystemsValues" is registered both in
		// this state and at turn begin, with a different handler in each.
		this.empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "ComputeInfluenceConversionGain", GameClientState_Turn_End_ComputeInfluenceConversionProgress);
		this.empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "UpdateMaximumSystemGrowthStock", GameClientState_Turn_End_UpdateMaximumSystemGrowthStock);
		this.empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "CancelEmptyOutposts", GameClientState_Turn_End_CancelEmptyOutposts);
		this.empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "UpdateOwnership", GameClientState_Turn_End_UpdateOwnership);
		this.empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "PrepareOutpostMigration", GameClientState_Turn_End_PrepareOutpostMigration);
		this.empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "UpdateSystemsValues", GameClientState_Turn_End_UpdateSystemsValues);
		// "UpdateRootsConnectivity" is the pass name that is registered below with the
		// UpdateRootsDecayAndConnectivity handler.
		this.empire.RegisterPass("GameClientState_Turn_End", "ComputeLostSystemsDecay", GameClientState_Turn_End_ComputeLostSystemsDecay, "UpdateRootsConnectivity");
		this.empire.RegisterPass("GameClientState_Turn_End", "ComputeParasite", GameClientState_Turn_End_ComputeParasite, "UpgradeImprovements");
		this.empire.RegisterPass("GameClientState_Turn_End", "UpdateMigration", GameClientState_Turn_End_UpdateMigration, "ComputeParasite");
		this.empire.RegisterPass("GameClientState_Turn_End", "ComputeGrowth", GameClientState_Turn_End_ComputeGrowth, "UpdateMigration");
		this.empire.RegisterPass("GameClientState_Turn_End", "ComputeIndustryBasedOutpostsProgress", GameClientState_Turn_End_ComputeIndustryBasedOutpostsProgress, "ComputeGrowth");
		this.empire.RegisterPass("GameClientState_Turn_End", "UpdateRootsConnectivity", GameClientState_Turn_End_UpdateRootsDecayAndConnectivity, "ComputeBuildConstruction");
		this.empire.RegisterPass("GameClientState_Turn_End", "RevealTraitors", GameClientState_Turn_End_RevealTraitors, "ComputeBuildConstruction");
		this.empire.RegisterPass("GameClientState_Turn_End", "UpdateTimeBubbles", GameClientState_Turn_End_UpdateTimeBubbles, "CollectLateResources");
		this.empire.RegisterPass("GameServerState_Turn_Ended", "AutoDiscoverCuriosities", GameServerState_Turn_Ended_AutoDiscoverCuriosities);
		// Major empires get the population-boost and rebellion passes and minor empires get the
		// neighbour count pass; an empire of any other type gets neither.
		if (this.empire is MajorEmpire)
		{
			base.Empire.RegisterPass("GameClientState_Turn_Begin", "NotifyAvailablePopulationBoosts", GameClientState_Turn_Begin_NotifyAvailablePopulationBoosts);
			// TriggerRebellions runs in the Turn_Ended state but names "UpdateRebellions", which
			// is registered in the PreResourceCollection state.
			this.empire.RegisterPass("GameServerState_Turn_Ended", "TriggerRebellions", GameServerState_Turn_Ended_TriggerRebellions, "UpdateRebellions");
			this.empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "UpdateRebellions", GameClientState_Turn_End_UpdateRebellionStatuses, "UpdateOwnership");
		}
		else if (this.empire is MinorEmpire)
		{
			this.empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "UpdateNeighbourEmpiresCount", GameClientState_Turn_End_UpdateNeighbourEmpiresCount);
		}
		this.empire.RegisterPass("GameServerState_Turn_Ended", "SendSpaceportPopulations", GameServerState_Turn_Ended_SendSpaceportPopulations);
		this.empire.RegisterPass("GameServerState_Turn_Ended", "ComputeMigration", GameServerState_Turn_Ended_ComputeMigration);
		this.empire.RegisterPass("GameServerState_Turn_Ended", "ComputeOutpostMigration", GameServerState_Turn_Ended_ComputeOutpostMigration, "ComputeMigration");
		base.Empire.RegisterPass("GameServerState_Turn_Ended", "SendInteriorPendingOrders", GameServerState_Turn_Ended_SendInteriorPendingOrders);
		this.RegisterPlanetReservesPass();
		this.endTurnService = Services.GetServiceWeakRef<IEndTurnService>();
		// The end-turn service must be alive before the validator is registered on its target.
		global::Game.Assert(this.endTurnService != null && this.endTurnService.IsAlive);
		this.endTurnService.Target.RegisterValidator(EndTurnValidator);
		// OnLoad recreates AssimilatedPopulationAffinities only when it is null, so a loaded value
		// can replace this empty list.
		this.AssimilatedPopulationAffinities = new List<StaticString>();
		this.CommandsWaitingForHomeSystem = new List<FactionTrait.Command>();
	}

	/// <summary>
	/// Rebuilds runtime lists from the saved GUIDs after the base load, then attaches systems,
	/// rebinds populations and refreshes the empire last.
	/// </summary>
	protected override IEnumerator OnLoad()
	{
		yield return base.OnLoad();
		// When the registry has no value for this key, the delay defaults to 5.
		this.delayBetweenInfluenceEvents = Runtime.Registry.GetValue<int>(DelayBetweenInfluenceEventsRegistryKey, 5);
		if (this.starSystemGuids != null)
		{
			this.starSystems.Clear();
			for (int i = 0; i < this.starSystemGuids.Count; i++)
			{
				GameEntityGUID gameEntityGUID = this.starSystemGuids[i];
				ColonizedStarSystem colonizedStarSystem = null;
				// For a valid GUID, the system is taken from the game entity repository. An entity
				// of the wrong type is logged and not added, but its GUID stays in the list.
				if (gameEntityGUID.IsValid)
				{
					if (this.gameEntityRepository.Target.TryGetValue(gameEntityGUID, out var value))
					{
						colonizedStarSystem = value as ColonizedStarSystem;
						if (colonizedStarSystem == null)
						{
							Diagnostics.LogError("Empire #{0} is trying to load ColonizedStarSystem #{1} but that GameEntity is not a ColonizedStarSystem", new object[2] { this.empire.Index, gameEntityGUID });
						}
					}
					else
					{
						global::Game.LogError("ColonizedStarSystem {0} could not be retrieved for Empire #{1}. It will be removed from the starSystemGuids list.", new object[2] { gameEntityGUID, this.empire.Index });
						// Removing the entry and decrementing i makes the loop revisit the same
						// index. For example, with GUIDs [A, B, C] and B missing at i = 1, B is
						// removed, i drops to 0, and the loop's increment brings it back to 1,
						// which now holds C.
						this.starSystemGuids.RemoveAt(i);
						i--;
					}
				}
				else
				{
					// For an invalid GUID, a system found in the colonized star system repository
					// is removed along with its planets instead of being loaded. If none is found,
					// the value stays null and nothing is added.
					colonizedStarSystem = this.colonizedStarSystemRepository.Target.GetValue(gameEntityGUID);
					if (colonizedStarSystem != null)
					{
						this.RemoveColonizedStarSystemAndPlanets(colonizedStarSystem);
						continue;
					}
				}
				if (colonizedStarSystem != null)
				{
					this.starSystems.Add(colonizedStarSystem);
					base.Empire.AddChild(colonizedStarSystem);
				}
			}
		}
		if (this.starSystemsLostGuids != null)
		{
			this.starSystemsLost.Clear();
			for (int j = 0; j < this.starSystemsLostGuids.Count; j++)
			{
				// A lost GUID missing from the repository is logged and skipped but stays in
				// starSystemsLostGuids.
				if (!this.gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(this.starSystemsLostGuids[j], out var lostSystem))
				{
					global::Game.LogError("ColonizedStarSystem#{0} is not in the game entity repository!", new object[1] { this.starSystemsLostGuids[j] });
					continue;
				}
				// A system in the lost list that has a different state is forced to Lost rather
				// than being dropped.
				if (lostSystem.State != StarSystemState.Lost)
				{
					global::Game.LogError("ColonizedStarSystem {0} is in the lost list, but is in state {1}! ({2})", new object[3] { this.starSystemsLostGuids[j], lostSystem.State, base.Empire });
					lostSystem.SetState(StarSystemState.Lost);
				}
				this.starSystemsLost.Add(lostSystem);
				// Lost systems are attached under the LostSystems wrapper, not directly under the
				// empire like active systems.
				this.lostSystemsSimulationWrapper.AddChild(lostSystem);
			}
		}
		this.LoadExplorationProgress();
		// Each population is loaded against the empire before being bound to it.
		foreach (Population loadedPopulation in this.PopulationsByAffinity.Values)
		{
			loadedPopulation.Load(base.Empire);
			loadedPopulation.Bind(base.Empire, true);
		}
		if (this.AssimilatedPopulationAffinities == null)
		{
			this.AssimilatedPopulationAffinities = new List<StaticString>();
		}
		// The best system is restored only from a valid saved GUID; otherwise it keeps its current
		// value.
		if (this.bestSystemGUID.IsValid)
		{
			this.BestSystem = this.GetStarSystem(this.bestSystemGUID, false);
		}
		// The assimilation threshold is computed after populations are bound, and the final
		// refresh runs after every system and population is attached.
		this.ComputeAssimilationThreshold();
		base.Empire.Refresh();
	}
}
