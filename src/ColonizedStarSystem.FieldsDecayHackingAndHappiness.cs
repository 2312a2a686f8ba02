    /*
     * Holds the state of a star system owned by an empire and runs three pieces of its turn logic:
     * decay after the system is lost, hacking eligibility and happiness status.
     * SetEmpireWhoCausedDecay records the decaying empire, gives that empire hunting-ground
     * descriptors and links the node to this system. ClientComputeDecay then takes a number of
     * steps each turn, and each step removes one destructible improvement or makes a population
     * transfer, until nothing is left. Hacking checks come in two halves: CanHack covers the
     * starting side and hands the target-side rules to target.CanBeHacked. Refresh compares
     * happiness before and after the base refresh, and on a change RefreshHappinessStatus picks
     * the matching status and swaps its descriptors in.
     */
    using Cyrotor.Collections;
    using Cyrotor.Serialization;
    using Cyrotor.Unity.Event;
    using Cyrotor.Unity.Framework;
    using Cyrotor.Unity.Game;
    using Cyrotor.Unity.Gui;
    using Cyrotor.Unity.Simulation;
    using Cyrotor.Unity.Simulation.Advanced;
    using Cyrotor.Unity.Steam;
    using Newtonsoft.Json;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;

    [SerializationVersion(Version = (uint)17u)]
    public partial class ColonizedStarSystem : SimulationObjectWrapper, IHackingOperationStart, IHackingOperationTarget, IVisionEntityController, IHappinessProvider, IConstructibleContext, IEffectZoneTarget, IEncounterEntityProvider, IEncounterGlobalEffectProvider, IEntityActionContextProvider_DockedEntities, IEntityActionContextProvider_OrbitEntities, IHeroAssignation, IRankHolder, ICouncilOwner, ILocalManpowerHolder, IRebellionProvider, IVisibleEntity, IGameEntityWithVision, IGameEntityWithPosition, IGalaxyEntityMappingOverride, ILocalizedNameProvider, ISimulationObjectProvider, IEntityActionInitiator, IEmpireProvider, IHackingProgramTarget, IHackingOperationEntity, IGameEntityWithGalaxyPosition, INodePositionProvider, IGameEntity, ICostResolutionContext, ILevelHolder, IPopulationOwner<Population>, IVisionEntity, IFogOfWarProviderEntity
    {
        #region Delegates and Events

        /// <summary>
        /// Raised by BindCitadel after the new citadel is bound, attached as a child simulation
        /// object and the system refreshed.
        /// </summary>
        public event EventHandler OnCitadelBound;

        /// <summary>
        /// Raised by UnbindCitadel only when a citadel was actually bound; unbinding an empty slot
        /// raises nothing.
        /// </summary>
        public event EventHandler OnCitadelUnbound;

        /// <summary>
        /// Raised by SetHappinessStatus when the status really changes and the call isn't silent.
        /// </summary>
        public event EventHandler<HappinessStatusChangedEventArgs> OnHappinessStatusChanged;

        /// <summary>
        /// Re-raised by Node_OnOrbitEntitiesCollectionChanged with this system as sender and the
        /// node's event arguments passed through unchanged.
        /// </summary>
        public event CollectionChangeEventHandler OnOrbitEntitiesCollectionChanged;

        /// <summary>
        /// Re-raised by Node_OnDockedEntitiesCollectionChanged, which also marks siege and orbiting
        /// fleet effects dirty.
        /// </summary>
        public event CollectionChangeEventHandler OnDockedEntitiesCollectionChanged;

        public event EventHandler AssignedHeroChanged;

        #endregion

        #region Fields

        /// <summary>
        /// Mirrors EmpireWhoCausedDecay by GUID; SetEmpireWhoCausedDecay resets it to Zero on every
        /// change and writes it again only when the new empire is non-null.
        /// </summary>
        private GameEntityGUID empireWhoCausedDecayGUID;
        /// <summary>
        /// Written by SetEmpireWhoCausedDecay only when the decaying empire is non-null, so ending
        /// decay leaves its previous value in place.
        /// </summary>
        private GameEntityGUID displayedEmpireWhoCausedDecayGUID;
        /// <summary>
        /// Flipped at the start of every decay step in ClientComputeDecay, so improvements and
        /// populations take turns being tried first; the value carries over from one call to the
        /// next.
        /// </summary>
        private bool isDecayingImprovements;
        /// <summary>
        /// Shared by every system and filled lazily through AssignedHeroDescriptor.
        /// </summary>
        private static SimulationDescriptor assignedHeroDescriptor;

        /// <summary>
        /// Encounter entities in insertion order; duplicates are allowed, and null entries are
        /// never added.
        /// </summary>
        private List<EncounterEntityDefinition> encounterEntityDefinitions = new List<EncounterEntityDefinition>();

        /// <summary>
        /// Encounter global effect descriptors in insertion order; null is ignored on both add and
        /// remove.
        /// </summary>
        private List<SimulationDescriptor> encounterGlobalEffectDescriptors = new List<SimulationDescriptor>();

        private ReadOnlyCollection<RankDefinition> readOnlyActiveRanks;

        private List<RankDefinition> activeRanks = new List<RankDefinition>();

        private RankPatternDefinition[] rankPatternDefinitions;

        private PrerequisiteContext prerequisiteContext;

        private bool needToCreateOutpostMigrationFlux;
        private GameEntityGUID outpostMigrationSourceGUID;
        private Dictionary<StaticString, int> rebellionSuppressionActionDurations;

        /// <summary>
        /// The public constructor wraps this list in readOnlyStarSystemImprovements, and the
        /// wrapper shows later additions and removals.
        /// </summary>
        private List<StarSystemImprovement> starSystemImprovements = new List<StarSystemImprovement>();

        /// <summary>
        /// The public constructor wraps this list in readOnlyRecipeImprovements, so the wrapper
        /// follows changes to the list.
        /// </summary>
        private List<RecipeImprovement> recipeImprovements = new List<RecipeImprovement>();

        private ReadOnlyCollection<StarSystemImprovement> readOnlyStarSystemImprovements;

        private ReadOnlyCollection<RecipeImprovement> readOnlyRecipeImprovements;

        private ReadOnlyCollection<Improvement> cachedAllImprovements;

        private List<ColonizedStarSystem> migrationSourceSystems = new List<ColonizedStarSystem>();

        private List<ColonizedStarSystem> outpostMigrationDestinationSystems = new List<ColonizedStarSystem>();

        /// <summary>
        /// Keyed by affinity name; GetPopulations yields its values lazily, in the dictionary's
        /// enumeration order.
        /// </summary>
        private readonly Dictionary<StaticString, Population> populationsByAffinity = new Dictionary<StaticString, Population>();

        /// <summary>
        /// One entry per empire, sized to game.Empires.Length in the public constructor.
        /// </summary>
        private float[] influenceConversionProgresses;

        private float imminentThreshold = -1f;

        private float imminentHysteresis = -1f;

        private float lastMaximumShipManpowerRefillRate;

        private float lastMaximumShipManpower;

        private float lastShipManpowerStock;

        private float lastObservedMigrationScore;

        private ColonizedStarSystem outpostMigrationSource;

        private GameEntityGUID populationsSpawnPointGUID;

        private bool upcomingRebellionNotified;

        private float rebellionValue;

        private GameEntityGUID shipsSpawnPointGUID;

        private SiegeStarSystemActionDefinition privateSiegeStarSystemActionDefinition;

        private float lastObservedAntiVisionStrength;

        /// <summary>
        /// True when the system was built without visibility of its own; its EntityVisibility is
        /// then constructed from the node's visibility.
        /// </summary>
        private bool visibilitySlaveToNode;

        private float lastObservedVisionRange;

        private float lastObservedFogOfWarRadius;

        private bool visionActive;

        protected StarSystemNode node;

        protected Empire empire;

        protected int empireIndex;

        protected bool hasPortal;

        private IDatabase<SimulationDescriptor> descriptorsDatabase;

        private DepartmentOfDomesticAffairs departmentOfDomesticAffairs;

        private DepartmentOfTheInterior departmentOfTheInterior;

        private ulong privatePauseColonizationActionID;

        private bool privateIsScheduledForDecolonization;

        private int[] scoreRankPerEmpireIndex;

        private int[] lastInvasionTurnPerEmpireIndex;

        private bool isLoaded;

        private bool destroyed;

        private readonly List<ColonizedPlanet> planetsColonized = new List<ColonizedPlanet>();

        private float lastTradingRouteIncomeValues = -1f;

        private List<GameEntityGUID> guidsCache = new List<GameEntityGUID>();
        #endregion
        #region Constructors and Destructors
        /// <summary>
        /// Builds a system owned by empire on node; the base object name is the class name plus the
        /// GUID. With buildSimulationObject false the default outpost class descriptor isn't added,
        /// and with hasOwnVisibility false the visibility follows the node's.
        /// </summary>
        public ColonizedStarSystem(GameEntityGUID guid, Empire empire, StarSystemNode node, bool buildSimulationObject = true, bool hasOwnVisibility = false)
            : base("ColonizedStarSystem#" + guid)
        {
            // The read-only views wrap the two lists once here and track every later change to
            // them, so they never need rebuilding.
            this.readOnlyStarSystemImprovements = this.starSystemImprovements.AsReadOnly();
            this.readOnlyRecipeImprovements = this.recipeImprovements.AsReadOnly();
            this.GUID = guid;
            this.Empire = empire;
            this.Node = node;
            this.State = StarSystemState.None;

            // Runs before the game is fetched, so adding the default descriptor only needs the
            // descriptor database, not the game.
            if (buildSimulationObject)
                this.BuildSimulationObject(node);

            Game game = Game.GetGame();
            Game.AssertNotNull(game);

            // The array size comes from game.Empires.Length, while the visibility built below uses
            // game.EmpiresCount.
            this.influenceConversionProgresses = new float[ game.Empires.Length ];
            this.ColonizationTurn = game.Turn;
            this.TurnsSinceLastInfluenceEvent = 100;
            this.IntermediateTradingRouteIncomeDirty = true;
            // Both constructors set LeechingEmpireIndex and TurnOfLastTraitorsDestruction to -1
            // and MigrationDirty to true, so these defaults hold whichever constructor is used.
            this.LeechingEmpireIndex = -1;
            this.LeechedResources = new List<StaticString>();
            this.Spaceport = new Spaceport();
            // The spaceport is bound to this system right after it is created, before visibility
            // is set up.
            this.Spaceport.Bind(this);
            this.MigrationDirty = true;
            this.TurnWhenCreated = -1;
            this.TurnOfLastTraitorsDestruction = -1;
            this.EffectZoneTargetDirty = true;
            this.visibilitySlaveToNode = !hasOwnVisibility;
            // A node-bound system builds its visibility from node.Visibility; otherwise it gets
            // its own visibility sized by the empire count.
            if (this.visibilitySlaveToNode)
            {
                this.Visibility = new EntityVisibility(node.Visibility);
            }
            else
            {
                this.Visibility = new EntityVisibility(game.EmpiresCount);
            }

            if (this.IsHiddenSystem)
            {
                // Hidden systems set planet visibility on the node for every empire, passing true
                // only for the owner; with three empires and the owner at index 1 the calls pass
                // false, true, false.
                for (int empireIndex = 0; empireIndex < game.EmpiresCount; empireIndex++)
                {
                    this.Node.SetPlanetsVisibility((game.Empires[empireIndex] == empire), game.Empires[empireIndex]);
                }
            }
        }

        /// <summary>
        /// Sets only these defaults; unlike the public constructor, it doesn't create the read-only
        /// improvement views, Spaceport or Visibility, and it is the only constructor that sets
        /// RebellionLuxuryResourceName to empty.
        /// </summary>
        protected ColonizedStarSystem()
        {
            this.LeechingEmpireIndex = -1;
            this.TurnOfLastTraitorsDestruction = -1;
            this.MigrationDirty = true;
            this.RebellionLuxuryResourceName = StaticString.Empty;
        }

        #endregion

        public Citadel Citadel { get; private set; }

        /// <summary>
        /// Replaces any current citadel: the old one is disposed rather than just unbound, then the
        /// new one is bound, added as a child simulation object and the system refreshed, and only
        /// then is OnCitadelBound raised.
        /// </summary>
        public void BindCitadel(Citadel citadel)
        {
            Game.AssertNotNull(citadel != this.Citadel);

            // Disposes the previous citadel and raises OnCitadelUnbound if one was bound; with no
            // citadel this does nothing.
            this.UnbindCitadel(true);
            this.Citadel = citadel;
            this.Citadel.Bind(this);
            
            // The citadel joins this system's simulation tree before Refresh, so the recomputed
            // properties include it.
            this.SimulationObject.AddChild(this.Citadel);
            this.Refresh(false);

            if (this.OnCitadelBound != null)
            {
                this.OnCitadelBound(this, new EventArgs());
            }
        }

        /// <summary>
        /// The object created by the base constructor takes the colonized system class (refreshed once the system is loaded);
        /// the node keeps its own object.
        /// </summary>
        private void BuildSimulationObject(StarSystemNode node)
        {
            // node is only asserted non-null here and not otherwise read; if the default outpost
            // class descriptor is missing from the database, nothing is added and nothing is
            // logged.
            Game.AssertNotNull(node);
            SimulationDescriptor descriptor;
            if (this.DescriptorDatabase.TryGetValue(OutpostActionDefinition.ReadOnlyDefaultClass, out descriptor))
            {
                this.AddDescriptor(descriptor, false);
            }
        }

        /// <summary>
        /// dispose chooses between Dispose and Unbind for the old citadel; either way the reference
        /// is cleared and OnCitadelUnbound is raised. With no citadel bound the call does nothing.
        /// </summary>
        public void UnbindCitadel(bool dispose = false)
        {
            if (this.Citadel != null)
            {
                // Removal from the simulation tree is skipped when SimulationObject is null, but
                // the citadel is still disposed or unbound and cleared.
                if (this.SimulationObject != null)
                {
                    this.SimulationObject.RemoveChild(this.Citadel);
                }

                if (dispose)
                {
                    this.Citadel.Dispose();
                }
                else
                {
                    this.Citadel.Unbind();
                }

                this.Citadel = null;

                if (this.OnCitadelUnbound != null)
                {
                    this.OnCitadelUnbound(this, new EventArgs());
                }
            }
        }

        #region IDecayableEntity Members

        /// <summary>
        /// IsInDecay tests whether this is non-null; SetEmpireWhoCausedDecay assigns it.
        /// </summary>
        public Empire EmpireWhoCausedDecay { get; private set; }

        /// <summary>
        /// May differ from the decaying empire: when it is a pirate empire other than the decaying
        /// one, the decaying empire also gets the pirate hunting ground descriptor.
        /// </summary>
        public Empire DisplayedEmpireWhoCausedDecay { get; private set; }

        public bool IsInDecay
        {
            get
            {
                return EmpireWhoCausedDecay != null;
            }
        }

        /// <summary>
        /// Counts one unit of work per population and per destructible improvement, plus one for a
        /// bound citadel, divides by the decay rate and rounds up. Example: 4 populations, 3
        /// improvements, a citadel and rate 2 give (4+3+1)/2 = 4 turns; rate 3 gives ceil(8/3) = 3.
        /// A destroyed system reports 0.
        /// </summary>
        public int TurnsUntilDecayIsOver
        {
            get
            {
                if (this.Destroyed)
                {
                    return 0;
                }
                var remainingDecayWork = (float)(this.PopulationCount + this.GetDestructibleImprovementsCount());
                var lostSystemDecayRate = this.GetPropertyValue(SimulationProperties.StarSystem.LostSystemDecayRate);
                // The rate is checked before the citadel is counted, so a rate of zero or below
                // reports int.MaxValue whatever work is left, and the division below never divides
                // by zero.
                if (lostSystemDecayRate <= 0f)
                {
                    return int.MaxValue;
                }
                if (this.Citadel != null)
                {
                    // With a citadel the work is at least 1, so the result is never 0 while a
                    // citadel is bound; in that case only Destroyed gives 0.
                    remainingDecayWork += 1f;
                }
                return (int)Math.Ceiling((double)(remainingDecayWork / lostSystemDecayRate));
            }
        }

        /// <summary>
        /// Moves the decay marker between empires and returns early when both empires are
        /// unchanged. Otherwise the previous decaying empire loses both hunting ground descriptors
        /// (unless it is destroyed), the node link is cleared, and the new pair is recorded. A
        /// non-null new empire then gets descriptors and the node link. Passing null ends decay.
        /// </summary>
        public void SetEmpireWhoCausedDecay(Empire empire, Empire displayedEmpire, bool addDescriptor = true)
        {
            if (this.EmpireWhoCausedDecay == empire && this.DisplayedEmpireWhoCausedDecay == displayedEmpire)
            {
                return;
            }
            if (this.EmpireWhoCausedDecay != null)
            {
                // A destroyed previous empire keeps its descriptors and isn't refreshed, but the
                // node link is still cleared.
                if (!this.EmpireWhoCausedDecay.Destroyed)
                {
                    this.EmpireWhoCausedDecay.RemoveDescriptorByName(EmpireHasHuntingGround);
                    this.EmpireWhoCausedDecay.RemoveDescriptorByName(EmpireHasPirateHuntingGround);
                    this.EmpireWhoCausedDecay.Refresh(false);
                }

                this.Node.DecayingSystem = null;
            }

            // Cleared before reassignment so that a null empire leaves the GUID at Zero.
            this.empireWhoCausedDecayGUID = GameEntityGUID.Zero;

            this.EmpireWhoCausedDecay = empire;
            this.DisplayedEmpireWhoCausedDecay = displayedEmpire;

            if (this.EmpireWhoCausedDecay != null)
            {
                this.empireWhoCausedDecayGUID = this.EmpireWhoCausedDecay.GUID;
                // DisplayedEmpireWhoCausedDecay is dereferenced here, so a non-null decaying
                // empire needs a non-null displayed empire.
                this.displayedEmpireWhoCausedDecayGUID = this.DisplayedEmpireWhoCausedDecay.GUID;

                // With addDescriptor false the empires and node link are still recorded and the
                // old descriptors still removed, but the new empire gets no descriptors and no
                // refresh.
                if (addDescriptor)
                {
                    Game.AssertNotNull(DescriptorDatabase);
                    
                    // A missing descriptor logs and returns at once, after the empires are
                    // recorded but before the refresh and before Node.DecayingSystem is set.
                    if (!DescriptorDatabase.TryGetValue(EmpireHasHuntingGround, out SimulationDescriptor simulationDescriptor))
                    {
                        Data.LogError("Could not retrieve SimulationDescriptor '{0}'", EmpireHasHuntingGround);
                        return;
                    }

                    Data.Assert(!simulationDescriptor.IsSerializable, "{0} should not be serializable", EmpireHasHuntingGround);
                    this.EmpireWhoCausedDecay.AddDescriptor(simulationDescriptor, false);

                    // The pirate descriptor is added only when the displayed empire is a pirate
                    // empire different from the decaying one. Decaying empire A shown as pirate P
                    // gets both descriptors; A shown as A, or P shown as P, gets only the first.
                    if (this.DisplayedEmpireWhoCausedDecay is PirateEmpire && this.EmpireWhoCausedDecay != this.DisplayedEmpireWhoCausedDecay)
                    {
                        if (!DescriptorDatabase.TryGetValue(EmpireHasPirateHuntingGround, out simulationDescriptor))
                        {
                            Data.LogError("Could not retrieve SimulationDescriptor '{0}'", EmpireHasPirateHuntingGround);
                            return;
                        }

                        Data.Assert(!simulationDescriptor.IsSerializable, "{0} should not be serializable", EmpireHasPirateHuntingGround);
                        this.EmpireWhoCausedDecay.AddDescriptor(simulationDescriptor, false);
                    }

                    // One refresh covers both added descriptors.
                    this.EmpireWhoCausedDecay.Refresh(false);
                }

                this.Node.DecayingSystem = this;
            }
        }

        /// <summary>
        /// Applies one turn of decay. The rounded decay rate gives the step count, and each step
        /// tries an improvement or a population. Returns true when decay is over, either because
        /// neither could be acted on or because TurnsUntilDecayIsOver reached 0 after a step.
        /// Returns false when steps run out with work left, or when the system isn't decaying.
        /// </summary>
        public bool ClientComputeDecay()
        {
            if (!this.IsInDecay)
            {
                return false;
            }
            // Math.Round rounds to nearest with ties to even, so a rate of 1.4 gives one step and
            // 2.5 gives two; a rate below 0.5 gives no steps and the call returns false.
            int decayStepCount = (int)Math.Round((double)this.GetPropertyValue(SimulationProperties.StarSystem.LostSystemDecayRate));
            for (int i = 0; i < decayStepCount; i++)
            {
                // The flag flips before each step. When it turns true, improvements are tried
                // first with populations as the fallback; otherwise the order is reversed. With
                // rate 2 and the flag starting false, step one tries an improvement first and step
                // two a population first.
                this.isDecayingImprovements = !this.isDecayingImprovements;
                if (this.isDecayingImprovements)
                {
                    if (this.ComputeImprovementDecay())
                    {
                        if (this.TurnsUntilDecayIsOver == 0)
                        {
                            return true;
                        }
                    }
                    else if (this.ComputePopulationDecay())
                    {
                        if (this.TurnsUntilDecayIsOver == 0)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        // Neither an improvement nor a population could be acted on, so nothing is
                        // left to decay.
                        return true;
                    }
                }
                else
                {
                    if (this.ComputePopulationDecay())
                    {
                        if (this.TurnsUntilDecayIsOver == 0)
                        {
                            return true;
                        }
                    }
                    else if (this.ComputeImprovementDecay())
                    {
                        if (this.TurnsUntilDecayIsOver == 0)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Removes the first entry of GetDestructibleImprovementsOnSystem and reports whether one
        /// was removed. System improvements are removed through this system and planet improvements
        /// through their colonized planet; any other type throws ArgumentException.
        /// </summary>
        private bool ComputeImprovementDecay()
        {
            var destructibleImprovementsOnSystem = this.GetDestructibleImprovementsOnSystem();
            if (destructibleImprovementsOnSystem.Count > 0)
            {
                ColonizedStarSystem.ImprovementWithProductionCost improvementWithProductionCost = destructibleImprovementsOnSystem[0];
                if (improvementWithProductionCost.Improvement is StarSystemImprovement)
                {
                    this.RemoveStarSystemImprovement(improvementWithProductionCost.Improvement.GUID, true);
                }
                else
                {
                    if (!(improvementWithProductionCost.Improvement is PlanetImprovement))
                    {
                        throw new ArgumentException("Improvement has not a valid type.");
                    }
                    PlanetImprovement planetImprovement = (PlanetImprovement)improvementWithProductionCost.Improvement;
                    // The cast yields null for any other context, which the assert rejects: a
                    // planet improvement's context must be a ColonizedPlanet.
                    ColonizedPlanet colonizedPlanet = planetImprovement.Context as ColonizedPlanet;
                    Game.AssertNotNull(colonizedPlanet);
                    colonizedPlanet.RemovePlanetImprovement(planetImprovement, true);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks populations in the order GetPopulationsSortedByCount returns and passes the first
        /// non-invincible one's affinity to TransferPopulationOnStarSystem. Returns false when
        /// there are no populations, every one is invincible, or the owning empire has no interior
        /// department.
        /// </summary>
        private bool ComputePopulationDecay()
        {
            if (this.PopulationCount > 0)
            {
                List<Population> populationsSortedByCount = Population.GetPopulationsSortedByCount(this);
                for (int i = 0; i < populationsSortedByCount.Count; i++)
                {
                    Population population = populationsSortedByCount[i];
                    if (!population.PopulationDefinition.IsInvincible)
                    {
                        // The agency is looked up per candidate; when it is missing, the loop
                        // moves on to the next population and ends returning false.
                        DepartmentOfTheInterior agency = this.Empire.GetAgency<DepartmentOfTheInterior>();
                        if (agency != null)
                        {
                            agency.TransferPopulationOnStarSystem(this, populationsSortedByCount[i].Affinity, -1, null, false, null);
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Checks whether this system can start a hack on target. The steps run in this order:
        /// hacking availability (no failure recorded), the self check, the target's own rules, then
        /// an optional path search. A null target returns true after the availability check, so the
        /// call then only answers whether hacking is available.
        /// </summary>
        public bool CanHack(IHackingOperationTarget target, bool checkPath, bool isTrace, GameEntityGUID reroutedOperationGUID, List<FailureInfo> failureInfos = null)
        {
            IHackingService service = Cyrotor.Unity.Framework.Services.GetService<IHackingService>();
            Game.AssertNotNull(service);
            if (!service.IsHackingAvailable)
            {
                return false;
            }

            if (target == null)
            {
                return true;
            }

            // Sharing a node position counts as hacking oneself and is recorded as such;
            // CanBeHacked repeats the test but records no failure.
            if (target.NodePosition == this.NodePosition)
            {
                FailureInfo.Add(FailureFlags.HackingOnSelf, failureInfos);
                return false;
            }

            if (!target.CanBeHacked(this, isTrace, reroutedOperationGUID, failureInfos))
            {
                return false;
            }

            if (checkPath)
            {
                // The owning empire's hacking warp speed, non-warp speed and free move range feed
                // the path request; the non-warp speed fills two speed slots.
                float hackingWarpSpeed = this.empire.GetPropertyValue(SimulationProperties.Empire.HackingWarpSpeed);
                float hackingNonWarpSpeed = this.empire.GetPropertyValue(SimulationProperties.Empire.HackingNonWarpSpeed);
                float maximumHackingFreeMoveRange = this.empire.GetPropertyValue(SimulationProperties.Empire.MaximumHackingFreeMoveRange);
                PathfindingData pathData = new PathfindingData(hackingWarpSpeed, hackingNonWarpSpeed, hackingNonWarpSpeed, 0f, maximumHackingFreeMoveRange, this.empire.Index);

                PathfindingFlags pathFlags = PathfindingFlags.Hacking;
                PathfindingRequestSettings settings = new PathfindingRequestSettings(pathFlags, 0L);
                // Only empires that aren't major empires get IgnoreVision added to the path
                // request.
                if (!(this.empire is MajorEmpire))
                    settings.Flags |= PathfindingFlags.IgnoreVision;

                IPathfindingService pathfindings = Cyrotor.Unity.Framework.Services.GetService<IPathfindingService>();
                Game.AssertNotNull(pathfindings);
                // Only whether a path exists matters; its length or cost isn't checked here.
                GalaxyPath galaxyPath = pathfindings.FindPath(pathData, this.NodePosition, target.NodePosition, settings);
                if (galaxyPath == null)
                {
                    FailureInfo.Add(FailureFlags.HackingPathInvalid, failureInfos);
                    return false;
                }

            }

            return true;
        }

        /// <summary>
        /// Target-side rules, tried in order; the first failure returns false. They are: a lesser
        /// empire owner, the same owner as the start, the same node (no failure recorded), a hidden
        /// system the starting empire doesn't know of (non-trace only, no failure recorded), a
        /// diplomatic delay, and an operation of the same kind from the starting empire already on
        /// this target.
        /// </summary>
        public bool CanBeHacked(IHackingOperationStart start, bool isTrace, GameEntityGUID reroutedOperationGUID, List<FailureInfo> failureInfos = null)
        {
            if (this.Empire is LesserEmpire)
            {
                FailureInfo.Add(FailureFlags.CannotHackLesserEmpire, failureInfos);
                return false;
            }

            if (start.Empire == this.Empire)
            {
                FailureInfo.Add(FailureFlags.HackingOwnSystem, failureInfos);
                return false;
            }

            if (start.NodePosition == this.NodePosition)
            {
                return false;
            }

            // Traces skip the hidden check. Otherwise a visibility layer at Unknown or lower for
            // the starting empire makes the system unhackable.
            if (this.IsHiddenSystem && !isTrace && this.Visibility[start.Empire] <= EntityVisibility.Layer.Unknown)
            {
                return false;
            }

            var start_empire_dfa = start.Empire.GetAgency<DepartmentOfForeignAffairs>();
            if (start_empire_dfa != null)
            {
                SimulationObjectWrapper diplomaticEmpireSimulationObject = start_empire_dfa.GetDiplomaticEmpireSimulationObject(this.empire.Index);
                if (diplomaticEmpireSimulationObject != null)
                {
                    // Rounded up, so 0.2 remaining turns still blocks and is reported as 1; only
                    // values of 0 or less, such as -0.5 which rounds to 0, allow the hack.
                    int turnsBeforeHackIsAllowed = (int)Math.Ceiling((double)diplomaticEmpireSimulationObject.GetPropertyValue(SimulationProperties.Diplomacy.TurnsBeforeHackIsAllowed));
                    if (turnsBeforeHackIsAllowed > 0)
                    {
                        FailureInfo.Add(FailureFlags.CannotHackBecauseContextualDiplomacy, turnsBeforeHackIsAllowed, failureInfos);
                        return false;
                    }
                }
            }

            IHackingService service = Cyrotor.Unity.Framework.Services.GetService<IHackingService>();
            Game.AssertNotNull(service);
            // Only the starting empire's operations are scanned, so another empire already hacking
            // this system doesn't block.
            ReadOnlyCollection<HackingOperation> empireHackingOperations = service.GetEmpireHackingOperations(start.Empire);

            for (int i = 0; i < empireHackingOperations.Count; i++)
            {
                HackingOperation hackingOperation = empireHackingOperations[i];
                // Skip the operation if it is re-routed.
                if (hackingOperation.GUID == reroutedOperationGUID)
                {
                    continue;
                }
                // Trace and regular operations only block their own kind: a trace is blocked by a
                // trace aimed at this exact system, a regular hack by one whose target node is
                // this system's node.
                if (hackingOperation.IsTraceOperation != isTrace)
                {
                    continue;
                }
                if (isTrace && hackingOperation.Target == this)
                {
                    FailureInfo.Add(FailureFlags.TargetAlreadyHacked, failureInfos);
                    return false;
                }
                else if (!isTrace && hackingOperation.TargetNode == this.Node)
                {
                    FailureInfo.Add(FailureFlags.TargetAlreadyHacked, failureInfos);
                    return false;
                }
            }

            return true;
        }

        #region IHappinessProvider Members

        /// <summary>
        /// SetHappinessStatus changes this together with the status's descriptors; it is null
        /// before the first status is applied.
        /// </summary>
        public HappinessStatusDefinition CurrentHappinessStatus { get; private set; }

        /// <summary>
        /// Filled by RefreshHappinessStatus when null, with the interior department's default set
        /// or else the database default.
        /// </summary>
        public HappinessStatusSetDefinition CurrentHappinessStatusSet { get; set; }

        /// <summary>
        /// Empires that can use honor read obedience instead of happiness; the tag and
        /// HappinessValue switch together, and a null empire falls back to happiness.
        /// </summary>
        string IHappinessProvider.HappinessTag
        {
            get
            {
                return this.Empire != null && this.Empire.CanUseHonor ? "StarSystemObedience" : "StarSystemHappiness";
            }
        }

        float IHappinessProvider.HappinessValue
        {
            get
            {
                if (this.Empire != null && this.Empire.CanUseHonor)
                {
                    return this.GetPropertyValue(SimulationProperties.StarSystem.SystemObedience);
                }

                return this.GetPropertyValue(SimulationProperties.StarSystem.Happiness);
            }
        }

        bool IHappinessProvider.CanUseHonor
        {
            get { return this.Empire != null ? this.Empire.CanUseHonor : false; }
        }

        /// <summary>
        /// Samples the happiness value before the base refresh and re-derives the status only when
        /// the value moved by more than float.Epsilon, so refreshes that leave happiness unchanged
        /// skip the status lookup.
        /// </summary>
        public override void Refresh(bool silent = false)
        {
            IHappinessProvider happinessProvider = this;
            float happinessValue = happinessProvider.HappinessValue;

            base.Refresh(silent);

            if (Math.Abs(happinessValue - happinessProvider.HappinessValue) > float.Epsilon)
            {
                this.RefreshHappinessStatus(silent);
            }
        }

        /// <summary>
        /// Picks the status whose range holds the current value, applies it if it differs, then
        /// refreshes. The set is resolved once: the interior department's default if it has one,
        /// otherwise the database entry named by DefaultDefaultHappinessStatusSet. If neither
        /// exists, the error is logged and the method returns with the status unchanged.
        /// </summary>
        public void RefreshHappinessStatus(bool silent = false)
        {
            if (this.CurrentHappinessStatusSet == null)
            {
                HappinessStatusSetDefinition defaultHappinessStatusSet;

                // departmentOfTheInterior is dereferenced without a check, so it must be set
                // before the first call that finds no status set.
                if (this.departmentOfTheInterior.DefaultColonizedStarSystemHappinessStatusSet != null)
                {
                    defaultHappinessStatusSet = departmentOfTheInterior.DefaultColonizedStarSystemHappinessStatusSet;
                }
                else
                {
                    var defaultHSSetDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<HappinessStatusSetDefinition>(false);
                    if (!defaultHSSetDatabase.TryGetValue(ColonizedStarSystem.DefaultDefaultHappinessStatusSet, out defaultHappinessStatusSet))
                    {
                        Diagnostics.LogError(Diagnostics.Flags.Database, "Could not find element '{0}'.", ColonizedStarSystem.DefaultDefaultHappinessStatusSet);
                        return;
                    }
                }

                // The system's tags must already hold the chosen set's default class.
                Game.Assert(this.SimulationObject.Tags.Contains(defaultHappinessStatusSet.DefaultClass));
                this.CurrentHappinessStatusSet = defaultHappinessStatusSet;
            }

            IHappinessProvider happinessProvider = this;
            float happinessValue = happinessProvider.HappinessValue;
            HappinessStatusDefinition newStatus = null;
            for (int happinessStatusIndex = 0; happinessStatusIndex < this.CurrentHappinessStatusSet.HappinessStatusDefinitions.Length; happinessStatusIndex++)
            {
                HappinessStatusDefinition happinessStatusDefinition = this.CurrentHappinessStatusSet.HappinessStatusDefinitions[happinessStatusIndex];
                // A negative bound leaves that side open, and each range includes its minimum but
                // not its maximum. When several statuses match, the last in the array wins. With
                // A(min -1, max 10) and B(min 10, max -1), 9.9 selects A and 10 selects B.
                if ((happinessStatusDefinition.MinValue < 0f || happinessValue >= happinessStatusDefinition.MinValue) && (happinessStatusDefinition.MaxValue < 0f || happinessValue < happinessStatusDefinition.MaxValue))
                {
                    newStatus = happinessStatusDefinition;
                }
            }

            // Null here means no status range covered the value.
            Game.AssertNotNull(newStatus);

            if (newStatus != this.CurrentHappinessStatus)
            {
                this.SetHappinessStatus(newStatus, silent);
            }
            // Refresh runs even when the status is unchanged; it comes back into this method only
            // if the happiness value moves during that refresh.
            this.Refresh(silent);
        }

        /// <summary>
        /// Removes the old status's descriptors before adding the new one's, so two statuses'
        /// descriptors are never applied together; a null new status just clears them. The change
        /// event and the service notification are both skipped when silent, and the notification is
        /// also skipped once the system is destroyed.
        /// </summary>
        private void SetHappinessStatus(HappinessStatusDefinition newStatus, bool silent)
        {
            if (newStatus == this.CurrentHappinessStatus)
            {
                return;
            }

            if (this.CurrentHappinessStatus != null)
            {
                foreach (SimulationDescriptor simulationDescriptor in this.CurrentHappinessStatus.GetDescriptors())
                    this.RemoveDescriptor(simulationDescriptor);
            }

            this.CurrentHappinessStatus = newStatus;

            if (this.CurrentHappinessStatus != null)
            {
                foreach (SimulationDescriptor simulationDescriptor in this.CurrentHappinessStatus.GetDescriptors())
                {
                    Data.Assert(!simulationDescriptor.IsSerializable, "SimulationDescriptor '{0}' is Serializable but it is used by HappinessStatuses.", simulationDescriptor.Name);
                    this.AddDescriptor(simulationDescriptor, false);
                }
            }

            if (this.OnHappinessStatusChanged != null && !silent)
            {
                this.OnHappinessStatusChanged(this, new HappinessStatusChangedEventArgs(this));
            }

            if (!this.Destroyed && !silent)
            {
                IEventService service = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
                Game.AssertNotNull(service);

                service.Notify(new EventHappinessStatusChanged(this.Empire, this, this.CurrentHappinessStatus));
            }
        }

        #endregion

        /// <summary>
        /// Returns a faction's automatic improvements for a state: outposts use OutpostImprovements
        /// and colonies ColonyImprovements. When several traits define a non-empty array, the last
        /// in trait order wins. A null faction, no such trait, or the None, Lost or Ghost states
        /// give null. Any other state throws, unless the faction is null, in which case null is
        /// returned first.
        /// </summary>
        public static IndustryConstructibleElement[] GetAutoImprovements(Empire empire, StarSystemState state)
        {
            IndustryConstructibleElement[] autoImprovements = null;
            Faction faction = empire.Faction;
            if (faction == null)
            {
                return null;
            }
            switch (state)
            {
                case StarSystemState.None:
                case StarSystemState.Lost:
                case StarSystemState.Ghost:
                    return null;
                case StarSystemState.Outpost:
                    foreach (FactionTrait factionTrait in faction.EnumerableTraits())
                        if (factionTrait.OutpostImprovements != null && factionTrait.OutpostImprovements.Length > 0)
                        {
                            autoImprovements = factionTrait.OutpostImprovements;
                        }

                    break;
                case StarSystemState.Colony:
                    foreach (FactionTrait factionTrait in faction.EnumerableTraits())
                        if (factionTrait.ColonyImprovements != null && factionTrait.ColonyImprovements.Length > 0)
                        {
                            autoImprovements = factionTrait.ColonyImprovements;
                        }

                    break;
                default:
                    throw new ArgumentOutOfRangeException(state.ToString());
            }
            return autoImprovements;
        }

        /// <summary>
        /// Returns the second output of GetGrowthLimits and discards the minimum growth.
        /// </summary>
        private float GetNextPopulationGrowthStock()
        {
            float minimumGrowth;
            float result;
            this.GetGrowthLimits(out minimumGrowth, out result);
            return result;
        }

        /// <summary>
        /// Counts the fleets GetFleetsForAttack yields for this empire and node; it is 0 for
        /// systems that aren't colonies or for empires that aren't major. The service is asserted
        /// before the state check, so it must exist even when the answer is 0.
        /// </summary>
        private int PirateFleetCountForPirateMark()
        {
            var pms = Cyrotor.Unity.Framework.Services.GetService<IPiratesManagementService>();
            Game.AssertNotNull(pms);

            if (this.State != StarSystemState.Colony || !(this.empire is MajorEmpire))
                return 0;

            var c = 0;
            foreach (var fleet in pms.GetFleetsForAttack(this.empire, this.Node))
                c++;

            return c;
        }

        /// <summary>
        /// Empty unless the empire has gene hunter. Otherwise it gathers populations for the minor
        /// affinity and chooses one with the lowest count heuristic, returning its affinity name,
        /// or empty when none is chosen.
        /// </summary>
        private StaticString GetNextMinorPopulationAffinityToTransform()
        {
            if (!this.empire.HasGeneHunter)
            {
                return StaticString.Empty;
            }

            StaticString affinityName = StarSystemPopulationTransformImprovementDefinition.PopulationMinor;
            var strategy = StarSystemPopulationTransformImprovementDefinition.PopulationChangeHeuristic.LowestCount;
            var populations = StarSystemPopulationTransformImprovementDefinition.GetPopulations(affinityName, this, this.empire, true, false, false);
            var chosenPopulation = StarSystemPopulationTransformImprovementDefinition.ChoosePopulation(populations, strategy);

            return chosenPopulation == null ? StaticString.Empty : (StaticString)chosenPopulation.AffinityName;
        }

        /// <summary>
        /// Yields lazily from the dictionary, so changing populationsByAffinity while enumerating
        /// makes the enumerator throw.
        /// </summary>
        private IEnumerable<Population> GetPopulations()
        {
            foreach (var affinityPopulation in this.populationsByAffinity)
                yield return affinityPopulation.Value;
        }

        /// <summary>
        /// Cost resolution draws stock from this system itself, and the property below gives its
        /// simulation object.
        /// </summary>
        IGameEntity ICostResolutionContext.StockLocation
        {
            get { return this; }
        }

        StaticString[] IConstructibleContext.ConstructibleCategories
        {
            get { return ColonizedStarSystem.ConstructibleCategories; }
        }

        SimulationObject ICostResolutionContext.StockLocationSimulationObject
        {
            get { return this.SimulationObject; }
        }

        /// <summary>
        /// Only system production has a queue here. For that resource the industry department's
        /// pending constructions for this system's GUID are returned; any other resource, a null
        /// empire, a missing department or a missing queue gives null.
        /// </summary>
        public ReadOnlyCollection<Construction> GetPendingConstructions(StaticString resourceName)
        {
            if (this.Empire != null && resourceName == DepartmentOfTheTreasury.Resources.SystemProduction)
            {
                var doit = this.Empire.GetAgency<DepartmentOfIndustry>();

                if (doit != null)
                {
                    var cq = doit.GetConstructionQueue(this.GUID);

                    if (cq != null)
                    {
                        return cq.PendingConstructions;
                    }
                }
            }

            return null;
        }

        #region IEffectZoneTarget Members

        /// <summary>
        /// Returned by TargetType, so effect zones identify every colonized system by this one type
        /// name.
        /// </summary>
        public static readonly StaticString EffectZoneTargetType = new StaticString("ColonizedStarSystem");

        /// <summary>
        /// Descriptor names looked up in SetEmpireWhoCausedDecay and removed by name from the
        /// previous decaying empire.
        /// </summary>
        private static readonly StaticString EmpireHasHuntingGround = new StaticString("EmpireHasHuntingGround");

        private static readonly StaticString EmpireHasPirateHuntingGround = new StaticString("EmpireHasPirateHuntingGround");

        /// <summary>
        /// Starts true in the public constructor.
        /// </summary>
        public bool EffectZoneTargetDirty { get; set; }

        public StaticString TargetType
        {
            get
            {
                return EffectZoneTargetType;
            }
        }

        #endregion


        #region IEncounterEntityProvider Members
        /// <summary>
        /// Null is ignored and duplicates are kept; Remove below takes out only the first matching
        /// entry.
        /// </summary>
        public void AddEncounterEntityDefinition(EncounterEntityDefinition encounterEntityDefinition)
        {
            if (encounterEntityDefinition == null)
                return;

            this.encounterEntityDefinitions.Add(encounterEntityDefinition);
        }

        public void RemoveEncounterEntityDefinition(EncounterEntityDefinition encounterEntityDefinition)
        {
            this.encounterEntityDefinitions.Remove(encounterEntityDefinition);
        }

        /// <summary>
        /// Iterates by index with the count re-read each time, so adding or removing during
        /// enumeration shifts what is yielded rather than throwing.
        /// </summary>
        public virtual IEnumerable<EncounterEntityDefinition> GetEncounterEntities()
        {
            for (int i = 0; i < this.encounterEntityDefinitions.Count; i++)
                yield return this.encounterEntityDefinitions[i];
        }

        private void ReleaseEncounterEntityDefinitions()
        {
            this.encounterEntityDefinitions.Clear();
        }
        #endregion

        #region Implementation of IEncounterGlobalEffectProvider

        public void AddEncounterGlobalEffectDescriptor(SimulationDescriptor encounterGlobalEffectDescriptor)
        {
            if (encounterGlobalEffectDescriptor == null)
                return;

            this.encounterGlobalEffectDescriptors.Add(encounterGlobalEffectDescriptor);
        }

        public void RemoveEncounterGlobalEffectDescriptor(SimulationDescriptor encounterGlobalEffectDescriptor)
        {
            if (encounterGlobalEffectDescriptor == null)
                return;

            this.encounterGlobalEffectDescriptors.Remove(encounterGlobalEffectDescriptor);
        }

        /// <summary>
        /// Same index-based lazy iteration as GetEncounterEntities, so changes during enumeration
        /// shift the results instead of throwing.
        /// </summary>
        public virtual IEnumerable<SimulationDescriptor> GetEncounterGlobalEffectDescriptors()
        {
            for (int i = 0; i < this.encounterGlobalEffectDescriptors.Count; i++)
                yield return this.encounterGlobalEffectDescriptors[i];
        }

        private void ReleaseEncounterGlobalEffectDescriptors()
        {
            this.encounterGlobalEffectDescriptors.Clear();
        }
        #endregion

        public IEnumerable<IGameEntity> GetOrbitEntities()
        {
            return this.Node.GetOrbitEntities();
        }

        private void Node_OnOrbitEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
        {
            if (this.OnOrbitEntitiesCollectionChanged != null)
                this.OnOrbitEntitiesCollectionChanged(this, e);
        }

        #region IEntityActionContextProvider_DockedEntities Members

        /// <summary>
        /// Docked entity changes mark siege and orbiting fleet effects dirty even when nobody
        /// listens to the event.
        /// </summary>
        private void Node_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
        {
            if (this.OnDockedEntitiesCollectionChanged != null)
                this.OnDockedEntitiesCollectionChanged(this, e);

            this.SiegeDirty = true;

            this.OrbitingFleetEffectsDirty = true;
        }

        public IEnumerable<IGameEntity> GetDockedEntities()
        {
            return this.Node.GetDockedEntities();
        }

        #endregion

        #region IHeroAssignation Members

        public Hero AssignedHero { get; private set; }

        public StaticString AssignmentName
        {
            // The assignment takes its name from the system's localized name.
            get { return (StaticString)this.LocalizedName; }
        }

        public StaticString AssignmentGuiElementName
        {
            get { return (StaticString)"HeroAssignmentGovernor"; }
        }

        /// <summary>
        /// Looked up by AssignedHeroDescriptorName on first use and cached only when found, so a
        /// missing descriptor returns null and the lookup is retried on every later access.
        /// </summary>
        private static SimulationDescriptor AssignedHeroDescriptor
        {
            get
            {
                if (ColonizedStarSystem.assignedHeroDescriptor == null)
                {
                    IDatabase<SimulationDescriptor> database = Cyrotor.Unity.Framework.Databases.GetDatabase<SimulationDescriptor>(false);

                    SimulationDescriptor simulationDescriptor;

                    if (database.TryGetValue(ColonizedStarSystem.AssignedHeroDescriptorName, out simulationDescriptor))
                    {
                        Game.Assert(!simulationDescriptor.IsSerializable, "SimulationDescriptor '{0}' should not be serializable.", simulationDescriptor.Name);
                        ColonizedStarSystem.assignedHeroDescriptor = simulationDescriptor;
                    }
                }
                return ColonizedStarSystem.assignedHeroDescriptor;
            }
        }

        /// <summary>
        /// Checks in order and reports the first failure: an assigned hero that can't be unassigned
        /// (failure filled by CanBeUnassignedFrom), a state other than Colony, a locked node, a
        /// blockade or an invasion. On success failureInfo is set to null.
        /// </summary>
        public bool CanHeroBeAssignedTo(Hero hero, out FailureInfo failureInfo)
        {
            // An empty slot skips the unassign check; an occupied one must allow unassigning
            // before the other checks run.
            if (this.AssignedHero != null && !this.CanBeUnassignedFrom(out failureInfo))
            {
                return false;
            }
            if (this.State != StarSystemState.Colony)
            {
                failureInfo = new FailureInfo(FailureFlags.StarSystemStateIsntColony);
                return false;
            }

            if (this.Node.IsLocked)
            {
                failureInfo = new FailureInfo(FailureFlags.SystemIsBeingFrozen);
                return false;
            }

            if (this.IsBeingBlockaded)
            {
                failureInfo = new FailureInfo(FailureFlags.SystemIsBeingBlockaded);
                return false;
            }
            if (this.IsBeingInvaded)
            {
                failureInfo = new FailureInfo(FailureFlags.SystemIsBeingInvaded);
                return false;
            }
            failureInfo = null;
            return true;
        }
        #endregion
    }
