/*
 * Models a star system on the galaxy map. It owns a list of planets, a simulation object whose
 * children are the planets' simulation objects, per-empire planet visibility flags, and the docked
 * fleets inherited from GameNode. Planets arrive through ApplyDefinition,
 * CopyPlanetsFromOtherSystem, or deserialization followed by Load, and leave through DetachPlanet
 * or Release; each path keeps the list, the simulation child links and the entity repository in
 * step and ends with Refresh. Refresh recomputes the simulation object and pushes planet depletion
 * points to docked fleets. Docking, undocking and planet destruction keep fleet properties and the
 * fleet counts of colonized systems current, and the node also feeds encounter, hacking, war
 * exhaust and interpreter lookups.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// Version 6 is the highest version the serialization branches below test for; lower versions skip
/// or default fields according to those checks.
/// </summary>
[SerializationVersion(6)]
public class StarSystemNode : GameNode, IWarExhaustCompensationProvider, ISimulationObjectProvider, IGameEntity
{
    public static readonly StaticString StarSystemStateExploitedDescriptorName = new StaticString("StarSystemStateExploited");
    public static readonly StaticString StarSystemStateDescriptorType = new StaticString("StarSystemState");
    public static readonly StaticString HomePlanetTag = new StaticString("HomePlanet");
    /// <summary>
    /// Tags looked up on the simulation object: QuestNodeTag by IsQuestNode, CannotBeColonizedTag
    /// and CannotBeConvertedTag by the properties of the same names.
    /// </summary>
    public static readonly StaticString QuestNodeTag = new StaticString("QuestNode");
    public static readonly StaticString CannotBeConvertedTag = new StaticString("CannotBeConverted");
    public static readonly StaticString CannotBeColonizedTag = new StaticString("CannotBeColonized");
    /// <summary>
    /// NodeType is registered into the encounter arena context. UniqueStarSystemDescriptorType is
    /// both the descriptor type looked up and the prefix stripped from that descriptor's name.
    /// </summary>
    private static readonly StaticString NodeType = new StaticString("StarSystem");
    private static readonly StaticString UniqueStarSystemDescriptorType = new StaticString("UniqueStarSystem");
    /// <summary>
    /// Star type names that TryResolve maps an academy star to, chosen by which academy anomaly a
    /// planet carries.
    /// </summary>
    private static readonly StaticString StarTypeAcademy = new StaticString("StarTypeAcademy");
    private static readonly StaticString StarTypeAcademyRestored = new StaticString("StarTypeAcademyRestored");
    private static readonly StaticString StarTypeAcademyDestroyed = new StaticString("StarTypeAcademyDestroyed");

    /// <summary>
    /// Shared by every node. The compensation formula is tokenized once, on first use, and
    /// evaluated in this one context under a lock.
    /// </summary>
    private static object[] warExhaustCompensationFormulaTokens;
    private static InterpreterContext warExhaustCompensationInterpreterContext;

    /// <summary>
    /// Set to true by DockEntity, UndockEntity and NotifyDockedFleetsModified so callers can tell
    /// the fleet depletion inputs changed; no member of this class resets it.
    /// </summary>
    public bool DepletionFromOrbitingFleetsDirty;
    private SimulationObject simulationObject;
    /// <summary>
    /// No member here adds to these lists. They are returned by reference, so IsBlackedOut and
    /// GetBlackoutFailureFlag see whatever other code puts in them.
    /// </summary>
    private List<Empire> empiresWithTraitors = new List<Empire>();
    private List<ColonizedStarSystem> blackedOutSystems = new List<ColonizedStarSystem>();
    /// <summary>
    /// Scratch lists reused by RefreshDepletionFromOrbitingFleets and Refresh. Each is cleared at
    /// the end of its use so the next call starts empty.
    /// </summary>
    private List<Planet> planetsReceivingDepletionCache = new List<Planet>();
    private List<Planet> planetsIgnoringDepletionCache = new List<Planet>();
    private List<ColonizedStarSystem> systemsCache = new List<ColonizedStarSystem>();
    private List<Empire> empiresCache = new List<Empire>();
    /// <summary>
    /// Starts at -1 so the first Refresh finds a change (unless the depletion points are exactly
    /// -1) and pushes the value to docked fleets.
    /// </summary>
    private float lastPlanetDepletionPoints = -1f;
    /// <summary>
    /// Backing field for Name. Starting empty is what makes the first Name assignment count as a
    /// set rather than a rename.
    /// </summary>
    private StaticString starSystemName = StaticString.Empty;

    public StarSystemNode(GameEntityGUID guid, NodePosition nodePosition, Vector3 galaxyPosition, float orbitRadius, StaticString name, Constellation constellation, NodeVisibilityConditionsDefinition nodeVisibilityConditionsDefinition)
        : base(guid, nodePosition, galaxyPosition, orbitRadius, nodeVisibilityConditionsDefinition, constellation)
    {
        this.Planets = new List<Planet>();
        // Name must be set before BuildStarSystemSimulationObject, which names the simulation
        // object after it and then calls Refresh.
        this.Name = name;
        this.BuildStarSystemSimulationObject();
        // -1 means this is not a home system; see IsHomeSystem and the -2 case in
        // SerializeAttributes.
        this.HomeSystemEmpireIndex = -1;
    }

    /// <summary>
    /// Leaves simulationObject null. In this class only SerializeElements assigns it afterwards, so
    /// a Refresh before that logs an error and returns.
    /// </summary>
    protected StarSystemNode()
    {
        this.Planets = new List<Planet>();
        this.HomeSystemEmpireIndex = -1;
    }

    #region Events
    /// <summary>
    /// Raised only through NotifySystemDisplacedOut and NotifySystemDisplacedIn, which skip the
    /// call when no handler is attached.
    /// </summary>
    public event System.Action<ColonizedStarSystem> OnSystemDisplacedOut;
    public event System.Action<ColonizedStarSystem> OnSystemDisplacedIn;
    #endregion

    #region Methods

    /// <summary>
    /// Rebuilds otherNode's planets on this node and moves, rather than copies, their anomalies,
    /// curiosities and resource deposits, leaving the source planets without them. planetGUIDs is
    /// indexed by source planet index, so it needs at least otherNode.Planets.Count entries. The
    /// assert requires this node to have no planets yet.
    /// </summary>
    public void CopyPlanetsFromOtherSystem(StarSystemNode otherNode, GameEntityGUID[] planetGUIDs)
    {
        Game.Assert(this.Planets.Count == 0);

        var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);

        var gameService = Services.GetService<IGameService>();
        Game.AssertNotNull(gameService);
        var game = gameService.Game as global::Game;
        Game.AssertNotNull(game);

        var simulationDatabase = Databases.GetDatabase<SimulationDescriptor>();
        Game.AssertNotNull(simulationDatabase);

        SimulationDescriptor descriptor;
        // The game-speed descriptor is optional. If the lookup fails, descriptor stays null and
        // the planets are built without it.
        simulationDatabase.TryGetValue(new StaticString(string.Format("PlanetGameSpeed{0}", game.GameSpeed)), out descriptor);

        var planetDescriptors = new List<SimulationDescriptor>();
        if (otherNode.Planets.Count > 0)
        {
            for (var i = 0; i < otherNode.Planets.Count; ++i)
            {
                var otherPlanet = otherNode.Planets[i];
                var otherPlanetDescriptors = new List<SimulationDescriptor>();
                // Only the type, size and gameplay-type descriptors carry over; other descriptors
                // of the source planet are not copied.
                otherPlanet.SimulationObject.FillDescriptorListFromType(new StaticString("PlanetType"), ref otherPlanetDescriptors);
                otherPlanet.SimulationObject.FillDescriptorListFromType(new StaticString("PlanetSize"), ref otherPlanetDescriptors);
                otherPlanet.SimulationObject.FillDescriptorListFromType(new StaticString("PlanetGameplayType"), ref otherPlanetDescriptors);
                // Names are positional, so the third source planet becomes "Planet 2". The orbit
                // comes from the source planet.
                var planetName = "Planet " + i;
                var planet = new Planet(planetGUIDs[i], planetName, this, otherPlanet.Orbit);
                for (var index = 0; index < otherPlanetDescriptors.Count; ++index)
                {
                    planet.SimulationObject.AddDescriptor(otherPlanetDescriptors[index]);
                }

                // Always takes index 0 and removes it from the source before adding it here.
                // Walking a rising index would skip items as the source list shrinks.
                while (otherPlanet.Anomalies.Count > 0)
                {
                    var anomaly = otherPlanet.Anomalies[0];
                    otherPlanet.RemoveAnomaly(anomaly);
                    planet.AddAnomaly(anomaly);
                }

                while (otherPlanet.Curiosities.Count > 0)
                {
                    var curiosity = otherPlanet.Curiosities[0];
                    otherPlanet.RemoveCuriosity(curiosity, false);
                    planet.AddCuriosity(curiosity);
                }

                while (otherPlanet.ResourceDeposits.Count > 0)
                {
                    var resourceDeposit = otherPlanet.ResourceDeposits[0];
                    otherPlanet.RemoveResourceDeposit(resourceDeposit, false);
                    planet.AddResourceDeposit(resourceDeposit);
                }

                if (descriptor != null)
                {
                    planet.AddDescriptor(descriptor, false);
                }

                // Attaching comes first so the planet is in Planets and under this simulation
                // object before Load, registration and the PlanetsChanged notification.
                this.AttachPlanet(planet);
                planet.Load(this);
                gameEntityRepositoryService.Register(planet);
                this.NotifyPlanetAttached(planet);
            }
        }

        // Recomputes once all planets are attached, then pushes any new destroyed-planet count to
        // docked fleets.
        this.Refresh();
        this.RefreshDestroyedPlanetsCountOnDockedEntities();
    }

    public void NotifySystemDisplacedOut(ColonizedStarSystem colonizedStarSystem)
    {
        if (this.OnSystemDisplacedOut != null)
        {
            this.OnSystemDisplacedOut(colonizedStarSystem);
        }
    }

    public void NotifySystemDisplacedIn(ColonizedStarSystem colonizedStarSystem)
    {
        if (this.OnSystemDisplacedIn != null)
        {
            this.OnSystemDisplacedIn(colonizedStarSystem);
        }
    }

    /// <summary>
    /// Adds a ghost-system rule on top of the base checks. An empire without HasGhostSystems can
    /// target this node only if some colonized system here is in Ghost state and at least Visible
    /// to it; otherwise NoOutcomeAvailableOnTarget is recorded. Empires with HasGhostSystems pass
    /// as soon as the base check passes.
    /// </summary>
    public override bool CanBeHacked(IHackingOperationStart start, bool isTrace, GameEntityGUID reroutedOperationGUID, List<FailureInfo> failureInfos = null)
    {
        if (!base.CanBeHacked(start, isTrace, reroutedOperationGUID, failureInfos))
        {
            return false;
        }

        if (!start.Empire.HasGhostSystems)
        {
            bool hasVisibleGhostSystem = false;
            var colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
            Game.AssertNotNull(colonizedStarSystemRepositoryService);
            foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystemRepositoryService.GetValues(this.NodePosition))
            {
                if (colonizedStarSystem.State != StarSystemState.Ghost)
                {
                    continue;
                }

                // Anything below Visible counts as unseen, so hidden ghost systems do not qualify.
                if (colonizedStarSystem.Visibility[start.Empire] < EntityVisibility.Layer.Visible)
                {
                    continue;
                }

                hasVisibleGhostSystem = true;
                break;
            }

            if (!hasVisibleGhostSystem)
            {
                FailureInfo.Add(FailureFlags.NoOutcomeAvailableOnTarget, failureInfos);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Picks one flag, judged from Gui.PlayerEmpire, in priority order: own system, then visible
    /// enemy, then hidden enemy. Example: one visible enemy system and one of the player's own
    /// gives SystemIsBlackedOut; only a hidden enemy gives EnemyUnknownSystemIsBlackedOut; an empty
    /// list gives null.
    /// </summary>
    public StaticString GetBlackoutFailureFlag(Empire empireLooking)
    {
        bool ownSystemBlackedOut = false;
        bool knownEnemySystemBlackedOut = false;
        bool unknownEnemySystemBlackedOut = false;
        for (int i = 0; i < this.BlackedOutSystems.Count; i++)
        {
            ColonizedStarSystem blackedOutSystem = this.BlackedOutSystems[i];
            Gui.Assert(blackedOutSystem.IsBlackedOut, "{0} is marked as blacked out but actually isn't", blackedOutSystem);
            if (blackedOutSystem.Empire == Gui.PlayerEmpire)
            {
                ownSystemBlackedOut = true;
                // An own system already has top priority, so the scan can stop here.
                break;
            }

            if (blackedOutSystem.Visibility[Gui.PlayerEmpire] >= EntityVisibility.Layer.Visible)
            {
                knownEnemySystemBlackedOut = true;
            }
            else
            {
                unknownEnemySystemBlackedOut = true;
            }
        }

        if (ownSystemBlackedOut)
        {
            return FailureFlags.SystemIsBlackedOut;
        }

        if (knownEnemySystemBlackedOut)
        {
            return FailureFlags.EnemySystemIsBlackedOut;
        }

        if (unknownEnemySystemBlackedOut)
        {
            return FailureFlags.EnemyUnknownSystemIsBlackedOut;
        }

        return null;
    }

    public void NotifyTraitorsChanged()
    {
        if (this.TraitorsChanged != null)
        {
            this.TraitorsChanged(this, new EventArgs());
        }
    }

    /// <summary>
    /// Reads or writes attributes in a fixed order: Name, the home index (or the legacy flag), then
    /// QuestNodeRank. Each call assigns back the value the serializer returns, so the same code
    /// serves both directions.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.starSystemName = serializer.SerializeAttribute<StaticString>("Name", this.starSystemName);
        uint version = versionProvider.GetVersionNumber();
        // From version 4 the empire index is stored. Older data held only a HomeSystem flag: true
        // becomes -2, which makes IsHomeSystem true without naming an empire, and false leaves the
        // index at -1.
        if (version >= 4)
        {
            this.HomeSystemEmpireIndex = serializer.SerializeAttribute<int>("HomeSystemEmpireIndex", this.HomeSystemEmpireIndex);
        }
        else if (serializer.SerializeAttribute<bool>("HomeSystem", false))
        {
            this.HomeSystemEmpireIndex = -2;
        }

        this.QuestNodeRank = serializer.SerializeAttribute<float>("QuestNodeRank", this.QuestNodeRank);
    }

    /// <summary>
    /// Element order must match the stored layout: simulation object, planets, then the optional
    /// elements. Each Skip steps over an element this class does not keep, gated on the versions in
    /// which that element exists.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.simulationObject = serializer.SerializeElement<SimulationObject>("SimulationObject", this.simulationObject);
        uint version = versionProvider.GetVersionNumber();
        if (version < 5)
        {
            serializer.Skip("ConstellationGUID");
        }

        // Refreshes right after reading so the simulation object's properties are computed before
        // planets are attached to it.
        if (this.simulationObject != null)
        {
            this.simulationObject.Refresh();
        }

        this.Planets = serializer.SerializeElement<Planet>("Planets", this.Planets, "Planet");
        serializer.Skip("Curiosities");
        if (version < 2)
        {
            serializer.Skip("Boosters");
        }

        if (version >= 3)
        {
            serializer.Skip("AntiVisionStrength");
        }

        // Runs only when reading, because deserialized planets are not yet children of the
        // simulation object. LoadPlanets later adds a child only when its Parent is still null, so
        // the link is not made twice.
        if (serializer.Mode == Serializer.SerializationMode.Read)
        {
            for (int i = 0; i < this.Planets.Count; i++)
            {
                this.simulationObject.AddChild((SimulationObjectWrapper)this.Planets[i]);
            }
        }

        // Before version 6 visibility was not saved. PlanetsVisibility then stays null, and Load
        // fills it with true for every empire.
        if (version >= 6)
        {
            this.PlanetsVisibility = serializer.SerializeElement<bool>("PlanetsVisibility", this.PlanetsVisibility);
        }
    }
    #endregion

    #region IWarExhaustCompensationProvider Members

    /// <summary>
    /// Returns 0 when the empire owns no colonized system at this node's position; otherwise it
    /// evaluates the shared formula for that system.
    /// </summary>
    public float ComputeWarExhaustCompensation(Empire compensatedEmpire)
    {
        if (compensatedEmpire == null)
        {
            throw new ArgumentNullException("compensatedEmpire");
        }

        var colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        ColonizedStarSystem ownedColonizedStarSystem;
        if (colonizedStarSystemRepositoryService.TryGetValue(compensatedEmpire, this.NodePosition, out ownedColonizedStarSystem))
        {
            return ComputeWarExhaustCompensation(ownedColonizedStarSystem);
        }

        return 0f;
    }

    /// <summary>
    /// The context doubles as the "already initialized" flag. It is set before tokenizing, so
    /// parsing is attempted once, even when it fails and logs an error.
    /// </summary>
    private static float ComputeWarExhaustCompensation(ColonizedStarSystem colonizedStarSystem)
    {
        if (warExhaustCompensationInterpreterContext == null)
        {
            warExhaustCompensationInterpreterContext = new InterpreterContext();
            string formula = Runtime.Registry.GetValue<string>("Gameplay/Diplomacy/WarInstance/ForcedTruce/StarSystemWarExhaustCompensation");
            try
            {
                warExhaustCompensationFormulaTokens = Interpreter.TokenizeToReversePolishNotation(formula);
            }
            catch (Exception exception)
            {
                Diagnostics.LogError("An exception has been raised while parsing the ForcedTruce/StarSystemWarExhaustCompensation formula : {0}", exception.ToString());
            }
        }

        // The context is shared, so registering the system and executing the formula must happen
        // under one lock; otherwise two callers could each evaluate with the other's
        // ColonizedStarSystem registered.
        lock (warExhaustCompensationInterpreterContext)
        {
            warExhaustCompensationInterpreterContext.Register("ColonizedStarSystem", colonizedStarSystem.SimulationObject);
            try
            {
                // Any error during evaluation is logged, and the method falls through to return 0.
                return (float)Interpreter.Execute(warExhaustCompensationFormulaTokens, warExhaustCompensationInterpreterContext);
            }
            catch (Exception exception)
            {
                Diagnostics.LogError("An exception has been raised while executing the ForcedTruce/StarSystemWarExhaustCompensation formula : {0}", exception.ToString());
            }

            return 0f;
        }
    }
    #endregion

    #region Events

    public event EventHandler TraitorsChanged;

    public event EventHandler<System.ComponentModel.CollectionChangeEventArgs> PlanetsChanged;

    public event EventHandler DefinitionApplied;

    /// <summary>
    /// Raised by OnRefreshed at the end of every Refresh that is not silent.
    /// </summary>
    public event SimulationObjectWrapper.PropertiesRefreshedEventHandler Refreshed;

    /// <summary>
    /// Raised by NotifyColonizationChanged after the docked fleet counts are recomputed.
    /// </summary>
    public event ColonizationChangedEventHandler OnColonizationChanged;

    public event NameChangedEventHandler OnNameChanged;

    public event EventHandler<System.ComponentModel.CollectionChangeEventArgs> OnMiningProbesCollectionChanged;

    public event EventHandler OnPlanetConstructonStatusChanged;

    public event EventHandler OnPlanetAnomalyReductionStatusChanged;

    public event EventHandler<StarObliteratedEventArgs> OnStarObliterated;

    public event EventHandler<PlanetsVisibilityChangedEventArgs> OnPlanetsVisibilityChanged;

    #endregion

    #region Properties

    public List<Empire> EmpiresWithTraitors
    {
        get { return this.empiresWithTraitors; }
    }

    public List<ColonizedStarSystem> BlackedOutSystems
    {
        get { return this.blackedOutSystems; }
    }

    /// <summary>
    /// True while any system is listed in BlackedOutSystems. It reads only the list and does not
    /// check each system's own IsBlackedOut.
    /// </summary>
    public bool IsBlackedOut
    {
        get { return this.BlackedOutSystems.Count > 0; }
    }

    public SimulationObject SimulationObject
    {
        get { return this.simulationObject; }
    }

    /// <summary>
    /// A first assignment onto an empty name raises nothing. Only a change from a non-empty name to
    /// a different value raises OnNameChanged and, when an event service exists,
    /// EventLocalizedNameChanged. Assigning the current name again just stores it.
    /// </summary>
    public override StaticString Name
    {
        get
        {
            return this.starSystemName;
        }

        set
        {
            bool isRename = !StaticString.IsNullOrEmpty(this.starSystemName) && value != this.starSystemName;
            this.starSystemName = value;
            if (isRename)
            {
                this.NotifyNameChanged();
                var eventService = Services.GetService<IEventService>();
                if (eventService != null)
                {
                    eventService.Notify(new EventLocalizedNameChanged(this));
                }
            }
        }
    }

    /// <summary>
    /// Name of the StarType descriptor on the simulation object. ApplyDefinition replaces it when
    /// the definition supplies system descriptors.
    /// </summary>
    public StaticString Type
    {
        get
        {
            Game.AssertNotNull(this.simulationObject);
            return this.simulationObject.GetDescriptorNameFromType(new StaticString("StarType"));
        }
    }

    /// <summary>
    /// Needs both the world academy tag on the system and at least one planet carrying any of the
    /// three academy anomalies (normal, restored or destroyed). The tag alone returns false.
    /// </summary>
    public bool ContainsTheAcademy
    {
        get
        {
            if (!this.SimulationObject.Tags.Contains(Academy.WorldAcademyTag))
            {
                return false;
            }

            for (int i = 0; i < this.Planets.Count; i++)
            {
                Planet planet = this.Planets[i];
                if (planet.GetAnomalyByName(Academy.PlanetAnomalyAcademy) != null ||
                    planet.GetAnomalyByName(Academy.PlanetAnomalyAcademyRestored) != null ||
                    planet.GetAnomalyByName(Academy.PlanetAnomalyAcademyDestroyed) != null)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Any value other than -1 counts, including the -2 written for legacy saves.
    /// </summary>
    public bool IsHomeSystem
    {
        get { return this.HomeSystemEmpireIndex != -1; }
    }

    public override bool IsQuestNode
    {
        get { return this.simulationObject.Tags.Contains(StarSystemNode.QuestNodeTag); }
    }

    /// <summary>
    /// Gets whether this star system node has the <see cref="StarSystemNode.CannotBeColonizedTag"/>.
    /// </summary>
    public bool CannotBeColonized
    {
        get { return this.simulationObject.Tags.Contains(StarSystemNode.CannotBeColonizedTag); }
    }

    /// <summary>
    /// Gets whether this star system node has the <see cref="StarSystemNode.CannotBeConvertedTag"/>.
    /// </summary>
    public bool CannotBeConverted
    {
        get { return this.simulationObject.Tags.Contains(StarSystemNode.CannotBeConvertedTag); }
    }

    public int HomeSystemEmpireIndex { get; set; }

    public bool IsMajorHomeSystem
    {
        get { return this.SimulationObject.Tags.Contains(new StaticString("MajorHomeSystem")); }
    }

    public float LowerOrbitDistance { get; set; }

    public float WiderOrbitDistance { get; set; }

    public int DestroyedPlanetsCount { get; private set; }

    /// <summary>
    /// A node with no planets is not destroyed; otherwise every planet must be destroyed.
    /// GetDestroyedPlanetsCount counts the same planets.
    /// </summary>
    public bool IsDestroyed
    {
        get
        {
            if (this.Planets.Count == 0)
            {
                return false;
            }

            for (var i = 0; i < this.Planets.Count; ++i)
            {
                if (!this.Planets[i].IsDestroyed)
                {
                    return false;
                }
            }

            return true;
        }
    }

    public ColonizedStarSystem DecayingSystem
    {
        get;
        set;
    }

    public List<Planet> Planets
    {
        get;
        private set;
    }

    /// <summary>
    /// Lazy iterator over every planet's curiosities in planet order. It indexes the live lists as
    /// it goes, so changing a planet's curiosities during enumeration changes what is yielded.
    /// </summary>
    public IEnumerable<Curiosity> PlanetsCuriosities
    {
        get
        {
            for (int planetIndex = 0; planetIndex < this.Planets.Count; planetIndex++)
            {
                for (int curiosityIndex = 0; curiosityIndex < this.Planets[planetIndex].Curiosities.Count; curiosityIndex++)
                {
                    yield return this.Planets[planetIndex].Curiosities[curiosityIndex];
                }
            }
        }
    }

    /// <summary>
    /// Represent the visibility by empire of the star system planets
    /// </summary>
    public bool[] PlanetsVisibility { get; set; }


    /// <summary>
    /// Serialized as an attribute alongside the name and home index.
    /// </summary>
    public float QuestNodeRank { get; set; }

    public AttackSystemPirateDiplomaticAction ActivePirateMark { get; set; }

    /// <summary>
    /// Reads the computed property, so the value reflects the simulation object as of its last
    /// refresh.
    /// </summary>
    public float RequiredHackingProgress
    {
        get
        {
            return this.simulationObject.GetPropertyValue(SimulationProperties.StarSystem.RequiredHackingProgress);
        }
    }

    /// <summary>
    /// Returns -1 when no pirate mark is active or the mark has been interrupted; otherwise it asks
    /// the mark for its cost.
    /// </summary>
    protected float ActivePirateMarkCancelCost
    {
        get
        {
            if (ActivePirateMark == null || ActivePirateMark.HasBeenInterrupted)
            {
                return -1f;
            }

            return ActivePirateMark.GetCancelCost();
        }
    }
    #endregion

    #region Methods       
    /// <summary>
    /// Adds the planet to Planets, links its simulation object as a child, then refreshes. It does
    /// not load, register or raise PlanetsChanged; callers in this class do those after it, ending
    /// with NotifyPlanetAttached.
    /// </summary>
    public void AttachPlanet(Planet planet)
    {
        if (planet == null)
        {
            throw new ArgumentNullException("planet");
        }

        this.Planets.Add(planet);
        Game.AssertNotNull(this.simulationObject);
        this.simulationObject.AddChild(planet.SimulationObject);
        this.Refresh();
    }

    /// <summary>
    /// Kept separate from AttachPlanet so the Add event fires only after the planet has been loaded
    /// and registered.
    /// </summary>
    public void NotifyPlanetAttached(Planet planet)
    {
        if (this.PlanetsChanged != null)
        {
            this.PlanetsChanged(this, new System.ComponentModel.CollectionChangeEventArgs(System.ComponentModel.CollectionChangeAction.Add, planet));
        }
    }

    /// <summary>
    /// Tears a planet down in a fixed order. It decolonizes and clears content while the planet is
    /// still attached, removes it from the list, unregisters it, unlinks its simulation object and
    /// refreshes. It raises PlanetsChanged with Remove while the planet is still usable, then
    /// releases and disposes it. The planet must not be reused after this call.
    /// </summary>
    public void DetachPlanet(Planet planet)
    {
        if (planet == null)
        {
            throw new ArgumentNullException("planet");
        }

        planet.Decolonize();
        planet.RemoveContent(true, true);
        // A missing planet is logged, but the rest of the teardown still runs.
        if (!this.Planets.Remove(planet))
        {
            Game.LogError("planet {0} not in star system node {1} planet list.", planet.Name, this.Name);
        }

        var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (gameEntityRepositoryService != null)
        {
            gameEntityRepositoryService.Unregister(planet);
        }

        Game.AssertNotNull(this.simulationObject);
        this.simulationObject.RemoveChild(planet.SimulationObject);
        this.Refresh();

        if (this.PlanetsChanged != null)
        {
            this.PlanetsChanged(this, new System.ComponentModel.CollectionChangeEventArgs(System.ComponentModel.CollectionChangeAction.Remove, planet));
        }

        planet.Release();
        planet.Dispose();
    }

    /// <summary>
    /// Iterates backward because DetachPlanet removes each planet from the list being walked.
    /// </summary>
    public void RemovePlanets()
    {
        for (int i = this.Planets.Count - 1; i >= 0; i--)
        {
            this.DetachPlanet(this.Planets[i]);
        }
    }

    /// <summary>
    /// Indexed by empire.Index and needs PlanetsVisibility to exist, which Initialize or Load
    /// ensures. The event is raised only when the stored flag actually changes.
    /// </summary>
    public void SetPlanetsVisibility(bool visible, Empire empire)
    {
        if (visible == this.PlanetsVisibility[empire.Index])
        {
            return;
        }

        this.PlanetsVisibility[empire.Index] = visible;
        if (this.OnPlanetsVisibilityChanged != null)
        {
            this.OnPlanetsVisibilityChanged(this, new PlanetsVisibilityChangedEventArgs(this, visible, empire));
        }
    }

    /// <summary>
    /// A new game starts with every empire seeing the planets; the array length is the galaxy's
    /// empire count.
    /// </summary>
    public override void Initialize(Galaxy galaxy)
    {
        base.Initialize(galaxy);
        this.PlanetsVisibility = new bool[galaxy.EmpireCount];
        for (int i = 0; i < this.PlanetsVisibility.Length; ++i)
        {
            this.PlanetsVisibility[i] = true;
        }
    }

    /// <summary>
    /// Load order: ensure the visibility array exists (null for data older than version 6), load
    /// and register the planets, refresh, then recount destroyed planets for docked fleets.
    /// </summary>
    public override void Load(Galaxy galaxy)
    {
        base.Load(galaxy);

        if (this.PlanetsVisibility == null)
        {
            this.PlanetsVisibility = new bool[galaxy.EmpireCount];
            for (int i = 0; i < this.PlanetsVisibility.Length; ++i)
            {
                this.PlanetsVisibility[i] = true;
            }
        }

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        this.LoadPlanets(gameEntityRepositoryService);
        this.Refresh();
        this.RefreshDestroyedPlanetsCountOnDockedEntities();
    }

    /// <summary>
    /// Planets are released and disposed directly rather than through DetachPlanet, so this method
    /// raises no PlanetsChanged events and does not unregister them. Afterwards the simulation
    /// object is null, so Refresh only logs an error.
    /// </summary>
    public override void Release()
    {
        base.Release();
        for (int i = this.Planets.Count - 1; i >= 0; --i)
        {
            this.Planets[i].Release();
            this.Planets[i].Dispose();
        }
        this.Planets.Clear();

        if (this.simulationObject != null)
        {
            this.simulationObject.Dispose();
            this.simulationObject = null;
        }
    }

    public override void SetSystemWhichInfluences(ColonizedStarSystem systemWhichInfluences)
    {
        var previousSystemWhichInfluences = SystemWhichInfluences;
        base.SetSystemWhichInfluences(systemWhichInfluences);

        // This compares against the value held before base set it, so it returns only when the influence is
        // unchanged. The old influence descriptor is removed before the new one is added, so at
        // most one stays. With no match in the database, none is added.
        if (previousSystemWhichInfluences == systemWhichInfluences)
            return;

        // Set simulation descriptor
        IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>();
        simulationObject.RemoveDescriptorsByType(new StaticString("GameNodeInfluenceState"));

        SimulationDescriptor descriptor;
        // The descriptor name appends the current Influence, already updated by base, to the type
        // name. Refresh runs only when a descriptor was added, so a removal with no replacement is
        // not followed by a refresh here.
        if (simulationDescriptorDatabase.TryGetValue(new StaticString(String.Format("GameNodeInfluenceState{0}", Influence)), out descriptor))
        {
            simulationObject.AddDescriptor(descriptor);
            Refresh();
        }
    }

    /// <summary>
    /// True if any planet reports colonization in progress. The empire-specific checks below follow
    /// the same any-planet rule for one empire.
    /// </summary>
    public bool IsBeingColonized()
    {
        for (int i = 0; i < this.Planets.Count; i++)
        {
            if (this.Planets[i].IsBeingColonized())
            {
                return true;
            }
        }

        return false;
    }

    public bool IsBeingColonizedByEmpire(Empire empire)
    {
        for (int i = 0; i < this.Planets.Count; i++)
        {
            if (this.Planets[i].IsBeingColonizedByEmpire(empire))
            {
                return true;
            }
        }
        return false;
    }

    public bool IsBeingTerraformedByEmpire(Empire empire)
    {
        for (int i = 0; i < this.Planets.Count; i++)
        {
            if (this.Planets[i].IsBeingTerraformedByEmpire(empire))
            {
                return true;
            }
        }

        return false;
    }

    public bool IsBeingAnomalyReducedByEmpire(Empire empire)
    {
        for (int i = 0; i < this.Planets.Count; i++)
        {
            if (this.Planets[i].IsBeingAnomalyReducedByEmpire(empire))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// After base docks the fleet, this recounts fleets per colonized system and marks fleet
    /// depletion dirty. A fleet that is not destroyed then receives this node's destroyed-planet
    /// count and depletion points as base values. Its empire is refreshed only if either value
    /// differed: docking at a node with 2 destroyed planets, a fleet holding 0 gets 2 and triggers
    /// one refresh.
    /// </summary>
    public override void DockEntity(Fleet entity, bool fireEvents = true)
    {
        base.DockEntity(entity, fireEvents);
        this.UpdateDockedEntitiesCount();
        this.DepletionFromOrbitingFleetsDirty = true;

        // A destroyed fleet still sets the dirty flag but receives no property updates.
        if (entity.IsDestroyed)
            return;

        var changed = false;
        if (this.DestroyedPlanetsCount != entity.GetPropertyValue(SimulationProperties.Fleet.DestroyedPlanetsInOrbit))
        {
            entity.SetPropertyBaseValue(SimulationProperties.Fleet.DestroyedPlanetsInOrbit, this.DestroyedPlanetsCount);
            changed = true;
        }

        var depletionPoints = this.SimulationObject.GetPropertyValue(SimulationProperties.Planet.PlanetDepletionPoints);
        if (depletionPoints != entity.GetPropertyValue(SimulationProperties.Fleet.DepletionPointsInOrbit))
        {
            entity.SetPropertyBaseValue(SimulationProperties.Fleet.DepletionPointsInOrbit, depletionPoints);
            changed = true;
        }

        // Refresh empire for firing diplomacy mission
        if (changed)
        {
            ((SimulationObjectWrapper)entity.Empire).Refresh(false);
        }
    }

    /// <summary>
    /// Mirrors DockEntity. It recounts fleets and marks depletion dirty, and when the fleet still
    /// carries orbit values it zeroes both and refreshes the fleet's empire.
    /// </summary>
    public override void UndockEntity(Fleet entity)
    {
        base.UndockEntity(entity);
        this.UpdateDockedEntitiesCount();
        this.DepletionFromOrbitingFleetsDirty = true;
        if (!entity.IsDestroyed && entity.GetPropertyValue(SimulationProperties.Fleet.DestroyedPlanetsInOrbit) != 0f || entity.GetPropertyValue(SimulationProperties.Fleet.DepletionPointsInOrbit) != 0f)
        {
            entity.SetPropertyBaseValue(SimulationProperties.Fleet.DestroyedPlanetsInOrbit, 0f);
            entity.SetPropertyBaseValue(SimulationProperties.Fleet.DepletionPointsInOrbit, 0f);

            // Refresh empire for firing diplomacy mission
            ((SimulationObjectWrapper)entity.Empire).Refresh(false);
        }
    }

    /// <summary>
    /// Yields the node itself first, then whatever the base yields.
    /// </summary>
    public override IEnumerable<IGameEntity> GetOrbitEntities()
    {
        yield return this;

        foreach (IGameEntity entity in base.GetOrbitEntities())
        {
            yield return entity;
        }
    }

    /// <summary>
    /// Always resolves to ClassStarSystem, the same name as the descriptor added in
    /// BuildStarSystemSimulationObject.
    /// </summary>
    public override bool TryResolve(out string mappingName)
    {
        mappingName = "ClassStarSystem";
        return true;
    }

    /// <summary>
    /// Builds a context describing this star for the active player. An academy star type is refined
    /// by the first planet carrying an academy anomaly. If no planet carries one, the type becomes
    /// empty and the method returns false with a null context.
    /// </summary>
    public override bool TryResolve(out InterpreterContext context)
    {
        StaticString starTypeString = this.Type;
        if (starTypeString == StarTypeAcademy)
        {
            starTypeString = StaticString.Empty;
            // Each planet is checked for the normal, restored and destroyed anomaly in that order,
            // and the scan stops at the first match.
            for (int i = 0; i < this.Planets.Count; i++)
            {
                if (this.Planets[i].GetAnomalyByName(Academy.PlanetAnomalyAcademy) != null)
                {
                    starTypeString = StarTypeAcademy;
                    break;
                }

                if (this.Planets[i].GetAnomalyByName(Academy.PlanetAnomalyAcademyRestored) != null)
                {
                    starTypeString = StarTypeAcademyRestored;
                    break;
                }

                if (this.Planets[i].GetAnomalyByName(Academy.PlanetAnomalyAcademyDestroyed) != null)
                {
                    starTypeString = StarTypeAcademyDestroyed;
                    break;
                }
            }
        }

        if (!string.IsNullOrEmpty(starTypeString))
        {
            var playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
            Game.AssertNotNull(playerControllerRepositoryService);
            Game.AssertNotNull(playerControllerRepositoryService.ActivePlayerController);

            context = new InterpreterContext();
            context.Register("Type", starTypeString);
            context.Register("GUID", this.GUID);
            context.Register("LocalizedName", this.LocalizedName);
            // The exploration state is read for the active player's empire, cast to MajorEmpire.
            context.Register("ExplorationState", this.Exploration[(MajorEmpire)playerControllerRepositoryService.ActivePlayerController.Empire]);
            return true;
        }

        context = null;
        return false;
    }

    /// <summary>
    /// Override GetEncounterEntities to return the encounter entity of all ColonizedStarSystem linked to this system
    /// </summary>
    public override IEnumerable<EncounterEntityDefinition> GetEncounterEntities()
    {
        // Base entities come first. Then each colonized system at this node's position contributes
        // its own, lazily, as enumeration proceeds.
        foreach (var encounterEntity in base.GetEncounterEntities())
        { 
            yield return encounterEntity;
        }

        // The repository is queried only when enumeration reaches this point, not when the method
        // is called.
        var colonizedStarSystemService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemService);

        var colonizedStarSystems = colonizedStarSystemService.GetValues(this.NodePosition);
        foreach (var colonizedStarSystem in colonizedStarSystems)
        {
            foreach (var encounterEntity in colonizedStarSystem.GetEncounterEntities())
            {
                yield return encounterEntity;
            }
        }
    }


    /// <summary>
    /// Ovveride GetEncounterGlobalEffectDescriptors to return the Encounter global effect descriptors of all ColonizedStarSystem linked to this system
    /// </summary>
    public override IEnumerable<SimulationDescriptor> GetEncounterGlobalEffectDescriptors()
    {
        // Follows the same order as GetEncounterEntities: base descriptors first, then those of
        // each colonized system at this position.
        foreach (var encounterGlobalEffectDescriptor in base.GetEncounterGlobalEffectDescriptors())
        {
            yield return encounterGlobalEffectDescriptor;
        }

        var colonizedStarSystemService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemService);

        var colonizedStarSystems = colonizedStarSystemService.GetValues(this.NodePosition);
        foreach (var colonizedStarSystem in colonizedStarSystems)
        {
            foreach (var encounterGlobalEffectDescriptor in colonizedStarSystem.GetEncounterGlobalEffectDescriptors())
            {
                yield return encounterGlobalEffectDescriptor;
            }
        }
    }

    /// <summary>
    /// Any change to docked fleets marks fleet depletion dirty, as docking and undocking do.
    /// </summary>
    public override void NotifyDockedFleetsModified()
    {
        base.NotifyDockedFleetsModified();
        this.DepletionFromOrbitingFleetsDirty = true;
    }

    /// <summary>
    /// Recounts docked fleets first, because the owners of colonized systems here may have changed,
    /// then raises OnColonizationChanged. For each pending hacking operation aimed at this node,
    /// ghost systems here that the operation's starting empire cannot yet see are raised to Visible
    /// for that empire.
    /// </summary>
    public void NotifyColonizationChanged()
    {
        this.UpdateDockedEntitiesCount();
        if (OnColonizationChanged != null)
        {
            OnColonizationChanged(this);
        }

        // Reveal ghost system when a planet of the star has been colonized by a third-party empire
        for (int i = 0; i < this.HackingOperationsWaitingForOutcome.Count; i++)
        {
            HackingOperation hackingOperation = this.HackingOperationsWaitingForOutcome[i];
            if (hackingOperation.Target == this)
            {
                var colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
                Game.AssertNotNull(colonizedStarSystemRepositoryService);
                IEnumerable<ColonizedStarSystem> colonizedStarSystems = colonizedStarSystemRepositoryService.GetValues(this.NodePosition);
                foreach (ColonizedStarSystem ghostColonizedStarSystem in colonizedStarSystems)
                {
                    if (ghostColonizedStarSystem.State == StarSystemState.Ghost &&
                        ghostColonizedStarSystem.Visibility[hackingOperation.Start.Empire] < EntityVisibility.Layer.Visible)
                    {
                        ghostColonizedStarSystem.Visibility.SetLayer(hackingOperation.Start.Empire, EntityVisibility.Layer.Visible, false, false);
                    }
                }
            }
        }
    }

    public void NotifyNameChanged()
    {
        if (this.OnNameChanged != null)
        {
            this.OnNameChanged(this);
        }
    }

    public void NotifyMiningProbesCollectionChanged(System.ComponentModel.CollectionChangeAction action, MiningProbe element)
    {
        if (this.OnMiningProbesCollectionChanged != null)
        {
            this.OnMiningProbesCollectionChanged(this, new System.ComponentModel.CollectionChangeEventArgs(action, element));
        }
    }

    public void NotifyPlanetConstructionStatusChanged()
    {
        if (this.OnPlanetConstructonStatusChanged != null)
        {
            this.OnPlanetConstructonStatusChanged(this, new EventArgs());
        }
    }

    public void NotifyPlanetTypeChanged(Planet planet)
    {
        this.RefreshDestroyedPlanetsCountOnDockedEntities();
    }

    public void NotifyStarObliterated(bool hasDefense, bool hasSuperDefense, Vector3 direction)
    {
        if (this.OnStarObliterated != null)
        {
            this.OnStarObliterated(this, new StarObliteratedEventArgs(this, hasDefense, hasSuperDefense, direction));
        }

        this.RefreshDestroyedPlanetsCountOnDockedEntities();
    }

    public override void NotifyTimeBubbleChanged()
    {
        Refresh();
        base.NotifyTimeBubbleChanged();
    }

    /// <summary>
    /// Counts live docked fleets per empire index. Then, for each colonized system here that is not
    /// destroyed, it sets three base values: its owner's fleets, fleets of empires with
    /// HostileInfluence toward the owner, and fleets of those with FriendlyInfluence. Example:
    /// empire 0 has 2 fleets, empire 1 has 1 and empire 2 has 3. For a system owned by 0 that
    /// treats 1 as hostile and 2 as friendly, the values are 2, 1 and 3.
    /// </summary>
    public void UpdateDockedEntitiesCount()
    {
        var colonizedStarSystemService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemService);

        // Prepare a map to count foreign fleets, by empire index
        var foreignFleetsCountByEmpire = new Dictionary<int, int>();

        for (int i = 0; i < DockedEntities.Count; i++)
        {
            if (DockedEntities[i].IsDestroyed)
            {
                continue;
            }

            int orbitingEmpireIndex = DockedEntities[i].Empire.Index;
            if (foreignFleetsCountByEmpire.ContainsKey(orbitingEmpireIndex))
            {
                foreignFleetsCountByEmpire[orbitingEmpireIndex]++;
            }
            else
            {
                foreignFleetsCountByEmpire[orbitingEmpireIndex] = 1;
            }
        }

        // Update all colonized star systems (owned by potentially different empires).
        var officialColonizedStarSystems = colonizedStarSystemService.GetValues(this.NodePosition);
        foreach (ColonizedStarSystem officialColonizedStarSystem in officialColonizedStarSystems)
        {
            if (officialColonizedStarSystem.Destroyed)
            {
                continue;
            }

            int ownerIndex = officialColonizedStarSystem.Empire.Index;

            // Set the count of fleets of the owner
            if (foreignFleetsCountByEmpire.ContainsKey(ownerIndex))
            {
                officialColonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.OwnedDockedFleetsCount, foreignFleetsCountByEmpire[ownerIndex]);
            }
            else
            {
                officialColonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.OwnedDockedFleetsCount, 0);
            }

            // Set the sum of the count the foreign fleets which are hostile to the owner, and the sum of foreign fleets which are friendly to the owner.
            int hostileSum = 0, friendlySum = 0;
            foreach (KeyValuePair<int, int> foreignFleetsCount in foreignFleetsCountByEmpire)
            {
                int operatorIndex = foreignFleetsCount.Key; // Empire which own the fleets.
                // Only foreign empires count here. An empire holding both abilities is counted as
                // hostile, and one holding neither is counted in no sum.
                if (ownerIndex != operatorIndex) // consider if the fleets are not owned by the colony
                {
                    if (DepartmentOfForeignAffairs.HasDiplomaticAbility(officialColonizedStarSystem.Empire, operatorIndex, DiplomaticAbilityDefinition.Names.HostileInfluence))
                    {
                        hostileSum += foreignFleetsCount.Value;
                    }
                    else if (DepartmentOfForeignAffairs.HasDiplomaticAbility(officialColonizedStarSystem.Empire, operatorIndex, DiplomaticAbilityDefinition.Names.FriendlyInfluence))
                    {
                        friendlySum += foreignFleetsCount.Value;
                    }
                }
            }

            // Set count of hostile and friendly foreign fleets
            officialColonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.HostileDockedFleetsCount, hostileSum);
            officialColonizedStarSystem.SetPropertyBaseValue(SimulationProperties.StarSystem.FriendlyDockedFleetsCount, friendlySum);
            // Each system refreshes so the new counts feed its computed properties.
            officialColonizedStarSystem.Refresh();
        }
    }

    /// <summary>
    /// Recomputes the simulation object. Only when planet depletion points changed since the last
    /// push does it write them to every docked fleet and refresh each distinct owning empire once
    /// through empiresCache. Example: three docked fleets of two empires give three property writes
    /// and two empire refreshes. silent suppresses only the Refreshed event, not these updates.
    /// </summary>
    public void Refresh(bool silent = false)
    {
        // The simulation object is null after Release or before deserialization; this case logs
        // and returns without raising Refreshed.
        if (this.SimulationObject == null)
        {
            Diagnostics.LogError("The simulation object is null.");
            return;
        }

        this.SimulationObject.Refresh();

        float depletionPoints = this.SimulationObject.GetPropertyValue(SimulationProperties.Planet.PlanetDepletionPoints);
        if (depletionPoints != this.lastPlanetDepletionPoints)
        {
            this.lastPlanetDepletionPoints = depletionPoints;
            for (int i = 0; i < this.DockedEntities.Count; ++i)
            {
                DockedEntities[i].SetPropertyBaseValue(SimulationProperties.Fleet.DepletionPointsInOrbit, depletionPoints);
                if (DockedEntities[i].Empire != null && !this.empiresCache.Contains(DockedEntities[i].Empire))
                {
                    this.empiresCache.Add(DockedEntities[i].Empire);
                }
            }

            for (int i = 0; i < this.empiresCache.Count; i++)
            {
                ((SimulationObjectWrapper)this.empiresCache[i]).Refresh(false);
            }
            this.empiresCache.Clear();
        }

        if (!silent)
        {
            this.OnRefreshed();
        }
    }

    public Tags GetTags()
    {
        return this.simulationObject.Tags;
    }

    /// <summary>
    /// Replaces all planets with those the definition describes. guids is consumed in order: one
    /// for each planet, then one for each of that planet's curiosities, before the next planet.
    /// Example: with two planets, the first having two curiosities, guids[0] is planet 0, guids[1]
    /// and guids[2] are its curiosities and guids[3] is planet 1. If the definition or the
    /// repository is null, nothing is replaced, but Refresh and the destroyed-count update still
    /// run.
    /// </summary>
    public void ApplyDefinition(StarSystemNodeDefinition definition, GameEntityGUID[] guids)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        if (definition != null && gameEntityRepositoryService != null)
        {
            for (int i = this.Planets.Count - 1; i >= 0; i--)
            {
                this.DetachPlanet(this.Planets[i]);
            }

            // StarType descriptors are removed only when replacements are supplied, so a
            // definition without system descriptors keeps the current star type.
            if (definition.SystemDescriptors != null)
            {
                this.SimulationObject.RemoveDescriptorsByType(new StaticString("StarType"));
                for (int i = 0; i < definition.SystemDescriptors.Length; i++)
                {
                    this.SimulationObject.AddDescriptor(definition.SystemDescriptors[i]);
                }
            }

            IGameService gameService = Services.GetService<IGameService>();
            Game.AssertNotNull(gameService);
            global::Game game = gameService.Game as global::Game;
            Game.AssertNotNull(game);

            var simulationDatabase = Databases.GetDatabase<SimulationDescriptor>();
            Game.AssertNotNull(simulationDatabase);

            SimulationDescriptor descriptor = null;
            simulationDatabase.TryGetValue(new StaticString(string.Format("PlanetGameSpeed{0}", game.GameSpeed)), out descriptor);

            int guidRunningIndex = 0;

            if (definition.PlanetDefinitions != null && definition.PlanetDefinitions.Length > 0)
            {
                for (int i = 0; i < definition.PlanetDefinitions.Length; i++)
                {
                    StarSystemNodeDefinition.PlanetDefinition planetDefinition = definition.PlanetDefinitions[i];
                    string planetName = "Planet " + i;
                    // Unlike CopyPlanetsFromOtherSystem, the orbit here is the planet's index in
                    // the definition.
                    Planet planet = new Planet(guids[guidRunningIndex++], planetName, this, i);
                    if (planetDefinition.PlanetDescriptors != null)
                    {
                        for (int index = 0; index < planetDefinition.PlanetDescriptors.Length; ++index)
                        {
                            planet.AddDescriptor(planetDefinition.PlanetDescriptors[index], false);
                        }
                    }

                    if (planetDefinition.AnomalyDefinitions != null)
                    {
                        for (int j = 0; j < planetDefinition.AnomalyDefinitions.Length; j++)
                        {
                            Anomaly anomaly = new Anomaly(planetDefinition.AnomalyDefinitions[j]);
                            planet.AddAnomaly(anomaly);
                        }
                    }

                    if (planetDefinition.CuriosityDefinitions != null)
                    {
                        for (int j = 0; j < planetDefinition.CuriosityDefinitions.Length; j++)
                        {
                            planet.AddCuriosity(guids[guidRunningIndex++], planetDefinition.CuriosityDefinitions[j], 24, null);
                        }
                    }

                    if (planetDefinition.ResourceDepositDefinitionsWithSize != null)
                    {
                        for (int j = 0; j < planetDefinition.ResourceDepositDefinitionsWithSize.Length; j++)
                        {
                            StarSystemNodeDefinition.PlanetDefinition.ResourceDepositDefinitionWithSize deposit = planetDefinition.ResourceDepositDefinitionsWithSize[j];

                            // Each deposit is loaded against the planet, given its definition's
                            // descriptors and refreshed before being added to the planet; its size
                            // descriptor is added after that.
                            ResourceDeposit newDeposit = new ResourceDeposit(planet, deposit.ResourceDepositionDefinition, j);
                            newDeposit.Load(planet);

                            foreach (SimulationDescriptor resourceDepositDescriptor in deposit.ResourceDepositionDefinition.GetDescriptors())
                            {
                                newDeposit.AddDescriptor(resourceDepositDescriptor, false);
                            }

                            newDeposit.Refresh(false);
                            planet.AddResourceDeposit(newDeposit);
                            newDeposit.AddDescriptor(deposit.SizeDescriptor, false);
                        }
                    }

                    if (descriptor != null)
                    {
                        planet.AddDescriptor(descriptor, false);
                    }

                    // Same attach, load, register and notify order as CopyPlanetsFromOtherSystem.
                    this.AttachPlanet(planet);
                    planet.Load(this);
                    gameEntityRepositoryService.Register(planet);
                    this.NotifyPlanetAttached(planet);
                }
            }

            // DefinitionApplied fires after all planets are attached but before the final Refresh.
            if (this.DefinitionApplied != null)
            {
                this.DefinitionApplied(this, new EventArgs());
            }
        }

        this.Refresh();
        this.RefreshDestroyedPlanetsCountOnDockedEntities();
    }
   
    /// <summary>
    /// Returns the first planet in Planets order whose tags contain tag, or null.
    /// </summary>
    public Planet GetPlanetWithTag(StaticString tag, bool notifyError = false)
    {
        for (int i = 0; i < this.Planets.Count; i++)
        {
            Planet planet = this.Planets[i];
            if (planet.GetTags().Contains(tag))
            {
                return planet;
            }
        }

        return null;
    }

    /// <summary>
    /// Linear search that returns null when no planet has the GUID.
    /// </summary>
    public Planet GetPlanetByGUID(GameEntityGUID guid)
    {
        for (int i = 0; i < this.Planets.Count; i++)
        {
            if (this.Planets[i].GUID == guid)
            {
                return this.Planets[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Refreshes the planet depletion caused by orbiting fleets' special equipment (e.g. command stations), and distributes them evenly. It is only a delta, and can be negative to subtract depletion as well.
    /// </summary>
    /// <remarks>
    /// This is to avoid having to find all colonized stars every turn to subtract orbiting fleets depletion. With this, we can do it once per StarSystemNode.
    /// Adds depletion from special equipment on orbiting fleets to starsystem's planets.
    /// </remarks>
    public void RefreshDepletionFromOrbitingFleets()
    {
        // With no planets there is nowhere to put depletion. The early return also means that the
        // fallback below, which gives a share to every planet, always has at least one planet.
        if (this.Planets.Count == 0)
        {
            return;
        }

        // Sums NetDepletionPointsOnOrbit over every entry in DockedEntities.
        float deltaDepletionPointsOnOrbit = 0f;
        for (int i = 0; i < this.DockedEntities.Count; ++i)
        {
            Fleet entity = this.DockedEntities[i];
            deltaDepletionPointsOnOrbit += entity.GetPropertyValue(SimulationProperties.Fleet.NetDepletionPointsOnOrbit);
        }

        // A sum within float.Epsilon of zero clears the fleet depletion on every planet and on its
        // colonized planet. Colonized systems touched are collected in systemsCache so each
        // refreshes once.
        if (Math.Abs(deltaDepletionPointsOnOrbit) <= float.Epsilon)
        {
            for (int i = 0; i < this.Planets.Count; i++)
            {
                var planet = this.Planets[i];
                planet.SetPropertyBaseValue(SimulationProperties.Planet.PlanetDepletionPerTurnFromFleets, 0f);

                if (planet.ColonizedPlanet != null)
                {
                    planet.ColonizedPlanet.SetPropertyBaseValue(SimulationProperties.Planet.PlanetDepletionPerTurnFromFleets, 0f);
                    if (planet.ColonizedPlanet.ColonizedStarSystem != null)
                    {
                        if (!this.systemsCache.Contains(planet.ColonizedPlanet.ColonizedStarSystem))
                        {
                            this.systemsCache.Add(planet.ColonizedPlanet.ColonizedStarSystem);
                        }
                    }
                    else
                    {
                        // A colonized planet with no system is refreshed on its own.
                        planet.ColonizedPlanet.Refresh();
                    }
                }
            }

            for (int i = 0; i < this.systemsCache.Count; i++)
            {
                this.systemsCache[i].Refresh();
            }
            this.systemsCache.Clear();

            this.Refresh();
        }
        else
        {
            // Only a negative sum sorts planets. An uncolonized planet receives a share only if it
            // has depletion points above 0. A colonized planet receives one if it has depletion
            // points above 0 or its per-turn depletion exceeds the fleet part already applied. For
            // a positive sum this block is skipped, so the receiving list stays empty.
            if (deltaDepletionPointsOnOrbit < 0)
            {
                // this case is for negative values. We protect planets that have a higher value in depletion per turn by not adding depletion to them.
                // if all of the planets of the system are too fast to be capped by the negative, we deplete all of the planets regardless.

                for (int i = 0; i < this.Planets.Count; i++)
                {
                    var planet = this.Planets[i];
                    var colonizedPlanet = planet.ColonizedPlanet;
                    if (colonizedPlanet == null)
                    {
                        if (planet.GetPropertyValue(SimulationProperties.Planet.PlanetDepletionPoints) <= 0)
                        {
                            this.planetsIgnoringDepletionCache.Add(planet);
                        }
                        else
                        {
                            this.planetsReceivingDepletionCache.Add(planet);
                        }
                        continue;
                    }
                    float planetDepletionPerTurn = colonizedPlanet.GetPropertyValue(SimulationProperties.Planet.PlanetDepletionPerTurn);
                    float planetDepletionPerTurnFromFleets = colonizedPlanet.GetPropertyValue(SimulationProperties.Planet.PlanetDepletionPerTurnFromFleets);

                    if (colonizedPlanet.GetPropertyValue(SimulationProperties.Planet.PlanetDepletionPoints) > 0 || planetDepletionPerTurn > planetDepletionPerTurnFromFleets)
                    {
                        this.planetsReceivingDepletionCache.Add(planet);
                    }
                    else
                    {
                        this.planetsIgnoringDepletionCache.Add(planet);
                    }
                }
            }

            // When no planet qualified, which is always the case for a positive sum, every planet
            // receives a share and the ignore list is dropped.
            if (this.planetsReceivingDepletionCache.Count == 0)
            {
                for (int i = 0; i < this.Planets.Count; i++)
                {
                    this.planetsReceivingDepletionCache.Add(this.Planets[i]);
                }
                this.planetsIgnoringDepletionCache.Clear();
            }

            Game.Assert(this.planetsReceivingDepletionCache.Count > 0, "No planets to give depletion to?");

            // Even split. Example: a sum of -6 where planets A and C receive and B is spared gives
            // -3 to A and C and 0 to B; a sum of 6 over three planets gives 2 each.
            var depleted = deltaDepletionPointsOnOrbit / this.planetsReceivingDepletionCache.Count;

            for (int i = 0; i < this.planetsReceivingDepletionCache.Count; i++)
            {
                var planet = this.planetsReceivingDepletionCache[i];
                planet.SetPropertyBaseValue(SimulationProperties.Planet.PlanetDepletionPerTurnFromFleets, depleted);

                if (planet.ColonizedPlanet != null)
                {
                    planet.ColonizedPlanet.SetPropertyBaseValue(SimulationProperties.Planet.PlanetDepletionPerTurnFromFleets, depleted);
                    if (planet.ColonizedPlanet.ColonizedStarSystem != null)
                    {
                        if (!this.systemsCache.Contains(planet.ColonizedPlanet.ColonizedStarSystem))
                        {
                            this.systemsCache.Add(planet.ColonizedPlanet.ColonizedStarSystem);
                        }
                    }
                    else
                    {
                        planet.ColonizedPlanet.Refresh();
                    }
                }
            }

            // Spared planets get an explicit 0 so a share from an earlier call does not linger.
            for (int i = 0; i < this.planetsIgnoringDepletionCache.Count; i++)
            {
                var planet = this.planetsIgnoringDepletionCache[i];
                planet.SetPropertyBaseValue(SimulationProperties.Planet.PlanetDepletionPerTurnFromFleets, 0f);

                if (planet.ColonizedPlanet != null)
                {
                    planet.ColonizedPlanet.SetPropertyBaseValue(SimulationProperties.Planet.PlanetDepletionPerTurnFromFleets, 0f);
                    if (planet.ColonizedPlanet.ColonizedStarSystem != null)
                    {
                        if (!this.systemsCache.Contains(planet.ColonizedPlanet.ColonizedStarSystem))
                        {
                            this.systemsCache.Add(planet.ColonizedPlanet.ColonizedStarSystem);
                        }
                    }
                    else
                    {
                        planet.ColonizedPlanet.Refresh();
                    }
                }
            }

            // Refreshes each collected system once, then empties all scratch lists so the next
            // call starts clean.
            for (int i = 0; i < this.systemsCache.Count; i++)
            {
                this.systemsCache[i].Refresh();
            }
            this.systemsCache.Clear();
            this.planetsReceivingDepletionCache.Clear();
            this.planetsIgnoringDepletionCache.Clear();

            this.Refresh();
        }
    }

    /// <summary>
    /// Raises one EventUniquePlanetDiscovered for each unique planet other than the academy planet.
    /// It does so only when an event service exists and the planets are visible to that empire.
    /// </summary>
    public void NotifyUniquePlanetDiscovery(Empire empire)
    {
        var eventService = Services.GetService<IEventService>();
        if (eventService == null)
        {
            return;
        }

        if (!this.PlanetsVisibility[empire.Index])
        {
            return;
        }
        
        for (int i = 0; i < this.Planets.Count; ++i)
        {
            if (this.Planets[i].IsUnique && this.Planets[i].UniquePlanetName != Planet.UniquePlanetAcademy)
            {
                eventService.Notify(new EventUniquePlanetDiscovered(empire, this, this.Planets[i]));
            }
        }
    }

    /// <summary>
    /// Throws when the ClassStarSystem descriptor is missing. The simulation object takes the
    /// current Name, so Name must be set first.
    /// </summary>
    protected void BuildStarSystemSimulationObject()
    {
        var simulationDatabase = Databases.GetDatabase<SimulationDescriptor>();
        Game.AssertNotNull(simulationDatabase);

        this.simulationObject = new SimulationObject(Name);
        SimulationDescriptor descriptor;
        if (!simulationDatabase.TryGetValue(new StaticString("ClassStarSystem"), out descriptor))
        {
            throw new global::Cyrotor.Diagnostics.Exception("Can't retrieve the descriptor ClassStarSystem from simulation descriptor database.");
        }
        this.simulationObject.AddDescriptor(descriptor);
        this.Refresh();
    }

    /// <summary>
    /// Fills the arena prerequisite context with the node type, special type, two-digit variation
    /// and the simulation object under the context name. SpecialType is the unique-system
    /// descriptor name with its UniqueStarSystem prefix removed, so UniqueStarSystemX gives X;
    /// without such a descriptor it is empty.
    /// </summary>
    protected override void InitEncounterArenaSelectionPrerequisiteContext()
    {
        encounterArenaSelectionPrerequisiteContext.SimulationObject = this.simulationObject;
        encounterArenaSelectionPrerequisiteContext.InterpreterContext.Register("NodeType", NodeType);

        SimulationDescriptor uniqueStarSystemDescriptor = SimulationObject.GetDescriptorFromType(UniqueStarSystemDescriptorType);
        if (uniqueStarSystemDescriptor != null)
        {
            string uniqueStarSystemName = uniqueStarSystemDescriptor.Name.ToString().Substring(UniqueStarSystemDescriptorType.ToString().Length);
            encounterArenaSelectionPrerequisiteContext.InterpreterContext.Register("SpecialType", uniqueStarSystemName);
        }
        else
        {
            encounterArenaSelectionPrerequisiteContext.InterpreterContext.Register("SpecialType", string.Empty);
        }

        // D2 pads to two digits, so a variation of 3 is registered as "03".
        encounterArenaSelectionPrerequisiteContext.InterpreterContext.Register("Variation", encounterArenaSelectionVariation.ToString("D2"));
        encounterArenaSelectionPrerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, this.simulationObject);
    }

    /// <summary>
    /// Keeps a per-unique-system registry key only if the registry holds a value for it. Otherwise,
    /// including for every ordinary system, it falls back to the shared star system key.
    /// </summary>
    protected override void InitEncounterArenaSelectionVariationMaxRegistryKey()
    {
        SimulationDescriptor uniqueStarSystemDescriptor = SimulationObject.GetDescriptorFromType(UniqueStarSystemDescriptorType);
        if (uniqueStarSystemDescriptor != null)
        {
            string uniqueStarSystemName = uniqueStarSystemDescriptor.Name.ToString().Substring(UniqueStarSystemDescriptorType.ToString().Length);
            encounterArenaBackgroundVariationMaxRegistryKey = new StaticString(string.Format("{0}StarSystem{1}{2}", ArenaBackgroundVariationMaxPath, uniqueStarSystemName, ArenaBackgroundVariationMaxSuffix));
            int maxVariation = 0;
            // The value read is discarded; only the key's presence matters.
            if (Runtime.Registry.TryGetValue<int>(encounterArenaBackgroundVariationMaxRegistryKey, out maxVariation))
            {
                return;
            }
        }

        encounterArenaBackgroundVariationMaxRegistryKey = StarSystemArenaBackgroundVariationMaxKey;
    }

    protected virtual void OnRefreshed()
    {
        if (this.Refreshed != null)
        {
            this.Refreshed(this);
        }
    }

    /// <summary>
    /// When an empire's state changes to Revealed, the unique planets here are announced to that
    /// empire.
    /// </summary>
    protected override void Exploration_OnStateChanged(object sender, EntityExplorationStateChangedEventArgs e)
    {
        base.Exploration_OnStateChanged(sender, e);

        if (e.State == EntityExploration.State.Revealed)
        {
            this.NotifyUniquePlanetDiscovery(e.Empire);
        }
    }

    /// <summary>
    /// Always raises EventStarSystemNodeDiscovered, and raises EventStarSystemNodeRevealed only
    /// when the empire moves from below Revealed to Revealed or beyond. For major empires it then
    /// refreshes luxury state once per luxury deposit, so a resource found on two planets is
    /// refreshed twice.
    /// </summary>
    protected override void NotifyDiscovery(Empire empire, EntityExploration.State previousState)
    {
        base.NotifyDiscovery(empire, previousState);
        IEventService eventService = Services.GetService<IEventService>();
        eventService.Notify(new EventStarSystemNodeDiscovered(empire, this, previousState));

        if (previousState < EntityExploration.State.Revealed && this.Exploration.GetState(empire) >= EntityExploration.State.Revealed)
        {
            eventService.Notify(new EventStarSystemNodeRevealed(empire, this));
        }

        var majorEmpire = empire as MajorEmpire;
        if (majorEmpire == null)
        {
            return;
        }

        for (int i = 0; i < this.Planets.Count; i++)
        {
            var planet = this.Planets[i];
            for (int j = 0; j < planet.ResourceDeposits.Count; j++)
            {
                var resourceDeposit = planet.ResourceDeposits[j];
                Game.AssertNotNull(resourceDeposit.Definition.RelatedResourceDefinition);
                if (resourceDeposit.Definition.RelatedResourceDefinition.ResourceType == ResourceDefinition.Type.Luxury)
                {
                    majorEmpire.RefreshLuxuryState(resourceDeposit.Definition.RelatedResourceDefinition.Name);
                }
            }
        }
    }

    /// <summary>
    /// Loads every planet and links it under the simulation object only if it has no parent yet,
    /// since SerializeElements may already have done so. It registers the planet unless its GUID is
    /// already in the repository.
    /// </summary>
    private void LoadPlanets(IGameEntityRepositoryService gameEntityRepositoryService)
    {
        for (int i = 0; i < this.Planets.Count; i++)
        {
            var planet = this.Planets[i];
            planet.Load(this);
            if (planet.SimulationObject.Parent == null)
            {
                this.simulationObject.AddChild(planet.SimulationObject);
            }

            if (gameEntityRepositoryService.Contains(planet.GUID))
            {
                continue;
            }

            gameEntityRepositoryService.Register(planet);
        }
    }

    private int GetDestroyedPlanetsCount()
    {
        var destroyedPlanetsCount = 0;
        for (var i = 0; i < this.Planets.Count; ++i)
        {
            if (this.Planets[i].IsDestroyed)
            {
                destroyedPlanetsCount++;
            }
        }

        return destroyedPlanetsCount;
    }

    /// <summary>
    /// Pushes the destroyed-planet count to docked fleets only when it changed since the last call;
    /// fleets that dock later get it from DockEntity. Each live fleet whose stored value differs
    /// receives the new count and an empire refresh.
    /// </summary>
    private void RefreshDestroyedPlanetsCountOnDockedEntities()
    {
        var destroyedPlanetsCount = this.GetDestroyedPlanetsCount();

        // Prevent from wasting time
        if (this.DestroyedPlanetsCount == destroyedPlanetsCount)
            return;
        this.DestroyedPlanetsCount = destroyedPlanetsCount;

        for (var i = 0; i < this.DockedEntities.Count; ++i)
        {
            var entity = this.DockedEntities[i];

            if (entity.IsDestroyed)
                continue;

            if (destroyedPlanetsCount != entity.GetPropertyValue(SimulationProperties.Fleet.DestroyedPlanetsInOrbit))
            {
                entity.SetPropertyBaseValue(SimulationProperties.Fleet.DestroyedPlanetsInOrbit, destroyedPlanetsCount);

                // Refresh empire for firing diplomacy mission
                ((SimulationObjectWrapper)entity.Empire).Refresh(false);
            }
        }
    }
    #endregion

    #region Delegates

    public delegate void ColonizationChangedEventHandler(object sender);
    public delegate void NameChangedEventHandler(object sender);
    #endregion
}
