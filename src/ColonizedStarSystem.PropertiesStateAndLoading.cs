/*
 * Wraps a colonized star system's simulation object and reports its status: owner, node, home and
 * main status, conversion, siege, blackout, leeching and victory wonders, mostly read from tags
 * and properties on that object. SetState moves the system between states by swapping the state
 * descriptor, refreshing the system and its owner, updating auto-improvements and the council, and
 * then raising events and running the colony hooks. Load rebinds the node and owner from the saved
 * position and empire index and subscribes node events. LoadGame then resolves saved GUID links
 * and asserts a bound Node, so it needs Load to have run first. Release undoes both phases.
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using UnityEngine;

public partial class ColonizedStarSystem : SimulationObjectWrapper, IHackingOperationStart, IHackingOperationTarget, IHappinessProvider, IConstructibleContext, IEffectZoneTarget, IEncounterEntityProvider, IEncounterGlobalEffectProvider, IEntityActionContextProvider_DockedEntities, IEntityActionContextProvider_OrbitEntities, IHeroAssignation, IRankHolder, ICouncilOwner, ILocalManpowerHolder, IRebellionProvider, IVisibleEntity, IGameEntityWithVision, IVisionEntityController, IGameEntityWithPosition, IGalaxyEntityMappingOverride, ILocalizedNameProvider, ISimulationObjectProvider, IEntityActionInitiator, IEmpireProvider, IHackingProgramTarget, IHackingOperationEntity, IGameEntityWithGalaxyPosition, INodePositionProvider, IGameEntity, ICostResolutionContext, ILevelHolder, IPopulationOwner<Population>, IVisionEntity, IFogOfWarProviderEntity
{
    public event CollectionChangeEventHandler StarSystemImprovementCollectionChange;
    public event CollectionChangeEventHandler RecipeImprovementCollectionChange;
    /// <summary>
    /// Raised by NotifyTraitorCollectionChanged with the action and population object passed to it.
    /// </summary>
    public event CollectionChangeEventHandler TraitorCollectionChange;
    /// <summary>
    /// Raised by SetState through NotifyStarSystemStateChanged, with both the old and the new
    /// state, and only when the state really changes.
    /// </summary>
    public event EventHandler<StarSystemStateChangedEventArgs> OnStarSystemStateChanged;
    /// <summary>
    /// Raised by NotifyStarSystemSiegeStateChanged with empty arguments; the siege itself is read
    /// from the besieged tag by IsUnderSiege.
    /// </summary>
    public event EventHandler<EventArgs> OnSiegeStateChanged;
    public event EventHandler<EventArgs> OnObliteratorShieldStateChanged;
    public event EventHandler<EventArgs> OnHonorEffectsChanged;
    public event EventHandler<EventArgs> OnBlackoutStatusChanged;
    /// <summary>
    /// Raised by SetEmpireLastInvasionTurn only when the stored turn for an empire changes. The
    /// reset to -1 that SetState does on loss writes the array directly and does not raise it.
    /// </summary>
    public event EventHandler OnLastInvasionTurnChanged;
    /// <summary>
    /// Raised after each add or remove that goes through this class's AddDescriptor and
    /// RemoveDescriptor overrides, even when silent is true.
    /// </summary>
    public event CollectionChangeEventHandler DescriptorCollectionChanged;

    public static readonly StaticString AssignedHeroDescriptorName = "HeroAssignedToStarSystem";

    public static readonly StaticString FastForwardedImprovementDescriptor = "ColonizedStarSystemFastForwardedImprovement";

    public static readonly StaticString EmigratingSystem = "ColonizedStarSystemEmigrating";

    public static readonly StaticString ImmigratingSystem = "ColonizedStarSystemImmigrating";

    public static readonly StaticString DefaultDefaultHappinessStatusSet = "HappinessStatusSetColonizedStarSystemDefault";

    /// <summary>
    /// Name of the per-turn snapshot that holds the system's global rank.
    /// </summary>
    public static readonly StaticString GlobalRankName = "GlobalRank";

    /// <summary>
    /// Shared array of the read-only category names of each improvement definition type: standard,
    /// unique, wonder, victory wonder, decolonize, population transform, resource and time bubble.
    /// </summary>
    private static readonly StaticString[] ConstructibleCategories = new StaticString[]
    {
        StarSystemImprovementDefinition.ReadOnlyCategory,
        StarSystemImprovementDefinition.ReadOnlyCategoryUnique,
        StarSystemImprovementDefinition.ReadOnlyCategoryWonder,
        StarSystemImprovementDefinition.ReadOnlyCategoryVictoryWonder,
        StarSystemDecolonizeImprovementDefinition.ReadOnlyCategory,
        StarSystemPopulationTransformImprovementDefinition.ReadOnlyCategory,
        StarSystemResourceImprovementDefinition.ReadOnlyCategory,
        StarSystemTimeBubbleImprovementDefinition.ReadOnlyCategory
    };

    /// <summary>
    /// Sums the defensive military power of fleets docked at the node. Destroyed, system-attached,
    /// privateering and invisible fleets are skipped before ownership is checked. Example: an owned
    /// fleet of 30, an allied fleet of 20 and a neutral fleet of 15 give 50.
    /// </summary>
    public float AlliedFleetsInOrbitDefensiveMilitaryPower
    {
        get
        {
            float defensiveMilitaryPower = 0f;
            foreach (Fleet dockedEntity in this.Node.DockedEntities)
            {
                if (dockedEntity.IsDestroyed)
                {
                    continue;
                }
                if (dockedEntity.IsAttachedToSystem)
                {
                    continue;
                }
                if (dockedEntity.IsPrivateering)
                {
                    continue;
                }
                if (dockedEntity.IsInvisible)
                {
                    continue;
                }
                // Only the owner's fleets and the fleets of empires allied with the owner count.
                // Alliance is read from the fleet's displayed empire, not its real one.
                if (dockedEntity.Empire.Index == this.empire.Index)
                {
                    defensiveMilitaryPower += dockedEntity.MilitaryPower(SimulationProperties.Ship.DefensiveMilitaryPower);
                    continue;
                }
                DepartmentOfForeignAffairs agency = dockedEntity.DisplayedEmpire.GetAgency<DepartmentOfForeignAffairs>();
                // A foreign fleet whose displayed empire has no foreign-affairs agency adds
                // nothing.
                if (agency == null)
                {
                    continue;
                }
                if (agency.GetDiplomaticRelation(this.empire).HasAbility(DiplomaticAbilityDefinition.Names.Alliance))
                {
                    defensiveMilitaryPower += dockedEntity.MilitaryPower(SimulationProperties.Ship.DefensiveMilitaryPower);
                }
            }
            return defensiveMilitaryPower;
        }
    }

    public GameEntityGUID GUID
    {
        get;
        private set;
    }

    /// <summary>
    /// Setting the owner caches its index and its domestic-affairs and interior agencies, which
    /// other members read directly. Setting null stores index -1 and clears both agencies.
    /// </summary>
    public Empire Empire
    {
        get
        {
            return this.empire;
        }
        private set
        {
            this.empire = value;
            if (this.empire != null)
            {
                this.empireIndex = this.empire.Index;
                this.departmentOfDomesticAffairs = this.empire.GetAgency<DepartmentOfDomesticAffairs>();
                this.departmentOfTheInterior = this.empire.GetAgency<DepartmentOfTheInterior>();
            }
            else
            {
                this.empireIndex = -1;
                this.departmentOfDomesticAffairs = null;
                this.departmentOfTheInterior = null;
            }
        }
    }

    public int EmpireIndex
    {
        get
        {
            if (this.Empire != null)
            {
                return this.Empire.Index;
            }
            // When no Empire object is bound, such as before Load, the saved index is returned. It
            // is -1 when no owner is set.
            return this.empireIndex;
        }
    }

    /// <summary>
    /// Setting the node also copies its NodePosition, which Load later uses to look the node up
    /// again; setting null stores NodePosition.Invalid.
    /// </summary>
    public StarSystemNode Node
    {
        get
        {
            return this.node;
        }
        private set
        {
            this.node = value;
            if (this.node != null)
            {
                this.NodePosition = this.node.NodePosition;
            }
            else
            {
                this.NodePosition = NodePosition.Invalid;
            }
        }
    }

    /// <summary>
    /// SetState is the path that also swaps the state descriptor, updates the council and raises
    /// OnStarSystemStateChanged when this value changes.
    /// </summary>
    public StarSystemState State
    {
        get;
        protected set;
    }

    /// <summary>
    /// Kept in step with Node by the Node setter.
    /// </summary>
    public NodePosition NodePosition
    {
        get;
        private set;
    }

    public bool IsHomeSystem
    {
        get
        {
            if (this.Node == null)
            {
                return false;
            }
            return this.Node.IsHomeSystem;
        }
    }

    /// <summary>
    /// True only when the node's home-system empire index matches the current owner, so a captured
    /// home system of another empire gives false here while IsHomeSystem stays true.
    /// </summary>
    public bool IsHomeSystemOfCurrentOwner
    {
        get
        {
            if (this.Node == null)
            {
                return false;
            }
            if (this.Empire == null)
            {
                return false;
            }
            return this.Node.HomeSystemEmpireIndex == this.Empire.Index;
        }
    }

    public bool IsMajorHomeSystem
    {
        get
        {
            if (this.Node == null)
            {
                return false;
            }
            return this.Node.IsMajorHomeSystem;
        }
    }

    /// <summary>
    /// The owner check comes first because the fallback below reads departmentOfTheInterior, which
    /// the Empire setter fills. Example: an owner with systems A then B and no home system has A as
    /// main system and B not.
    /// </summary>
    public bool IsMainSystemOfCurrentOwner
    {
        get
        {
            if (this.Node == null)
            {
                return false;
            }
            if (this.Empire == null)
            {
                return false;
            }
            if (this.IsHomeSystemOfCurrentOwner)
            {
                return true;
            }
            // If the owner has no home system, the first system in the owner's list counts as its
            // main system. The list order therefore decides which system that is.
            if (this.departmentOfTheInterior.ColonizedStarSystems.Count > 0)
            {
                bool ownerHasHomeSystem = false;
                for (int i = 0; i < this.departmentOfTheInterior.ColonizedStarSystems.Count; i++)
                {
                    if (this.departmentOfTheInterior.ColonizedStarSystems[i].IsHomeSystemOfCurrentOwner)
                    {
                        ownerHasHomeSystem = true;
                        break;
                    }
                }
                // The home-system scan only decides whether this fallback applies. The current
                // system was already checked by IsHomeSystemOfCurrentOwner.
                if (!ownerHasHomeSystem && this.departmentOfTheInterior.ColonizedStarSystems[0].GUID == this.GUID)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public int ColonizationTurn
    {
        get;
        private set;
    }

    public bool OutpostLockedNotified
    {
        get;
        set;
    }

    /// <summary>
    /// The setter notifies the node every time it is assigned, even with the same value.
    /// </summary>
    public bool IsScheduledForDecolonization
    {
        get
        {
            return this.privateIsScheduledForDecolonization;
        }
        set
        {
            this.privateIsScheduledForDecolonization = value;
            if (this.Node != null)
            {
                this.Node.NotifyColonizationChanged();
            }
        }
    }

    /// <summary>
    /// True after disposal or after MarkAsDestroyed; SetState reads it to skip its last step once
    /// OnStarSystemLost has destroyed the system.
    /// </summary>
    public bool Destroyed
    {
        get
        {
            return this.disposed || this.destroyed;
        }
    }

    /// <summary>
    /// This flag and the other tag-based flags below read tags on the simulation object and are
    /// false while that object is null.
    /// </summary>
    public bool IsBeingInvaded
    {
        get
        {
            return base.SimulationObject != null && base.SimulationObject.Tags.Contains(StarSystemLabel.GroundBattleInProgressTag);
        }
    }

    public bool IsBeingGuarded
    {
        get
        {
            return base.SimulationObject != null && base.SimulationObject.Tags.Contains(StarSystemLabel.GuardedColonizedStarSystem);
        }
    }

    public bool IsBeingBlockaded
    {
        get
        {
            return base.SimulationObject != null && base.SimulationObject.Tags.Contains(StarSystemLabel.BlockadedColonizedStarSystem);
        }
    }

    public bool IsBeingProtected
    {
        get
        {
            return base.SimulationObject != null && base.SimulationObject.Tags.Contains(StarSystemLabel.ProtectedColonizedStarSystem);
        }
    }

    public bool IsUnderSiege
    {
        get
        {
            return base.SimulationObject != null && base.SimulationObject.Tags.Contains(SiegeStarSystemActionDefinition.BesiegedSystemTag);
        }
    }

    public bool IsBeingConverted
    {
        get
        {
            // A system cannot be converted by its own owner's influence, and owners that can root
            // systems are never converted.
            if (this.SystemWhichInfluences == null || this.SystemWhichInfluences.Empire == this.Empire)
            {
                return false;
            }
            if (this.empire != null && this.empire.CanRootSystems)
            {
                return false;
            }
            if (this.departmentOfTheInterior == null)
            {
                return false;
            }
            // Conversion is under way only while the interior department reports a positive gain
            // for the influencing empire; a gain of zero or less means no conversion.
            float influenceConversionGain = this.departmentOfTheInterior.GetInfluenceConversionGain(this, this.SystemWhichInfluences.empire);
            return influenceConversionGain > 0f;
        }
    }

    public bool IsUnderGoldenAge
    {
        get
        {
            return base.SimulationObject != null && base.SimulationObject.Tags.Contains(StarSystemLabel.GoldenAgeInProgressTag);
        }
    }

    /// <summary>
    /// Requires that the node does not forbid conversion, where a missing node forbids nothing, and
    /// that the CanBeConverted property is positive; with no simulation object it is false.
    /// </summary>
    public bool CanBeConverted
    {
        get
        {
            return (this.node == null || !this.node.CannotBeConverted) && base.SimulationObject != null && base.SimulationObject.GetPropertyValue(SimulationProperties.StarSystem.CanBeConverted) > 0f;
        }
    }

    public bool HasObliteratorDefense
    {
        get;
        private set;
    }

    public bool HasObliteratorSuperDefense
    {
        get;
        private set;
    }

    public bool HasHonorSystemBonuses
    {
        get;
        private set;
    }

    public bool HonorStrategyUnlocked
    {
        get;
        private set;
    }

    public float NeighbourRadius
    {
        get;
        private set;
    }

    /// <summary>
    /// Read from the simulation property on each access; RefreshScoreRank compares these values
    /// between systems.
    /// </summary>
    public float GlobalScore
    {
        get
        {
            return this.GetPropertyValue(SimulationProperties.StarSystem.GlobalScore);
        }
    }

    /// <summary>
    /// Unlike the tag flags above, this and the two members after it read SimulationObject without
    /// a null test, so it must be bound.
    /// </summary>
    public bool IsBuildingVictoryWonder
    {
        get
        {
            return base.SimulationObject.Tags.Contains(SimulationProperties.StarSystem.BuildingVictoryWonder);
        }
    }

    public bool HasVictoryWonder
    {
        get
        {
            return base.SimulationObject.GetPropertyValue(SimulationProperties.StarSystem.HasVictoryWonder) > 0f;
        }
    }

    /// <summary>
    /// The same property that HasVictoryWonder tests, rounded to a count. Example: 2.0 gives 2,
    /// while 0.4 gives 0 even though HasVictoryWonder is already true.
    /// </summary>
    public int VictoryWonderCount
    {
        get
        {
            return Mathf.RoundToInt(base.SimulationObject.GetPropertyValue(SimulationProperties.StarSystem.HasVictoryWonder));
        }
    }

    public bool IsBlackedOut
    {
        get;
        private set;
    }

    // The system's IsBlackedOut property counts the turns the blackout still lasts (0: none).
    public int GetBlackoutRemainingTurns()
    {
        if (!this.IsBlackedOut)
        {
            return 0;
        }

        // Fractions round up and negatives clamp to 0: 1.2 gives 2 and -0.5 gives 0. The flag is
        // checked first, so the property value is ignored while IsBlackedOut is false.
        return Math.Max(0, (int)Math.Ceiling(this.GetPropertyValue(SimulationProperties.StarSystem.IsBlackedOut)));
    }

    /// <summary>
    /// -1 in LeechingEmpireIndex means no leeching; any other value counts as leeching.
    /// </summary>
    public bool IsBeingLeeched
    {
        get
        {
            return this.LeechingEmpireIndex != -1;
        }
    }

    public int LeechingEmpireIndex
    {
        get;
        set;
    }

    public List<StaticString> LeechedResources
    {
        get;
        private set;
    }

    public bool LeechDirty
    {
        get;
        set;
    }

    public bool IntermediateTradingRouteIncomeDirty
    {
        get;
        set;
    }

    public int TurnOfLastTraitorsDestruction
    {
        get;
        set;
    }

    /// <summary>
    /// Load builds these read-only views over the backing lists, so later changes to the lists show
    /// through them.
    /// </summary>
    public ReadOnlyCollection<StarSystemImprovement> StarSystemImprovements
    {
        get
        {
            return this.readOnlyStarSystemImprovements;
        }
    }

    public ReadOnlyCollection<RecipeImprovement> RecipeImprovements
    {
        get
        {
            return this.readOnlyRecipeImprovements;
        }
    }

    public ReadOnlyCollection<Improvement> AllImprovements
    {
        get
        {
            // The merged list is built once and then kept, so anything that changes either
            // improvement list must clear cachedAllImprovements.
            if (this.cachedAllImprovements == null)
            {
                // Star-system improvements come first, then recipe improvements. Example: 3 and 2
                // give 5 entries, with the recipe improvements at indices 3 and 4.
                List<Improvement> mergedImprovements = new List<Improvement>();
                for (int i = 0; i < this.starSystemImprovements.Count; i++)
                {
                    mergedImprovements.Add(this.starSystemImprovements[i]);
                }
                for (int j = 0; j < this.recipeImprovements.Count; j++)
                {
                    mergedImprovements.Add(this.recipeImprovements[j]);
                }
                this.cachedAllImprovements = mergedImprovements.AsReadOnly();
            }
            return this.cachedAllImprovements;
        }
    }

    public ReadOnlyCollection<ColonizedPlanet> PlanetsColonized
    {
        get
        {
            // A new read-only wrapper is made on each access. Loops that read it inside their
            // condition allocate on every pass.
            return this.planetsColonized.AsReadOnly();
        }
    }

    public Spaceport Spaceport
    {
        get;
        private set;
    }

    /// <summary>
    /// Empty when no node is bound, as after Release; ToString and Load's corruption log use this
    /// value.
    /// </summary>
    public string LocalizedName
    {
        get
        {
            if (this.Node == null)
            {
                return string.Empty;
            }
            return this.Node.LocalizedName;
        }
    }

    public bool DebugDisplayRepresentatives
    {
        get;
        set;
    }

    /// <summary>
    /// OnRefreshed runs only when the ID really changes; assigning the current value does nothing.
    /// </summary>
    public ulong PauseColonizationActionID
    {
        get
        {
            return this.privatePauseColonizationActionID;
        }
        set
        {
            if (this.privatePauseColonizationActionID != value)
            {
                this.privatePauseColonizationActionID = value;
                this.OnRefreshed();
            }
        }
    }

    /// <summary>
    /// Fetched on first use and kept; SetState looks its state descriptors up here.
    /// </summary>
    public IDatabase<SimulationDescriptor> DescriptorDatabase
    {
        get
        {
            if (this.descriptorsDatabase == null)
            {
                this.descriptorsDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
            }
            return this.descriptorsDatabase;
        }
    }

    public float DockedFleetsFlatHealthRegeneration
    {
        get;
        private set;
    }

    public float DockedFleetsHealthRegenerationRatio
    {
        get;
        private set;
    }

    /// <summary>
    /// -1 marks an unset turn; LoadGame then fills in the current game turn, or 0 without a game.
    /// </summary>
    public int TurnWhenCreated
    {
        get;
        private set;
    }

    public bool OrbitingFleetEffectsDirty
    {
        get;
        set;
    }

    public bool HasOrbitingFleetEffects
    {
        get;
        private set;
    }

    public bool IsWaitingForGroundBattleOutcome
    {
        get;
        set;
    }

    public GameEntityGUID DeliveringPopulationFleet
    {
        get;
        set;
    }

    /// <summary>
    /// Uses this system's own fog radius and galaxy position.
    /// </summary>
    public void SetFogOfWarDirty()
    {
        this.SetFogOfWarDirty(this.FogOfWarRadius, this.GalaxyPosition);
    }

    /// <summary>
    /// Does nothing when the server reports an entity seen by this system.
    /// </summary>
    public void OnServerSeeEntity(IVisibleEntity entity, bool canSendOrders)
    {
    }

    /// <summary>
    /// Lazily yields each colonized system registered at each neighbouring node, so a node holding
    /// several systems yields all of them. Because this is an iterator, the repository lookup and
    /// its assert run when enumeration starts, not at the call.
    /// </summary>
    public IEnumerable<ColonizedStarSystem> GetNeighbours(Empire empire = null)
    {
        IColonizedStarSystemRepositoryService repository = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(repository);
        IEnumerable<GameNode> gameNodes;
        if (empire != null)
        {
            // Neighbours are found without an empire by allowing wormholes and using empire index
            // 0.
            gameNodes = this.Node.GetNeighbours(empire.HasWormholeTechnology, empire.Index);
        }
        else
        {
            gameNodes = this.Node.GetNeighbours(true, 0);
        }
        foreach (GameNode gameNode in gameNodes)
        {
            foreach (ColonizedStarSystem originSystem in repository.GetValues(gameNode.NodePosition))
            {
                yield return originSystem;
            }
        }
    }

    /// <summary>
    /// Assigning the current state does nothing and None is rejected with a logged error. Example:
    /// Outpost to Colony sets outpostBecomesColony and becomesColony; Colony to Lost sets
    /// stopsBeingColony and later runs the lost-system block.
    /// </summary>
    public virtual void SetState(StarSystemState state)
    {
        if (this.State == state)
        {
            return;
        }
        if (state == StarSystemState.None)
        {
            Game.LogError("State should not be 'None' at this point.");
            return;
        }
        StarSystemState previousState = this.State;
        // The transition flags are taken before State is overwritten, because each one compares
        // the old state with the new one.
        bool becomesColony = this.State != StarSystemState.Colony && state == StarSystemState.Colony;
        bool stopsBeingColony = this.State == StarSystemState.Colony && state != StarSystemState.Colony;
        bool outpostBecomesColony = this.State == StarSystemState.Outpost && state == StarSystemState.Colony;
        // Full ownership is turned off before the state changes, and only when an outpost becomes
        // a colony.
        if (state == StarSystemState.Colony && this.State == StarSystemState.Outpost)
        {
            this.SetFullOwnership(false);
        }
        this.State = state;
        // Only one state descriptor may be present, so the old one is removed by type before the
        // descriptor for the new state is looked up. A missing entry in the database just leaves
        // no state descriptor.
        base.RemoveDescriptorByType("ColonizedStarSystemState");
        SimulationDescriptor descriptor;
        // The key is the prefix followed by the enum name, so Colony looks up
        // ColonizedStarSystemStateColony.
        if (this.DescriptorDatabase.TryGetValue(string.Format("ColonizedStarSystemState{0}", state), out descriptor))
        {
            this.AddDescriptor(descriptor, false);
        }
        // Lost-system effects from a raze are removed on every state change, including a change
        // back to Lost.
        base.RemoveDescriptorByType(GroundBattleOutcomeRazeDefinition.LostSystemEffectsDescriptorType);
        this.Refresh(false);
        // The owner is refreshed through the field, so SetState needs an owner bound.
        this.empire.Refresh(false);
        // Auto-improvements are updated only where the owner has a server controller, and never
        // for a lost system.
        if (state != StarSystemState.Lost && this.Empire.PlayerControllers.Server != null)
        {
            this.departmentOfTheInterior.ServerUpdateAutoImprovements(this);
        }
        // Only major empires hold councils; UpdateCouncil adds one for Colony and removes it for
        // any other state.
        if (this.empire is MajorEmpire)
        {
            this.UpdateCouncil(state);
        }
        // Listeners are notified before the colony and no-longer-colony hooks run, so they see the
        // new State but not the results of those hooks.
        this.NotifyStarSystemStateChanged(previousState, state);
        if (outpostBecomesColony)
        {
            // An outpost that becomes a colony drops its migration growth source and recomputes
            // its growth stock before the two events are sent.
            this.SetColonyWhichProvidesGrowthViaMigration(null);
            this.UpdateMaximumPopulationGrowthStock();
            IEventService service = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
            service.Notify(new EventOutpostTurnedToColony(this.empire, this));
            service.Notify(new EventColonyEstablished(this.empire, this));
        }
        if (becomesColony)
        {
            this.OnSystemStateSetToColony();
        }
        if (stopsBeingColony)
        {
            this.OnSystemStateSetToNoLongerColony();
        }
        // Curiosities are auto-discovered on each change into Colony, only where a server
        // controller exists, which ServerAutoDiscoverCuriosities asserts.
        if (this.State == StarSystemState.Colony && this.Empire.PlayerControllers.Server != null)
        {
            this.ServerAutoDiscoverCuriosities();
        }
        if (this.State == StarSystemState.Lost)
        {
            this.OnStarSystemLost();
            if (this.lastInvasionTurnPerEmpireIndex != null)
            {
                // Once a system is lost, every empire's last invasion turn goes back to -1.
                for (int i = 0; i < this.lastInvasionTurnPerEmpireIndex.Length; i++)
                {
                    this.lastInvasionTurnPerEmpireIndex[i] = -1;
                }
            }
        }
        // OnStarSystemLost may have destroyed the system, in which case the influence and
        // docked-fleet refresh is skipped.
        if (!this.Destroyed)
        {
            // Records the influence radius after the refreshes above have applied the new state
            // descriptor.
            this.LastInfluenceValue = this.GetPropertyValue(SimulationProperties.StarSystem.SystemInfluenceRadius);
            IEndTurnService service2 = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
            Game.AssertNotNull(service2);
            IEndTurnControl endTurnControl = service2 as IEndTurnControl;
            Game.AssertNotNull(endTurnControl);
            // Docked fleets only re-evaluate influence during the main or finished turn phases,
            // not while loading or in other client states.
            if (endTurnControl.LastGameClientState is GameClientState_Turn_Main || endTurnControl.LastGameClientState is GameClientState_Turn_Finished)
            {
                for (int j = 0; j < this.Node.DockedEntities.Count; j++)
                {
                    this.Node.DockedEntities[j].RefreshInfluence(false);
                }
            }
        }
    }

    /// <summary>
    /// Migration and effect-zone targeting depend on whether the system is a colony.
    /// </summary>
    protected virtual void OnSystemStateSetToColony()
    {
        this.SetMigrationDirty();
        this.EffectZoneTargetDirty = true;
    }

    protected virtual void OnSystemStateSetToNoLongerColony()
    {
        this.SetMigrationDirty();
        this.EffectZoneTargetDirty = true;
    }

    public override void AddDescriptor(SimulationDescriptor descriptor, bool silent = false)
    {
        base.AddDescriptor(descriptor, silent);
        if (this.DescriptorCollectionChanged != null)
        {
            // Listeners are called after the base class has added the descriptor, which is passed
            // as the changed element.
            this.DescriptorCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, descriptor));
        }
    }

    public override void RemoveDescriptor(SimulationDescriptor descriptor)
    {
        base.RemoveDescriptor(descriptor);
        if (this.DescriptorCollectionChanged != null)
        {
            this.DescriptorCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, descriptor));
        }
    }

    /// <summary>
    /// Only sets the flag so Destroyed reports true; nothing is released here.
    /// </summary>
    public void MarkAsDestroyed()
    {
        this.destroyed = true;
    }

    /// <summary>
    /// After the planet is added, the system refreshes and recomputes its maximum population growth
    /// stock.
    /// </summary>
    public void AddColonizedPlanet(ColonizedPlanet colonizedPlanet)
    {
        if (colonizedPlanet == null)
        {
            // A null planet is rejected before the duplicate assert, so the list never holds null.
            throw new NullReferenceException("planet");
        }
        // Adding the same planet twice trips this assert.
        Game.Assert(!this.planetsColonized.Contains(colonizedPlanet));
        this.planetsColonized.Add(colonizedPlanet);
        this.Refresh(false);
        this.UpdateMaximumPopulationGrowthStock();
    }

    /// <summary>
    /// The planet must already be in the list; after removal the system refreshes and recomputes
    /// its growth stock, as AddColonizedPlanet does.
    /// </summary>
    public void RemovePlanetColonized(ColonizedPlanet colonizedPlanet)
    {
        if (colonizedPlanet == null)
        {
            throw new NullReferenceException("planet");
        }
        Game.Assert(this.planetsColonized.Contains(colonizedPlanet));
        this.planetsColonized.Remove(colonizedPlanet);
        // Removing a planet also detaches its simulation child, which AddColonizedPlanet does not
        // attach.
        base.SimulationObject.RemoveChild(colonizedPlanet);
        this.Refresh(false);
        this.UpdateMaximumPopulationGrowthStock();
    }

    /// <summary>
    /// Linear search by GUID that returns the first match, or null when no colonized planet
    /// matches.
    /// </summary>
    public ColonizedPlanet GetColonizedPlanet(GameEntityGUID guid)
    {
        if (this.PlanetsColonized != null)
        {
            for (int i = 0; i < this.PlanetsColonized.Count; i++)
            {
                if (this.PlanetsColonized[i].GUID == guid)
                {
                    return this.PlanetsColonized[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Matches by planet reference and returns the first colonized planet wrapping it, or null.
    /// </summary>
    public ColonizedPlanet GetColonizedPlanet(Planet planet)
    {
        if (this.PlanetsColonized != null)
        {
            for (int i = 0; i < this.PlanetsColonized.Count; i++)
            {
                if (this.PlanetsColonized[i].Planet == planet)
                {
                    return this.PlanetsColonized[i];
                }
            }
        }
        return null;
    }

    public Empire GetEmpire()
    {
        return this.Empire;
    }

    /// <summary>
    /// Collects curiosities on colonized planets that are flagged for discovery on colonization and
    /// can be searched by the owner, then posts a single discovery order for all of them. Example:
    /// two planets with one eligible curiosity each give one order holding two GUIDs.
    /// </summary>
    public void ServerAutoDiscoverCuriosities()
    {
        Game.AssertNotNull(this.empire.PlayerControllers.Server);
        // Outposts and lost systems discover nothing.
        if (this.State != StarSystemState.Colony)
        {
            return;
        }
        for (int i = 0; i < this.PlanetsColonized.Count; i++)
        {
            Planet planet = this.PlanetsColonized[i].Planet;
            for (int j = 0; j < planet.CuriosityCount; j++)
            {
                Curiosity curiosity = planet.Curiosities[j];
                if (curiosity.CuriosityDefinition.DiscoverOnColonization && curiosity.CanBeSearched(this.empire, null, null))
                {
                    // guidsCache is shared and is only cleared after an order has been posted, so
                    // when nothing qualifies it is left empty.
                    this.guidsCache.Add(curiosity.GUID);
                }
            }
        }
        if (this.guidsCache.Count > 0)
        {
            OrderDiscoverCuriosity order = new OrderDiscoverCuriosity(this.guidsCache.ToArray(), new Empire[]
            {
                this.empire
            });
            this.empire.PlayerControllers.Server.PostOrder(order);
            this.guidsCache.Clear();
        }
    }

    /// <summary>
    /// clamped chooses the treasury's clamped transfer; false uses the unclamped one. The owner
    /// must be set, since its treasury agency is asserted.
    /// </summary>
    public virtual void TryTransferResources(StaticString resourceName, float amount, bool clamped = true)
    {
        DepartmentOfTheTreasury agency = this.Empire.GetAgency<DepartmentOfTheTreasury>();
        Game.AssertNotNull(agency);
        if (clamped)
        {
            agency.TryTransferResources(this, resourceName, amount);
        }
        else
        {
            agency.TryTransferResourcesUnclamped(this, resourceName, amount);
        }
        // After a transfer both the system and its empire are refreshed so derived values take the
        // new stock into account.
        this.Refresh(false);
        this.Empire.Refresh(false);
    }

    /// <summary>
    /// Always returns false with a null context, so this system supplies no interpreter context.
    /// </summary>
    public bool TryResolve(out InterpreterContext context)
    {
        context = null;
        return false;
    }

    public virtual void Load()
    {
        // Load is guarded so the node events are subscribed only once. Release clears isLoaded so
        // a later Load can subscribe again.
        if (this.isLoaded)
        {
            return;
        }
        this.isLoaded = true;
        // The loop runs backwards so RemoveAt does not skip entries. Corrupted improvements are
        // dropped before the read-only views are made over the same lists.
        for (int i = this.starSystemImprovements.Count - 1; i >= 0; i--)
        {
            StarSystemImprovement starSystemImprovement = this.starSystemImprovements[i];
            if (starSystemImprovement == null || starSystemImprovement.StarSystemImprovementDefinition == null)
            {
                this.starSystemImprovements.RemoveAt(i);
                Diagnostics.LogError("Removing a StarSystemImprovement from {0} because its data is corrupted", this.LocalizedName);
            }
        }
        // Only star-system improvements are checked for corruption above; recipe improvements are
        // wrapped as they are.
        this.readOnlyStarSystemImprovements = this.starSystemImprovements.AsReadOnly();
        this.readOnlyRecipeImprovements = this.recipeImprovements.AsReadOnly();
        // Node is looked up again from the saved NodePosition when it is missing or no longer
        // matches.
        if (this.Node == null || this.Node.NodePosition != this.NodePosition)
        {
            IPositioningService service = Cyrotor.Unity.Framework.Services.GetService<IPositioningService>();
            Game.AssertNotNull(service);
            this.Node = (service.GetGameNode(this.NodePosition) as StarSystemNode);
        }
        // Load cannot go on without the node, since its events are subscribed next.
        Game.AssertNotNull(this.Node);
        this.Node.Visibility.OnLayerChanged += this.NodeVisibility_OnLayerChanged;
        this.Node.Visibility.OnInvisibilityChanged += this.NodeVisibility_OnInvisibilityChanged;
        this.Node.SystemWhichInfluencesChanged += this.Node_SystemWhichInfluencesChanged;
        this.Node.OnDockedEntitiesCollectionChanged += this.Node_OnDockedEntitiesCollectionChanged;
        this.Node.DockedFleetsModified += this.Node_DockedFleetsModified;
        this.Node.OnOrbitEntitiesCollectionChanged += this.Node_OnOrbitEntitiesCollectionChanged;
        IGameService service2 = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
        // The game from the game service is cast to Game, whose Empires list is indexed by the
        // saved empireIndex below.
        Game game = service2.Game as Game;
        // The owner is looked up again from the saved empire index, so that index must be valid in
        // game.Empires.
        if (this.Empire == null || this.Empire.Index != this.empireIndex)
        {
            this.Empire = game.Empires[this.empireIndex];
        }
        Game.AssertNotNull(this.Empire);
        // These loaders run only after both Node and Empire have been resolved above.
        this.LoadPlanets();
        this.LoadPopulation();
        this.LoadRebellion();
        this.LoadImprovements();
        this.LoadRanks();
        // Spaceport and citadel are optional. The citadel is also bound to this system and added
        // as a simulation child.
        if (this.Spaceport != null)
        {
            this.Spaceport.Load();
        }
        if (this.Citadel != null)
        {
            this.Citadel.Load();
            this.Citadel.Bind(this);
            base.AddChild(this.Citadel);
        }
        // A visibility object over the node's visibility is created only if none exists, and it is
        // loaded in either case.
        if (this.Visibility == null)
        {
            this.Visibility = new EntityVisibility(this.Node.Visibility);
        }
        this.Visibility.Load(this);
        // Visibility must be loaded before its layer event is subscribed. Release unsubscribes it
        // in the reverse order.
        this.Visibility.OnLayerChanged += this.OwnVisibility_OnLayerChanged;
        // Vision and fog are marked dirty and the system is refreshed last, after every part has
        // loaded.
        this.SetVisionAndFogOfWarDirty();
        this.Refresh(false);
    }

    /// <summary>
    /// Second load phase. After happiness and the spaceport it resolves saved GUID links, restores
    /// political opposition, the supervisor, influence state, invasion turns and creation turn,
    /// refreshes the node's roots and finally loads each planet's game state.
    /// </summary>
    public virtual void LoadGame(Game game)
    {
        this.RefreshHappinessStatus(false);
        if (this.Spaceport != null)
        {
            this.Spaceport.LoadGame(this, game);
        }
        // Migration and decay links are saved only as GUIDs and are resolved here, once every
        // entity has been loaded.
        if (this.OutpostMigrationSource == null && this.outpostMigrationSourceGUID.IsValid)
        {
            IGameEntityRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
            Game.AssertNotNull(service);
            ColonizedStarSystem colonizedStarSystem;
            if (!service.TryGetValue(this.outpostMigrationSourceGUID, out colonizedStarSystem))
            {
                Game.LogError("Could not retrieve entity #{0}", new object[]
                {
                    this.outpostMigrationSourceGUID
                });
                // A missing migration source skips only the migration restore step.
            }
            else if (this.needToCreateOutpostMigrationFlux)
            {
                this.SetColonyWhichProvidesGrowthViaMigration(colonizedStarSystem);
            }
            else
            {
                this.OutpostMigrationSource = colonizedStarSystem;
                if (this.OutpostMigrationFlux == null)
                {
                    this.OutpostMigrationFlux = new OutpostMigrationFlux(this);
                }
                this.OutpostMigrationFlux.Load(this.OutpostMigrationSource, this);
                this.OutpostMigrationSource.OutpostMigrationDestinationSystems.Add(this);
                this.ApplyOutpostEmigrationDescriptor(this.OutpostMigrationSource);
            }
        }
        if (this.EmpireWhoCausedDecay == null && this.empireWhoCausedDecayGUID.IsValid)
        {
            IGameEntityRepositoryService service2 = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
            Game.AssertNotNull(service2);
            Empire empire;
            if (!service2.TryGetValue(this.empireWhoCausedDecayGUID, out empire))
            {
                Game.LogError("Could not retrieve entity #{0}", new object[]
                {
                    this.empireWhoCausedDecayGUID
                });
            }
            Empire empire2;
            if (this.displayedEmpireWhoCausedDecayGUID.IsValid)
            {
                if (!service2.TryGetValue(this.displayedEmpireWhoCausedDecayGUID, out empire2))
                {
                    Game.LogError("Could not retrieve entity #{0}", new object[]
                    {
                        this.displayedEmpireWhoCausedDecayGUID
                    });
                }
            }
            else
            {
                // When no displayed empire was saved, the real empire that caused decay is used as
                // the displayed one.
                empire2 = empire;
            }
            // Decay is restored only when both the real and the displayed empire are non-null
            // after the lookups; otherwise only errors are logged.
            if (empire != null && empire2 != null)
            {
                this.SetEmpireWhoCausedDecay(empire, empire2, true);
            }
        }
        this.RefreshPoliticalOpposition(true);
        // A saved supervisor whose definition is missing is dropped instead of being loaded.
        if (this.Supervisor != null)
        {
            if (this.Supervisor.Definition == null)
            {
                this.Supervisor = null;
            }
            else
            {
                this.Supervisor.LoadGame(game, this);
            }
        }
        this.RefreshInfluenceState();
        // Saves that have no invasion-turn array get one sized to the empire count, filled with
        // -1.
        if (this.lastInvasionTurnPerEmpireIndex == null && game != null)
        {
            this.lastInvasionTurnPerEmpireIndex = new int[game.EmpiresCount];
            for (int i = 0; i < this.lastInvasionTurnPerEmpireIndex.Length; i++)
            {
                this.lastInvasionTurnPerEmpireIndex[i] = -1;
            }
        }
        if (this.TurnWhenCreated == -1)
        {
            // Example: a system saved with -1 and loaded on turn 40 gets 40.
            this.TurnWhenCreated = ((game != null) ? game.Turn : 0);
        }
        Game.AssertNotNull(this.Node);
        // The node's roots are updated for this system once Node is confirmed.
        this.Node.Roots.UpdateColonizedStarSystem();
        // Spawn points are looked up only when unset and the saved GUID is valid; the population
        // spawn point below follows the same pattern.
        if (this.ShipsSpawnPoint == null && this.shipsSpawnPointGUID.IsValid)
        {
            IGameEntityRepositoryService service3 = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
            Game.AssertNotNull(service3);
            ColonizedStarSystem shipsSpawnPoint;
            if (!service3.TryGetValue(this.shipsSpawnPointGUID, out shipsSpawnPoint))
            {
                Game.LogError("Could not retrieve entity#{0}", new object[]
                {
                    this.shipsSpawnPointGUID
                });
                // An unresolved spawn-point GUID is cleared so it is not looked up again. The
                // spawn point then stays null.
                this.shipsSpawnPointGUID = GameEntityGUID.Zero;
            }
            this.ShipsSpawnPoint = shipsSpawnPoint;
        }
        if (this.PopulationsSpawnPoint == null && this.populationsSpawnPointGUID.IsValid)
        {
            IGameEntityRepositoryService service4 = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
            Game.AssertNotNull(service4);
            ColonizedStarSystem populationsSpawnPoint;
            if (!service4.TryGetValue(this.populationsSpawnPointGUID, out populationsSpawnPoint))
            {
                Game.LogError("Could not retrieve entity#{0}", new object[]
                {
                    this.populationsSpawnPointGUID
                });
                this.populationsSpawnPointGUID = GameEntityGUID.Zero;
            }
            this.PopulationsSpawnPoint = populationsSpawnPoint;
        }
        // Each planet's game state loads last, after all links above are resolved.
        for (int j = 0; j < this.PlanetsColonized.Count; j++)
        {
            this.PlanetsColonized[j].LoadGame(game);
        }
    }

    /// <summary>
    /// Undoes Load and the links LoadGame restored. Planets are released and cleared, migration
    /// links are cut in both directions, decay is cleared, populations are unhooked and disposed,
    /// and node events, the hero and visibility are detached.
    /// </summary>
    public void Release()
    {
        if (this.planetsColonized != null)
        {
            foreach (ColonizedPlanet colonizedPlanet in this.planetsColonized)
            {
                colonizedPlanet.Release();
            }
            this.planetsColonized.Clear();
        }
        this.ResetImmigratingSystem();
        this.MigrationSourceSystems.Clear();
        // Destinations are walked backwards because each SetColonyWhichProvidesGrowthViaMigration
        // call may remove that system from this list.
        for (int i = this.OutpostMigrationDestinationSystems.Count - 1; i >= 0; i--)
        {
            this.OutpostMigrationDestinationSystems[i].SetColonyWhichProvidesGrowthViaMigration(null);
        }
        // This system's own migration source is cut after its destinations have been cut.
        this.SetColonyWhichProvidesGrowthViaMigration(null);
        this.SetEmpireWhoCausedDecay(null, null, true);
        foreach (KeyValuePair<StaticString, Population> keyValuePair in this.populationsByAffinity)
        {
            PopulationStarSystem populationStarSystem = keyValuePair.Value as PopulationStarSystem;
            if (populationStarSystem != null)
            {
                // The political score handler is removed before each population is disposed.
                populationStarSystem.OnPoliticalScoreChanged -= this.PopulationActivePolitics_OnPoliticalScoreChanged;
                populationStarSystem.Dispose();
            }
        }
        this.populationsByAffinity.Clear();
        // Node events are only unsubscribed if Load subscribed them.
        if (this.Node != null && this.isLoaded)
        {
            this.Node.DockedFleetsModified -= this.Node_DockedFleetsModified;
            this.Node.OnDockedEntitiesCollectionChanged -= this.Node_OnDockedEntitiesCollectionChanged;
            this.Node.SystemWhichInfluencesChanged -= this.Node_SystemWhichInfluencesChanged;
            this.Node.Visibility.OnLayerChanged -= this.NodeVisibility_OnLayerChanged;
            this.Node.Visibility.OnInvisibilityChanged -= this.NodeVisibility_OnInvisibilityChanged;
            this.Node.OnOrbitEntitiesCollectionChanged -= this.Node_OnOrbitEntitiesCollectionChanged;
        }
        // The hero ship is taken off the hangar at this node and the hangar refreshed. The owner
        // must still be set here, since its defense agency is read through the field.
        if (this.AssignedHero != null)
        {
            DepartmentOfDefense agency = this.empire.GetAgency<DepartmentOfDefense>();
            Hangar hangar = agency.GetHangar(this.NodePosition);
            if (hangar != null)
            {
                hangar.HeroShip = null;
                hangar.Refresh(false);
            }
            this.AssignedHero.SkillsUpdated -= this.Hero_SkillsUpdated;
            this.AssignedHero = null;
        }
        if (this.Visibility != null)
        {
            this.Visibility.OnLayerChanged -= this.OwnVisibility_OnLayerChanged;
            this.Visibility.Release();
            this.Visibility = null;
        }
        // Node is cleared last because the steps above it still read Node and NodePosition.
        if (this.Node != null)
        {
            this.Node.BlackedOutSystems.Remove(this);
            this.Node = null;
        }
        // Clearing the flag lets Load run its full body again.
        this.isLoaded = false;
    }

    /// <summary>
    /// Always reports no mapping override, with an empty name.
    /// </summary>
    public bool TryResolve(out string mappingName)
    {
        mappingName = string.Empty;
        return false;
    }

    /// <summary>
    /// Ranks are computed lazily only while no array exists. Once it exists, a slot for another
    /// empire is not filled here and stays -1 until RefreshScoreRank is called for that empire.
    /// </summary>
    public int GetScoreRank(int empireIndex)
    {
        // The lazy refresh can still leave the array null when this system is not a colony, so the
        // bounds check below also covers null and returns -1.
        if (this.scoreRankPerEmpireIndex == null)
        {
            this.RefreshScoreRank(empireIndex);
        }
        // Any index outside the empire range, including negative values, yields -1 rather than
        // throwing.
        if (this.scoreRankPerEmpireIndex != null && 0 <= empireIndex && empireIndex < this.scoreRankPerEmpireIndex.Length)
        {
            return this.scoreRankPerEmpireIndex[empireIndex];
        }
        return -1;
    }

    public void RefreshScoreRank(int empireIndex)
    {
        // Only colonies are ranked, so an outpost or lost system keeps whatever ranks it already
        // had.
        if (this.State != StarSystemState.Colony)
        {
            return;
        }
        IGameService service = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
        Game game = (Game)service.Game;
        // The array is sized to every empire on first use, and each slot stays -1 until a rank is
        // computed for that empire.
        if (this.scoreRankPerEmpireIndex == null)
        {
            this.scoreRankPerEmpireIndex = new int[game.EmpiresCount];
            for (int i = 0; i < this.scoreRankPerEmpireIndex.Length; i++)
            {
                this.scoreRankPerEmpireIndex[i] = -1;
            }
        }
        // empireIndex must be a valid index into game.Empires.
        Empire empire = game.Empires[empireIndex];
        // Empires that have not seen this node keep their previous rank, which stays -1 if never
        // computed.
        if ((byte)this.Node.Visibility[empire] < 1)
        {
            return;
        }
        DepartmentOfIntelligence agency = empire.GetAgency<DepartmentOfIntelligence>();
        // Without an intelligence agency the rank for that empire is not computed.
        if (agency == null)
        {
            return;
        }
        // Rank is the count of other known colonies with a strictly higher GlobalScore, so 0 means
        // best and ties share a rank. Example: known scores 50, 80, 80 against this system's 70
        // give rank 2.
        int scoreRank = 0;
        foreach (ColonizedStarSystem colonizedStarSystem in agency.GetKnownColonizedStarSystems())
        {
            if (colonizedStarSystem != this)
            {
                if (colonizedStarSystem.State == StarSystemState.Colony)
                {
                    if (colonizedStarSystem.GlobalScore > this.GlobalScore)
                    {
                        scoreRank++;
                    }
                }
            }
        }
        this.scoreRankPerEmpireIndex[empireIndex] = scoreRank;
    }

    /// <summary>
    /// Example: a node named X and entity name Y give "X (Y)"; with no node the text is " (Y)".
    /// </summary>
    public override string ToString()
    {
        return this.LocalizedName + " (" + this.Name + ")";
    }

    /// <summary>
    /// Only star-system improvements are removed; recipe improvements are left in place.
    /// </summary>
    public void Raze()
    {
        // The loop runs backwards because removing an improvement shrinks the list. The flag
        // passed with each removal is true only for improvements that are not eternal.
        for (int i = this.StarSystemImprovements.Count - 1; i >= 0; i--)
        {
            StarSystemImprovement improvement = this.StarSystemImprovements[i];
            bool eraseImprovement = !improvement.IsEternal;
            this.RemoveStarSystemImprovement(improvement, eraseImprovement);
        }
    }

    /// <summary>
    /// Looked up from the owner on each access, unlike the cached interior agency, so Empire must
    /// be set.
    /// </summary>
    private DepartmentOfCommerce DepartmentOfCommerce
    {
        get
        {
            return this.Empire.GetAgency<DepartmentOfCommerce>();
        }
    }

    public bool HasPortal()
    {
        // Reads SimulationObject without a null test; a positive value means a portal.
        return base.SimulationObject.GetPropertyValue(SimulationProperties.StarSystem.HasPortal) > 0f;
    }

    /// <summary>
    /// The latest turn any empire invaded this system, -1 when none has.
    /// </summary>
    public int GetLastInvasionTurn()
    {
        int lastInvasionTurn = -1;
        if (this.lastInvasionTurnPerEmpireIndex != null)
        {
            for (int i = 0; i < this.lastInvasionTurnPerEmpireIndex.Length; i++)
            {
                // Example: per-empire turns -1, 12 and 7 give 12.
                lastInvasionTurn = Math.Max(lastInvasionTurn, this.lastInvasionTurnPerEmpireIndex[i]);
            }
        }

        return lastInvasionTurn;
    }

    /// <summary>
    /// Negative or out-of-range indexes and a missing array all return -1 instead of throwing.
    /// </summary>
    public int GetEmpireLastInvasionTurn(int empireIndex)
    {
        if (this.lastInvasionTurnPerEmpireIndex == null || empireIndex < 0 || empireIndex >= this.lastInvasionTurnPerEmpireIndex.Length)
        {
            return -1;
        }

        return this.lastInvasionTurnPerEmpireIndex[empireIndex];
    }

    public void SetEmpireLastInvasionTurn(int empireIndex, int turn)
    {
        // Needs the array that LoadGame creates and an index within it; the event is raised only
        // on a real change.
        Game.AssertNotNull(this.lastInvasionTurnPerEmpireIndex);
        Game.Assert(empireIndex >= 0 && empireIndex < this.lastInvasionTurnPerEmpireIndex.Length);
        if (this.lastInvasionTurnPerEmpireIndex[empireIndex] == turn)
        {
            return;
        }

        this.lastInvasionTurnPerEmpireIndex[empireIndex] = turn;
        if (this.OnLastInvasionTurnChanged != null)
        {
            this.OnLastInvasionTurnChanged(this, EventArgs.Empty);
        }
    }

    public void NotifyTraitorCollectionChanged(CollectionChangeAction action, object population)
    {
        if (this.TraitorCollectionChange != null)
        {
            this.TraitorCollectionChange(this, new CollectionChangeEventArgs(action, population));
        }
    }

    public void NotifyStarSystemSiegeStateChanged()
    {
        if (this.OnSiegeStateChanged != null)
        {
            this.OnSiegeStateChanged(this, EventArgs.Empty);
        }
    }

    private void NotifyStarSystemStateChanged(StarSystemState oldState, StarSystemState state)
    {
        if (this.OnStarSystemStateChanged != null)
        {
            // SetState calls this after State, descriptors and council have been updated.
            this.OnStarSystemStateChanged(this, new StarSystemStateChangedEventArgs(this, oldState, state));
        }
    }

    /// <summary>
    /// Re-applies the system descriptors that the support modules of the owner's fleets in orbit
    /// give; HasOrbitingFleetEffects tells whether any applies.
    /// </summary>
    public void UpdateOrbitingFleetEffects()
    {
        // Every old support-module descriptor is removed first, so fleets that have left stop
        // contributing.
        base.RemoveDescriptorByType(SystemSupportModuleDefinition.DescriptorType);
        bool hasOrbitingFleetEffects = false;
        // A lost or nodeless system gets no orbit effects and the flag ends false.
        if (this.Node != null && this.State != StarSystemState.Lost)
        {
            foreach (Fleet fleet in this.Node.DockedEntities)
            {
                // Only the owner's fleets count here, unlike
                // AlliedFleetsInOrbitDefensiveMilitaryPower, which also counts allies.
                if (fleet.IsDestroyed || fleet.Empire != this.Empire)
                {
                    continue;
                }

                foreach (Ship ship in fleet.Ships)
                {
                    foreach (SimulationDescriptor descriptor in ship.GetOrbitEffects())
                    {
                        // Each added descriptor also raises DescriptorCollectionChanged through
                        // the AddDescriptor override.
                        this.AddDescriptor(descriptor, false);
                        hasOrbitingFleetEffects = true;
                    }
                }
            }
        }

        this.HasOrbitingFleetEffects = hasOrbitingFleetEffects;
        this.Refresh(false);
    }

    /// <summary>
    /// A colony of a major empire has a council; in any other state the system has none.
    /// </summary>
    private void UpdateCouncil(StarSystemState state)
    {
        // A fresh agency lookup is used instead of the cached departmentOfDomesticAffairs; with no
        // agency nothing changes.
        DepartmentOfDomesticAffairs departmentOfDomesticAffairs = this.Empire.GetAgency<DepartmentOfDomesticAffairs>();
        if (departmentOfDomesticAffairs == null)
        {
            return;
        }

        if (state == StarSystemState.Colony)
        {
            departmentOfDomesticAffairs.AddCouncilTo<ColonizedStarSystem>(this);
        }
        else
        {
            departmentOfDomesticAffairs.RemoveCouncilFrom<ColonizedStarSystem>(this);
        }
    }

    /// <summary>
    /// Rebinds the saved colonized planets to this system, registers them and restores their
    /// populations and improvements, as a newly colonized planet gets.
    /// </summary>
    private void LoadPlanets()
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);
        for (int i = 0; i < this.planetsColonized.Count; i++)
        {
            ColonizedPlanet colonizedPlanet = this.planetsColonized[i];
            colonizedPlanet.Bind(this, false);
            // Planets already in the entity repository are not registered a second time.
            if (!gameEntityRepositoryService.Contains(colonizedPlanet.GUID))
            {
                gameEntityRepositoryService.Register(colonizedPlanet);
            }

            colonizedPlanet.Load();
        }
    }
}
