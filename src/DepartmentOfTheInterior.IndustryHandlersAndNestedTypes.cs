/*
 * Reacts to construction events from the industry department, mostly completions, and applies the
 * finished item to this empire's star systems and planets. Each handler looks up the construction
 * context GUID in the game entity repository, logs and returns if the lookup fails, and acts only
 * on the Completed action. The item may add an improvement, move resources or populations,
 * colonize a planet, stock a time bubble, reduce an anomaly, discover a curiosity or terraform a
 * planet. Further handlers mark systems dirty when diplomatic abilities change, followed by
 * registry keys, a provider-tracking helper class and space root delegates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;

/// <summary>
/// The interior department is in charge of management of planets, star systems, and
/// populations.
/// </summary>
public partial class DepartmentOfTheInterior : Agency, IPopulationOwner<Population>, IRebellionProvider, IRepositoryService<SpaceRoots>, IGameStateUpdatable<GameServerState_Turn_Finished>, IGameStateUpdatable<GameServerState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Main>, IGameStateUpdatable<GameClientState_Turn_Finished>, global::System.Collections.Generic.IEnumerable<global::SpaceRoots>, global::System.Collections.IEnumerable
{
    #region UseMethod in DepartmentOfIndustry hander
    /// <summary>
    /// Applies a finished decolonization only to a fully owned system. It refunds the resources
    /// from ComputeResourceAmounts to the empire through the treasury and clears the system's
    /// construction queue, passing along the completed construction. The system is removed later:
    /// here its GUID is only recorded in pendingDecolonizations.
    /// </summary>
    void DepartmentOfIndustry_StarSystemDecolonizeImprovementConstructionchange(object sender, ConstructionChangeEventArgs e)
    {
        ColonizedStarSystem orbitalNodeStarSystem;
        if (!gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(e.Construction.ConstructionContext.GUID, out orbitalNodeStarSystem))
        {
            Diagnostics.LogError("Invalid starSystem guid while trying to queue/dequeue a planet colonization.");
            return;
        }

        switch (e.Action)
        {
            case ConstructionChangeEventAction.Completed:
                {
                    // Ownership is a fraction, so a system owned at 0.5 returns here with no
                    // refund and its queue left as it is.
                    if (orbitalNodeStarSystem.GetOwnership() < 1f)
                    {
                        return;
                    }
                    StarSystemDecolonizeImprovementDefinition definition = (StarSystemDecolonizeImprovementDefinition)e.Construction.ConstructibleElement;
                    Pair<StaticString, float>[] recoveredResources = ComputeResourceAmounts(definition, orbitalNodeStarSystem);
                    // A null result means nothing is refunded, but the queue is still cleared.
                    if (recoveredResources != null)
                    {
                        for (int i = 0; i < recoveredResources.Length; i++)
                        {
                            this.departmentOfTheTreasury.TryTransferResources(this.empire, recoveredResources[i].First, recoveredResources[i].Second);
                        }
                    }
                    ConstructionQueue constructionQueue = this.departmentOfIndustry.GetConstructionQueue(orbitalNodeStarSystem);
                    this.departmentOfIndustry.ClearConstructionQueue(constructionQueue, e.Construction);
                    // Only an empire with a server-side controller records the pending
                    // decolonization, so clients never queue it.
                    if (this.empire.PlayerControllers.Server != null)
                    {
                        this.pendingDecolonizations.Add(orbitalNodeStarSystem.GUID);
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// On completion, builds a star system improvement and adds it to the system, passing true for
    /// the last argument. Any fast-forwarded improvement on the system is destroyed first.
    /// </summary>
    void DepartmentOfIndustry_StarSystemImprovementConstructionchange(object sender, ConstructionChangeEventArgs e)
    {
        ColonizedStarSystem orbitalNodeStarSystem;
        if (!gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(e.Construction.ConstructionContext.GUID, out orbitalNodeStarSystem))
        {
            Diagnostics.LogError("Invalid starSystem guid while trying to queue/dequeue a planet colonization.");
            return;
        }

        switch (e.Action)
        {
            case ConstructionChangeEventAction.Completed:
                {
                    if (orbitalNodeStarSystem.FastForwardedImprovementGUID.IsValid)
                    {
                        // If a fast forward improvement is finished, the fastforwarded improvement shall be destroyed too.
                        orbitalNodeStarSystem.DestroyFastForwardedImprovement();
                    }

                    // The first additional GUID becomes the GUID of the new improvement, so a
                    // construction without one would fail to index.
                    Game.Assert(e.Construction.AdditionalGUIDs.Length >= 1, "Insufficient AdditionalGUIDs");
                    StarSystemImprovement newImprovement = this.CreateStarSystemImprovement(e.Construction.ConstructibleElement, e.Construction.AdditionalGUIDs[0], orbitalNodeStarSystem);
                    this.AddStarSystemImprovement(orbitalNodeStarSystem, newImprovement, true);
                    break;
                }
        }
    }

    /// <summary>
    /// Converts population on a completed transform improvement. It removes
    /// PopulationToTransformCount units from a chosen source affinity and adds the same count to a
    /// chosen destination affinity. It then grants the definition's resources and starts its
    /// temporary effects on the system.
    /// </summary>
    private void DepartmentOfIndustry_StarSystemPopulationTransformImprovementConstructionChange(object sender, ConstructionChangeEventArgs e)
    {
        if (e.Action != ConstructionChangeEventAction.Completed)
        {
            return;
        }

        Game.Assert(e.Context is ColonizedStarSystem);

        ColonizedStarSystem starSystem;
        if (!this.gameEntityRepository.Target.TryGetValue(e.Construction.ConstructionContext.GUID, out starSystem))
        {
            Game.LogError("Could not retrieve entity #{0}", new object[] { e.Construction.ConstructionContext.GUID });
            return;
        }

        StarSystemPopulationTransformImprovementDefinition improvement = e.Construction.ConstructibleElement as StarSystemPopulationTransformImprovementDefinition;
        Game.AssertNotNull(improvement);

        // The source lookup takes its create and invincibility flags from the definition, while
        // the destination lookup below uses fixed values (false, true, true).
        IEnumerable<Population> populations = StarSystemPopulationTransformImprovementDefinition.GetPopulations(improvement.PopulationSource, starSystem, starSystem.Empire, !improvement.CreateIfNotAvailable, improvement.CreateIfNotAvailable, improvement.IgnoreInvinciblePopulation);
        Population populationSource = StarSystemPopulationTransformImprovementDefinition.ChoosePopulation(populations, improvement.PopulationSourceHeuristic);
        List<TraitorPopulation> transformedPopulations = new List<TraitorPopulation>();

        // With a count of 2, the source loses 2 units here (negative amount) and the destination
        // gains 2 below; if no source is chosen the removal is skipped but the destination step
        // still runs.
        if (populationSource != null)
        {
            this.TransferPopulationOnStarSystem(starSystem, populationSource.Affinity, -1 * improvement.PopulationToTransformCount, null, improvement.IgnoreInvinciblePopulation, transformedPopulations);
        }

        IEnumerable<Population> populationDestinations = StarSystemPopulationTransformImprovementDefinition.GetPopulations(improvement.PopulationDestination, starSystem, starSystem.Empire, false, true, true);
        Population populationDestination = StarSystemPopulationTransformImprovementDefinition.ChoosePopulation(populationDestinations, improvement.PopulationDestinationHeuristic);

        if (populationDestination != null)
        {
            this.TransferPopulationOnStarSystem(starSystem, populationDestination.Affinity, improvement.PopulationToTransformCount, null, false, transformedPopulations);
        }

        // Both transfers fill the same list, so each traitor population is released only after the
        // removal and the addition are done.
        for (int index = 0; index < transformedPopulations.Count; index++)
        {
            transformedPopulations[index].Release();
        }

        // Passes true here, whereas the plain resource improvement handler passes false for the
        // same parameter.
        this.TransferResources(improvement.Resources, starSystem, true);

        // A null effect array skips the development agency entirely; each listed effect is started
        // on this system.
        if (improvement.TemporaryEffects != null)
        {
            DepartmentOfDevelopment agency = this.Empire.GetAgency<DepartmentOfDevelopment>();
            Game.AssertNotNull(agency);
            for (int effectIndex = 0; effectIndex < improvement.TemporaryEffects.Length; effectIndex++)
            {
                agency.StartTemporaryEffect(improvement.TemporaryEffects[effectIndex], starSystem);
            }
        }
    }

	/// <summary>
	/// On completion, grants the resources listed by a resource improvement definition to the star
	/// system, with false as the final flag.
	/// </summary>
	private void DepartmentOfIndustry_StarSystemResourceImprovementConstructionchange(object sender, ConstructionChangeEventArgs e)
	{
        if (e.Action != ConstructionChangeEventAction.Completed)
        {
            return;
        }

        Game.Assert(e.Context is ColonizedStarSystem);

        ColonizedStarSystem starSystem;
        if (!this.gameEntityRepository.Target.TryGetValue(e.Construction.ConstructionContext.GUID, out starSystem))
        {
            Game.LogError("Could not retrieve entity #{0}", new object[] { e.Construction.ConstructionContext.GUID });
            return;
        }

        StarSystemResourceImprovementDefinition improvementDefinition = (StarSystemResourceImprovementDefinition)e.Construction.ConstructibleElement;
        Game.AssertNotNull(improvementDefinition);

        TransferResources(improvementDefinition.Resources, starSystem, false);
    }

    /// <summary>
    /// Resolves the target as a colonized planet and uses its owning star system for the
    /// fast-forward check. The new planet improvement is attached to the planet, not the system.
    /// </summary>
    void DepartmentOfIndustry_PlanetImprovementConstructionchange(object sender, ConstructionChangeEventArgs e)
    {
        ColonizedPlanet improvableTarget;
        if (!gameEntityRepository.Target.TryGetValue<ColonizedPlanet>(e.Construction.ConstructionContext.GUID, out improvableTarget))
        {
            Diagnostics.LogError("Invalid planet guid while trying to queue/dequeue a planet improvement.");
            return;
        }
        ColonizedStarSystem orbitalNodeStarSystem = improvableTarget.ColonizedStarSystem;

        switch (e.Action)
        {
            case ConstructionChangeEventAction.Completed:
                {
                    if (orbitalNodeStarSystem.FastForwardedImprovementGUID.IsValid)
                    {
                        // If a fast forward improvement is finished, the fastforwarded improvement shall be destroyed too.
                        orbitalNodeStarSystem.DestroyFastForwardedImprovement();
                    }
                    Game.Assert(e.Construction.AdditionalGUIDs.Length >= 1, "Insufficient AdditionalGUIDs");
                    PlanetImprovement newImprovement = this.CreatePlanetImprovement(e.Construction.ConstructibleElement, e.Construction.AdditionalGUIDs[0]);
                    this.AddPlanetImprovement(improvableTarget, newImprovement);
                    break;
                }
        }
    }

    /// <summary>
    /// Colonizes a planet when its colonization construction completes. It checks that the
    /// construction is a planet colonization with a valid context GUID, and that this empire
    /// already holds a non-outpost system at the planet's node. The planet is colonized as a Colony
    /// with the first additional GUID as its spaceport, zero GUIDs in the other slots, no
    /// transiting populations and the by-improvement context.
    /// </summary>
    void DepartmentOfIndustry_PlanetColonizationConstructionchange(object sender, ConstructionChangeEventArgs e)
    {
        Game.AssertNotNull(e.Construction.ConstructibleElement);
        Game.Assert(e.Construction.ConstructibleElement.Category == PlanetColonizationConstructibleElement.ReadOnlyCategory);

        Game.AssertNotNull(e.Construction.ConstructionContext);
        Game.Assert(e.Construction.ConstructionContext.GUID.IsValid);

        switch (e.Action)
        {
            case ConstructionChangeEventAction.Completed:
                {
                    Game.Assert(e.Construction.AdditionalGUIDs.Length >= 1, "Insufficient AdditionalGUIDs");
                    Planet planet;
                    if (!this.gameEntityRepository.Target.TryGetValue(e.Construction.ConstructionContext.GUID, out planet))
                    {
                        Game.LogError("Could not retrieve entity #{0}", new object[] { e.Construction.ConstructionContext.GUID });
                        // Breaking out of the switch has the same effect as returning, since
                        // nothing follows it.
                        break;
                    }
                    // Cleared so the assertion message below reports the first failure reason from
                    // this check, not one left by an earlier call.
                    this.failureInfoCache.Clear();

                    Game.Assert(planet.IsColonizable(this.empire, this.failureInfoCache), "{0} is not colonizable by {1}: {2}", new object[]
					{
						planet,
						this.empire,
						(this.failureInfoCache.Count <= 0) ? "null" : this.failureInfoCache[0].ToString()
					});
                    // The system is looked up by empire and node position, not by the construction
                    // context.
                    ColonizedStarSystem colonizedStarSystem = this.colonizedStarSystemRepository.Target.GetValue(this.empire, planet.StarSystemNode.NodePosition);
                    Game.Assert(colonizedStarSystem != null && colonizedStarSystem.State != StarSystemState.Outpost, "Invalid system state for planet colonization");
                    GameEntityGUID spaceportGUID = e.Construction.AdditionalGUIDs[0];
                    // An empty array, not null, is passed because no population travels with an
                    // improvement-based colonization.
                    TransitingPopulation[] transitingPopulations = new TransitingPopulation[0];
                    this.ColonizePlanetAndStarSystem(planet, GameEntityGUID.Zero, spaceportGUID, GameEntityGUID.Zero, transitingPopulations, StarSystemState.Colony, null, ColonizationContext.ColonizationByImprovement, false);
                    break;
                }
        }
    }

    /// <summary>
    /// When a time bubble improvement completes in one of this department's star systems, one
    /// bubble of its definition is added straight to the stock.
    /// </summary>
    void DepartmentOfIndustry_StarSystemTimeBubbleImprovementConstructionChange(object sender, ConstructionChangeEventArgs e)
	{
        if (e.Action != ConstructionChangeEventAction.Completed)
        {
            return;
        }

        Game.Assert(e.Context is ColonizedStarSystem);

        ColonizedStarSystem starSystem;
        if (!this.gameEntityRepository.Target.TryGetValue(e.Construction.ConstructionContext.GUID, out starSystem))
        {
            Diagnostics.LogError("Invalid starSystem guid while trying to queue/dequeue a time bubble improvement.");
            return;
        }

        // The resolved system must also be one of this department's own star systems.
        Game.Assert(this.starSystems.Contains(starSystem));

        Game.Assert(e.Construction.ConstructibleElement != null);
        StarSystemTimeBubbleImprovementDefinition improvementDefinition = e.Construction.ConstructibleElement as StarSystemTimeBubbleImprovementDefinition;
        Game.AssertNotNull(improvementDefinition);
        Game.AssertNotNull(improvementDefinition.TimeBubbleDefinition);

        // Time bubbles are directly put in stock
        AddBubbleToStock(improvementDefinition.TimeBubbleDefinition, 1);
    }

    /// <summary>
    /// On completion, reduces the anomaly on the target planet and notifies the event service with
    /// an anomaly-improved score event for this empire.
    /// </summary>
    void DepartmentOfIndustry_AnomalyReductionConstructionchange(object sender, ConstructionChangeEventArgs e)
    {
        ColonizedPlanet improvableTarget;
        if (!gameEntityRepository.Target.TryGetValue<ColonizedPlanet>(e.Construction.ConstructionContext.GUID, out improvableTarget))
        {
            Diagnostics.LogError("Invalid planet guid while trying to queue/dequeue a planet colonization.");
            return;
        }

        switch (e.Action)
        {
            case ConstructionChangeEventAction.Completed:
                {
                    AnomalyReductionDefinition anomalyReductionDefinition = e.Construction.ConstructibleElement as AnomalyReductionDefinition;
                    anomalyReductionDefinition.ReduceAnomaly(improvableTarget.Planet);

                    Game.Assert(this.eventService != null && this.eventService.IsAlive);

                    this.eventService.Target.Notify(new ScoreProviderEvent(this.empire, ScoreProviderEvent.AnomalyImproved));
                    break;
                }
        }
    }

    /// <summary>
    /// Builds a recipe improvement from the first additional GUID, adds it to the system, then
    /// refreshes the system with false. Any fast-forwarded improvement is destroyed first, as in
    /// the other improvement handlers.
    /// </summary>
    private void DepartmentOfIndustry_RecipeConstructionchange(object sender, ConstructionChangeEventArgs e)
    {
        ColonizedStarSystem orbitalNodeStarSystem;
        if (!gameEntityRepository.Target.TryGetValue<ColonizedStarSystem>(e.Construction.ConstructionContext.GUID, out orbitalNodeStarSystem))
        {
            Diagnostics.LogError("Invalid starSystem guid while trying to queue/dequeue a recipe.");
            return;
        }

        switch (e.Action)
        {
            case ConstructionChangeEventAction.Completed:
                {
                    if (orbitalNodeStarSystem.FastForwardedImprovementGUID.IsValid)
                    {
                        // If a fast forward improvement is finished, the fastforwarded improvement shall be destroyed too.
                        orbitalNodeStarSystem.DestroyFastForwardedImprovement();
                    }

                    // Unlike the other improvement handlers, this one does not assert that an
                    // additional GUID exists before indexing it.
                    RecipeImprovement newImprovement = this.CreateRecipeImprovement(e.Construction.ConstructibleElement, e.Construction.AdditionalGUIDs[0]);
                    AddRecipeImprovement(orbitalNodeStarSystem, newImprovement);
                    orbitalNodeStarSystem.Refresh(false);
                    break;
                }
        }
    }

    /// <summary>
    /// Marks the expedition construction as already completed and discovers its curiosity for this
    /// empire alone.
    /// </summary>
    void DepartmentOfIndustry_PlanetCuriosityExpeditionConstructionchange(object sender, ConstructionChangeEventArgs e)
    {
        Game.AssertNotNull(e.Construction);

        if (e.Action != ConstructionChangeEventAction.Completed)
        {
            return;
        }

        var construction = (e.Construction as PlanetCuriosityExpeditionConstruction);
        Game.AssertNotNull(construction);

        // The flag is set before discovery, so the construction reads as completed while Discover
        // runs.
        construction.IsAlreadyCompleted = true;
        Curiosity curiosity = construction.PlanetCuriosityExpeditionContext.Curiosity;
        Game.AssertNotNull(curiosity);
        var gameService = Services.GetService<IGameService>();

        Game.Assert(!(gameService == null));

        Game game = gameService.Game as Game;
        // The seed depends only on galaxy seed and turn: a galaxy seed of 1000 on turn 12 gives
        // 1012, so two discoveries on the same turn share a seed.
        var seed = (int)game.Galaxy.Seed + game.Turn;

        curiosity.Discover(new Empire[] { empire }, seed);
    }

    /// <summary>
    /// Terraforms the planet behind a colonized planet on completion. The terraformation definition
    /// is resolved and asserted before the action check, so that happens for every action.
    /// </summary>
    void DepartmentOfIndustry_PlanetTerraformationConstructionchange(object sender, ConstructionChangeEventArgs e)
    {
        ColonizedPlanet improvableTarget;
        if (!gameEntityRepository.Target.TryGetValue<ColonizedPlanet>(e.Construction.ConstructionContext.GUID, out improvableTarget))
        {
            Diagnostics.LogError("Invalid planet guid while trying to queue/dequeue a planet colonization.");
            return;
        }
        Planet planet = improvableTarget.Planet;
        Game.AssertNotNull(planet);

        Game.AssertNotNull(e.Construction.ConstructibleElement);
        var terraformationDefinition = (e.Construction.ConstructibleElement) as PlanetTerraformationDefinition;
        Game.AssertNotNull(terraformationDefinition);

        switch (e.Action)
        {
            case ConstructionChangeEventAction.Completed:
                {
                    planet.Terraform(terraformationDefinition, this.empire);
                    break;
                }
        }
    }
    #endregion

    /// <summary>
    /// Reacts to diplomatic ability changes with this empire. An added or removed influence ability
    /// refreshes the influence state and docked entity count of each colonized system. An added
    /// siege ability marks all systems for a siege recheck. A migration ability marks migration
    /// dirty for both this empire and the other empire.
    /// </summary>
    void DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged(object sender, DiplomaticAbilityChangeEventArgs e)
    {
        if (e.DiplomaticAbilityDefinition.Name == DiplomaticAbilityDefinition.Names.FriendlyInfluence
                || e.DiplomaticAbilityDefinition.Name == DiplomaticAbilityDefinition.Names.HostileInfluence
                || e.DiplomaticAbilityDefinition.Name == DiplomaticAbilityDefinition.Names.NeutralInfluence)
        {
            for (int i = 0; i < this.ColonizedStarSystems.Count; i++)
            {
                this.ColonizedStarSystems[i].RefreshInfluenceState();
                this.ColonizedStarSystems[i].Node.UpdateDockedEntitiesCount();
            }
        }

        // Siege abilities only raise the flag when added; removing one leaves it unchanged.
        if (e.Action == DiplomaticAbilityChangeEventArgs.ChangeAction.Add)
        {
            if (e.DiplomaticAbilityDefinition.Name == DiplomaticAbilityDefinition.Names.SiegeInfluencedSystems
                || e.DiplomaticAbilityDefinition.Name == DiplomaticAbilityDefinition.Names.SiegeOwnedSystems)
            {
                this.AllSystemsSiegeDirty = true;
            }
        }

        if (e.DiplomaticAbilityDefinition.Name == DiplomaticAbilityDefinition.Names.Migration)
        {
            AllMigrationDirty = true;
            // The other empire may lack an interior department, in which case only this side is
            // marked.
            DepartmentOfTheInterior companion = e.EmpireWithWhichTheAbilityChanged.GetAgency<DepartmentOfTheInterior>();
            if (companion != null)
            {
                companion.AllMigrationDirty = true;
            }
        }
    }

    /// <summary>
    /// Any change in which systems influence a minor faction's home node triggers a full refresh of
    /// minor relations with a null argument.
    /// </summary>
    private void MinorHomeSystemNode_SystemWhichInfluencesChanged(object sender, SystemWhichInfluencesChangeEventArgs e)
    {
        this.departmentOfForeignAffairs.RefreshMinorRelationsSimulation(null, false);
    }

    /// <summary>
    /// Registry paths under the department's gameplay section, each naming a configurable formula
    /// or value.
    /// </summary>
    private static readonly StaticString AssimilationThresholdFormulaRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/AssimilationThresholdFormula";

    private static readonly StaticString BestSystemDescriptorReference = "BestSystem";

    private static readonly StaticString InfluenceConversionGainNoneFormulaRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/InfluenceConversionGain_None";

    private static readonly StaticString InfluenceConversionGainOwnerFormulaRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/InfluenceConversionGain_Owner";

    private static readonly StaticString InfluenceConversionGainFriendFormulaRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/InfluenceConversionGain_Friend";

    private static readonly StaticString InfluenceConversionGainNeutralFormulaRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/InfluenceConversionGain_Neutral";

    private static readonly StaticString InfluenceConversionGainFoeFormulaRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/InfluenceConversionGain_Foe";

    private static readonly StaticString InfluenceConversionLifeforceFormulaRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/InfluenceConversionLifeforceGain";

    private static readonly StaticString DelayBetweenInfluenceEventsRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/DelayBetweenInfluenceEvents";

    /// <summary>
    /// One interpreter context per department instance, reused across influence conversion gain
    /// evaluations.
    /// </summary>
    private InterpreterContext influenceConversionGainInterpreterContext = new InterpreterContext();

    private static readonly StaticString EnrollInfluenceCostFormulaRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/EnrollInfluenceCostFormula";

    private static readonly StaticString EnrollSystemGrowthCostFormulaRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/EnrollColonizedStarSystemGrowthCostFormula";

    private static readonly StaticString EnrollManpowerGainFormulaRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/EnrollManpowerGainFormula";
    /// <summary>
    /// Public and not readonly, unlike most of the keys around it, so any code can reassign it.
    /// </summary>
    public static StaticString InvasionEffectDescriptorType = "InvasionEffect";

    private static readonly StaticString RebellionShipNeededTagName = "ShipForBattle";

    private static readonly StaticString RebellionShipForbiddenTagName = "ShipRoleHero";

    private static readonly StaticString RebellionFleetMissionName = "GotoAndInvade";

    /// <summary>
    /// Public mutable statics shared by every instance; they start at null and 0.
    /// </summary>
    public static StaticString DebugAffinityToUseToSpawnPopulation = null;

    public static int DebugPopulationsCountToSpawn = 0;

    /// <summary>
    /// Static, so one lock object is shared by all department instances.
    /// </summary>
    private static object growthLock = new object();

    private static readonly StaticString RebellionTriggerProbabilityRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/RebellionTriggerProbabilityFormula";

    private static readonly StaticString DebugTimeBubbleVarName = "Debug_FactionTraitTimeBubble";

    private static readonly StaticString NotificationTimeBubbleUnusedPeriodKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/NotificationTimeBubbleUnusedPeriod";

    public static readonly StaticString InfluenceConversionCostFormulaRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfTheInterior/InfluenceConversionCostFormula";

    internal static readonly StaticString ReadOnlyUniques = "Uniques";

    private static StaticString classLostSystemsDescriptorReference = "ClassLostSystems";

    /// <summary>
    /// A relative path that climbs one level to the empire class.
    /// </summary>
    private static SimulationPath empireSimulationPath = new SimulationPath("../ClassEmpire");

    /// <summary>
    /// Collects the population systems that provide an output desire. AppearancesCount is just the
    /// number of providers added so far.
    /// </summary>
    public class OutputDesireData
    {
        public int AppearancesCount
        {
            get
            {
                return this.Providers.Count;
            }
        }

        public List<PopulationStarSystem> Providers { get; private set; }

        public OutputDesireData()
        {
            this.Providers = new List<PopulationStarSystem>();
        }

        /// <summary>
        /// Null providers are dropped, but duplicates are not filtered, so adding the same system
        /// twice counts two appearances.
        /// </summary>
        public void AddProvider(PopulationStarSystem provider)
        {
            if (provider == null)
            {
                return;
            }

            this.Providers.Add(provider);
        }

        public void ClearProviders()
        {
            Providers.Clear();
        }
    }

    /// <summary>
    /// Both delegates share one signature: the space root and the department it is registered with
    /// or removed from.
    /// </summary>
    public delegate void RegisterSpaceRootEvent(SpaceRoots spaceRoot, DepartmentOfTheInterior departmentOfTheInterior);

    public delegate void UnRegisterSpaceRootEvent(SpaceRoots spaceRoot, DepartmentOfTheInterior departmentOfTheInterior);
}
