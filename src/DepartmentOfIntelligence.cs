/*
 * Tracks what one empire knows about the galaxy and other empires: the detection probes it owns,
 * the traitor populations it hosts, an estimated position for every empire, plus exploration and
 * encounter queries. Probes are created and destroyed here and kept in step with the entity
 * repository and the empire's children; saved probes are re-attached in OnLoadGame. Empire
 * positions are recomputed whenever the colonized star system repository reports a visibility,
 * state or collection change, and each change bumps the static counters PositionRefreshFlag and
 * RefreshFlag so other code can detect updates by comparing numbers. An end-turn validator can
 * hold back the active player's turn to announce unused hacking slots. OnLoadGame subscribes
 * through the eventService that OnInitialize fetched, so OnInitialize has to run first.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

/// <summary>
/// The name matches the AttackDetectionProbesPreprocessor and AttackDetectionProbesProcessor pair
/// below, and version 1 is the threshold SerializeElements uses before it reads or writes detection
/// probes.
/// </summary>
[Cyrotor.Unity.Game.Orders.OrderProcessor(typeof(OrderAttackDetectionProbes), "AttackDetectionProbes")]
[Cyrotor.Serialization.SerializationVersion(1u)]
public class DepartmentOfIntelligence : Agency
{
    /// <summary>
    /// A public delegate field rather than an event. It is raised with Add and the new probe on
    /// creation, and with Remove and a null element on destruction.
    /// </summary>
    public EventHandler<CollectionChangeEventArgs> DetectionProbeCollectionChanged;

    /// <summary>
    /// Read-only view over traitorPopulations, built in OnLoadGame, so TraitorPopulations returns
    /// null until a game has been loaded.
    /// </summary>
    private ReadOnlyCollection<TraitorPopulation> traitorPopulationsReadOnly;

    /// <summary>
    /// Static, so one value is shared by every agency instance. Only the PositionRefreshFlag setter
    /// writes it, and it bumps RefreshFlag only when the value actually changes.
    /// </summary>
    private static uint privatePositionRefreshFlag;

    /// <summary>
    /// Static shared value behind EncounterRefreshFlag, which is bumped once for every battle
    /// report handled by ParseEvent.
    /// </summary>
    private static uint privateEncounterRefreshFlag;

    /// <summary>
    /// One entry per empire, indexed by Empire.Index. It comes from the save, or OnLoadGame builds
    /// it when the save had none.
    /// </summary>
    private EmpirePosition[] empirePositions;

    private IColonizedStarSystemRepositoryService colonizedStarSystemRepository;

    private IGameEntityRepositoryService gameEntityRepositoryService;

    private IEndTurnService endTurnService;

    private IPlayerControllerRepositoryService playerControllerRepositoryService;

    private IEventService eventService;

    /// <summary>
    /// The turn on which the unassigned hacking notice was last sent. EndTurnValidator reads it to
    /// send the notice at most once in any five turns, and OnLoadGame resets it to 0.
    /// </summary>
    private int turnLastNotifiedHackingOperationLeftUnassigned = 0;

    /// <summary>
    /// Probes owned by this empire. They are written to the save only from serialization version 1,
    /// so older saves load with this empty list.
    /// </summary>
    private List<DetectionProbe> detectionProbes = new List<DetectionProbe>();

    /// <summary>
    /// Each add or remove copies the list count into the empire's TraitorsCount property.
    /// </summary>
    private List<TraitorPopulation> traitorPopulations = new List<TraitorPopulation>();

    public DepartmentOfIntelligence(Empire owner) : base(owner)
    {
    }

    /// <summary>
    /// The steps run in a set order. The probe is loaded for the empire, listed here, parented to
    /// the empire, and the empire is refreshed. Only then is the probe registered and announced, so
    /// that listeners and the node notification see a fully attached probe. The empire argument,
    /// not this agency's owner, becomes the probe's parent.
    /// </summary>
    public DetectionProbe CreateDetectionProbe(GameEntityGUID probeGUID, Empire empire, GameNode gameNode)
    {
        DetectionProbe probe = new DetectionProbe(probeGUID, empire, gameNode);
        probe.Load(empire);
        this.detectionProbes.Add(probe);
        empire.AddChild(probe);
        // Refresh runs after AddChild so the empire's simulation includes the new child.
        empire.Refresh(false);
        this.gameEntityRepositoryService.Register(probe);
        if (this.DetectionProbeCollectionChanged != null)
        {
            this.DetectionProbeCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, probe));
        }
        // The node is notified last so that any code it triggers can already find the probe in the
        // repository and in this list.
        gameNode.NotifyDetectionProbeChanged();

        return probe;
    }

    /// <summary>
    /// Undoes CreateDetectionProbe in reverse: unregister, detach from this agency's empire, drop
    /// from the list, dispose, refresh, then notify.
    /// </summary>
    public void DestroyDetectionProbe(DetectionProbe detectionProbe)
    {
        // The node is read before Dispose because the probe is no longer usable afterwards, yet
        // the node still has to be notified at the end.
        GameNode node = detectionProbe.Node;

        this.gameEntityRepositoryService.Unregister(detectionProbe);
        this.empire.RemoveChild(detectionProbe);
        this.detectionProbes.Remove(detectionProbe);
        detectionProbe.Dispose();
        this.empire.Refresh(false);
        if (this.DetectionProbeCollectionChanged != null)
        {
            this.DetectionProbeCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, null));
        }
        node.NotifyDetectionProbeChanged();
    }

    /// <summary>
    /// Positions are always serialized. Probes are serialized only when the version is 1 or higher.
    /// For a version 0 save the branch is skipped and the probe list set up by the field
    /// initializer remains empty.
    /// </summary>
    public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.empirePositions = serializer.SerializeElement<EmpirePosition>("EmpirePositions", this.empirePositions);
        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 1u)
        {
            this.detectionProbes = serializer.SerializeElement<DetectionProbe>("DetectionProbes", this.detectionProbes);
        }
    }

    private void ParseEvent_Major(GameEvent e)
    {
    }

    private void ParseEvent_Minor(GameEvent e)
    {
    }

    /// <summary>
    /// Validates the whole order before it runs. The fleet must exist and be able to attack. Then
    /// every listed probe must exist, share the fleet's node position, belong to another empire,
    /// and be attackable under diplomacy. The first failing probe rejects the entire order with a
    /// logged warning. An empty probe array passes once the fleet checks succeed.
    /// </summary>
    private bool AttackDetectionProbesPreprocessor(OrderAttackDetectionProbes order)
    {
        Fleet fleet;
        if (!this.gameEntityRepositoryService.TryGetValue(order.FleetGUID, out fleet))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[] { this.empire, order.GetType(), order.FleetGUID });
            return false;
        }
        // The attack action definition decides whether the fleet may start an attack at all. The
        // null second argument means no particular target is checked at this stage.
        AttackFleetActionDefinition attackFleetActionDefinition = EntityActionDefinition.GetEntityActionDefinition(AttackFleetAction.ActionDefinitionReference) as AttackFleetActionDefinition;
        Game.AssertNotNull(attackFleetActionDefinition);
        if (!attackFleetActionDefinition.IsInitiatorValid(fleet, null))
        {
            Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot attack.", new object[] { this.empire, order.GetType(), fleet });
            return false;
        }
        for (int i = 0; i < order.DetectionProbeGUIDs.Length; i++)
        {
            DetectionProbe detectionProbe;
            if (!this.gameEntityRepositoryService.TryGetValue(order.DetectionProbeGUIDs[i], out detectionProbe))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", new object[] { this.empire, order.GetType(), order.DetectionProbeGUIDs[i] });
                return false;
            }
            // Node positions are compared, so the fleet and the probe must stand on the same node.
            if (fleet.NodePosition != detectionProbe.Node.NodePosition)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} and {3} are not on the same position.", new object[] { this.empire, order.GetType(), fleet, detectionProbe });
                return false;
            }
            if (detectionProbe.Empire == this.empire)
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: cannot attack self.", new object[] { this.empire, order.GetType() });
                return false;
            }
            // AttackOwnedFleets is the diplomatic ability checked here, even though the targets
            // are probes.
            if (!DepartmentOfForeignAffairs.HasDiplomaticAbility(this.empire, detectionProbe.Empire, DiplomaticAbilityDefinition.Names.AttackOwnedFleets))
            {
                Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot attack {3}'s fleets.", new object[] { this.empire, order.GetType(), this.empire, detectionProbe.Empire });
                return false;
            }
            DepartmentOfForeignAffairs agency = base.Empire.GetAgency<DepartmentOfForeignAffairs>();
            Gui.AssertNotNull(agency);
            // Contextual diplomacy is read from the simulation object this empire holds for the
            // probe owner. If no such object exists, this check is skipped and the probe is
            // accepted.
            SimulationObjectWrapper diplomaticEmpireSimulationObject = agency.GetDiplomaticEmpireSimulationObject(detectionProbe.Empire.Index);
            if (diplomaticEmpireSimulationObject != null)
            {
                float propertyValue = diplomaticEmpireSimulationObject.GetPropertyValue(SimulationProperties.Diplomacy.TurnsBeforeAttackIsAllowed);
                // Any positive cooldown blocks the attack. For example, a value of 2 rejects the
                // order, while 0 lets it through.
                if (propertyValue > 0f)
                {
                    Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} cannot attack {3}'s fleets because of Contextual diplomacy.", new object[] { this.empire, order.GetType(), this.empire, detectionProbe.Empire });
                    return false;
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Runs after the preprocessor. A GUID that cannot be found here is logged as an error and
    /// stops the loop, and any probes earlier in the array have already been destroyed by then.
    /// </summary>
    private IEnumerator AttackDetectionProbesProcessor(OrderAttackDetectionProbes order)
    {
        IEventService eventService = Services.GetService<IEventService>();
        Game.AssertNotNull(eventService);

        for (int i = 0; i < order.DetectionProbeGUIDs.Length; i++)
        {
            DetectionProbe detectionProbe;
            if (!this.gameEntityRepositoryService.TryGetValue(order.DetectionProbeGUIDs[i], out detectionProbe))
            {
                Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", new object[] { this.empire, order.GetType(), order.DetectionProbeGUIDs[i] });
                yield break;
            }
            // The event is raised before destruction so that handlers receive a probe that is
            // still registered and not yet disposed.
            eventService.Notify(new EventDetectionProbeDestroyed(detectionProbe.Empire, this.empire, detectionProbe));
            // The probe sits in its owner's agency list, not in this one, so the owner's
            // DepartmentOfIntelligence must destroy it.
            DepartmentOfIntelligence agency = detectionProbe.Empire.GetAgency<DepartmentOfIntelligence>();
            Game.AssertNotNull(agency);
            agency.DestroyDetectionProbe(detectionProbe);
        }

        yield break;
    }

    public event CollectionChangeEventHandler TraitorsCollectionChanged;

    public ReadOnlyCollection<TraitorPopulation> TraitorPopulations
    {
        get
        {
            return this.traitorPopulationsReadOnly;
        }
    }

    /// <summary>
    /// The empire property is updated after the list changes so it always equals the new count.
    /// Duplicate adds are not filtered, so the same population added twice counts twice.
    /// </summary>
    public void AddTraitor(TraitorPopulation traitorPopulation)
    {
        this.traitorPopulations.Add(traitorPopulation);
        this.empire.SetPropertyBaseValue(SimulationProperties.Empire.TraitorsCount, this.traitorPopulations.Count);
        if (this.TraitorsCollectionChanged != null)
        {
            this.TraitorsCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, traitorPopulation));
        }
    }

    /// <summary>
    /// The count is rewritten and the event raised even when the population was not in the list.
    /// </summary>
    public void RemoveTraitor(TraitorPopulation traitorPopulation)
    {
        this.traitorPopulations.Remove(traitorPopulation);
        this.empire.SetPropertyBaseValue(SimulationProperties.Empire.TraitorsCount, this.traitorPopulations.Count);
        if (this.TraitorsCollectionChanged != null)
        {
            this.TraitorsCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, traitorPopulation));
        }
    }

    /// <summary>
    /// Appends to the caller's list the owner empires of the traitors held here, without clearing
    /// it. An empire already in the list, whether it was there before or just added, is not added
    /// again. An owner with no empire is logged and skipped.
    /// </summary>
    public void FillEmpiresWithTraitors(List<Empire> empires)
    {
        for (int i = 0; i < this.traitorPopulations.Count; i++)
        {
            ITraitorPopulationOwner owner = this.traitorPopulations[i].Owner;
            Empire empire = owner.GetEmpire();
            if (empire == null)
            {
                Game.LogError("Could not retrieve {0}'s empire", new object[] { owner });
            }
            else if (!empires.Contains(empire))
            {
                empires.Add(empire);
            }
        }
    }

    public int GetTraitorsCount()
    {
        return this.traitorPopulations.Count;
    }

    /// <summary>
    /// Counts the traitors whose owner's empire has the given index. Unlike
    /// FillEmpiresWithTraitors, an owner or empire that is missing is asserted rather than skipped.
    /// </summary>
    public int GetTraitorsCount(int empireIndex)
    {
        int traitorsCount = 0;
        for (int i = 0; i < this.traitorPopulations.Count; i++)
        {
            ITraitorPopulationOwner owner = this.traitorPopulations[i].Owner;
            Game.Assert(owner != null, "Traitor population {0} has no owner", new object[] { this.traitorPopulations[i].GUID });
            Empire empire = owner.GetEmpire();
            Game.AssertNotNull(empire);
            if (empireIndex == empire.Index)
            {
                traitorsCount++;
            }
        }
        return traitorsCount;
    }

    public int GetTraitorsCount(Empire empire)
    {
        return this.GetTraitorsCount(empire.Index);
    }

    /// <summary>
    /// For each traitor owned by the given empire, finds where it lives and appends that star
    /// system or fleet to the caller's lists, skipping duplicates. Owners of any other type add
    /// nothing.
    /// </summary>
    public void FillLocationsWithTraitors(Empire empire, List<ColonizedStarSystem> systems, List<Fleet> fleets)
    {
        for (int i = 0; i < this.traitorPopulations.Count; i++)
        {
            ITraitorPopulationOwner owner = this.traitorPopulations[i].Owner;
            if (empire != owner.GetEmpire())
            {
                continue;
            }
            ColonizedStarSystem colonizedStarSystem = null;
            Fleet fleet = null;
            // For a planet population, the spaceport's star system takes priority over the
            // colonized planet's system. If neither exists, an error is logged and nothing is
            // added.
            if (owner is PopulationPlanet)
            {
                PopulationPlanet populationPlanet = (PopulationPlanet)owner;
                if (populationPlanet.Spaceport != null)
                {
                    colonizedStarSystem = populationPlanet.Spaceport.StarSystem;
                }
                else if (populationPlanet.ColonizedPlanet != null)
                {
                    colonizedStarSystem = populationPlanet.ColonizedPlanet.ColonizedStarSystem;
                }
                else
                {
                    Game.LogError("{0} has no parent", new object[] { populationPlanet });
                }
            }
            else if (owner is TransitingPopulation)
            {
                TransitingPopulation transitingPopulation = (TransitingPopulation)owner;
                if (transitingPopulation.Ship != null)
                {
                    // The cast with as yields null when the garrison is not a Fleet, and the null
                    // check further down then skips it.
                    fleet = (transitingPopulation.Ship.Garrison as Fleet);
                }
                else
                {
                    Game.LogError("{0} has no Ship", new object[] { transitingPopulation });
                }
            }
            else if (owner is Mothership)
            {
                Mothership mothership = (Mothership)owner;
                // An attached mothership is counted at the star system it exploits. An unattached
                // one is counted in its garrison fleet, if it has a Fleet garrison.
                if (mothership.IsAttached)
                {
                    colonizedStarSystem = mothership.ExploitedStarSystem;
                }
                else if (mothership.Garrison != null)
                {
                    fleet = (mothership.Garrison as Fleet);
                }
            }
            if (fleet != null && !fleets.Contains(fleet))
            {
                fleets.Add(fleet);
            }
            if (colonizedStarSystem != null && !systems.Contains(colonizedStarSystem))
            {
                systems.Add(colonizedStarSystem);
            }
        }
    }

    public event EventHandler<EventArgs> EmpirePositionChanged;

    /// <summary>
    /// Global change counter, bumped once whenever PositionRefreshFlag or EncounterRefreshFlag
    /// takes a new value. Code that saves the last value it saw can tell that something changed.
    /// Under C#'s default unchecked arithmetic it wraps to 0 after uint.MaxValue.
    /// </summary>
    public static uint RefreshFlag { get; private set; }

    public static uint PositionRefreshFlag
    {
        get
        {
            return DepartmentOfIntelligence.privatePositionRefreshFlag;
        }
        set
        {
            // Assigning the current value again does nothing. Callers in this file always write
            // the old value plus 1u, so every call they make advances both counters.
            if (value != DepartmentOfIntelligence.privatePositionRefreshFlag)
            {
                DepartmentOfIntelligence.privatePositionRefreshFlag = value;
                DepartmentOfIntelligence.RefreshFlag += 1u;
            }
        }
    }

    public static uint EncounterRefreshFlag
    {
        get
        {
            return DepartmentOfIntelligence.privateEncounterRefreshFlag;
        }
        set
        {
            if (value != DepartmentOfIntelligence.privateEncounterRefreshFlag)
            {
                DepartmentOfIntelligence.privateEncounterRefreshFlag = value;
                DepartmentOfIntelligence.RefreshFlag += 1u;
            }
        }
    }

    /// <summary>
    /// The index must fall inside the array built in OnLoadGame or loaded from the save.
    /// </summary>
    public EmpirePosition GetEmpirePosition(Empire empire)
    {
        Game.Assert(empire.Index >= 0 && empire.Index < this.empirePositions.Length, "Invalid Empire position query");
        return this.empirePositions[empire.Index];
    }

    public ReadOnlyCollection<PastEncounter> GetPastEncountersOnGameNode(GameNode gameNode)
    {
        return gameNode.PastEncounters;
    }

    /// <summary>
    /// Scans every encounter in the repository on each call and returns a new list. Encounters are
    /// matched by reference on their orbit node.
    /// </summary>
    public List<Encounter> GetOngoingEncountersOnGameNode(GameNode gameNode)
    {
        List<Encounter> ongoingEncounters = new List<Encounter>();
        IEncounterRepositoryService service = Services.GetService<IEncounterRepositoryService>();
        Game.AssertNotNull(service);
        foreach (Encounter current in service.Encounters)
        {
            if (current.Orbit == gameNode)
            {
                ongoingEncounters.Add(current);
            }
        }
        return ongoingEncounters;
    }

    public bool HasSeenNode(GameNode gameNode)
    {
        // Relies on the order of the exploration states, so any state at or above Identified
        // counts as seen.
        return gameNode.Exploration[this.empire.Index] >= EntityExploration.State.Identified;
    }

    /// <summary>
    /// An iterator, so the service lookup and the asserts run only when enumeration starts, not
    /// when this method is called.
    /// </summary>
    public IEnumerable<GameNode> GetIdentifiedNodes()
    {
        IGameService service = Services.GetService<IGameService>();
        Game.AssertNotNull(service);
        Game game = service.Game as Game;
        Game.AssertNotNull(game);
        for (int i = 0; i < game.Galaxy.GameNodes.Length; i++)
        {
            GameNode node = game.Galaxy.GameNodes[i];
            if (node.Exploration[this.empire.Index] >= EntityExploration.State.Identified)
            {
                yield return node;
            }
        }

    }

    /// <summary>
    /// Lazily yields colonized systems whose node, not the system itself, is at least Known to this
    /// empire.
    /// </summary>
    public IEnumerable<ColonizedStarSystem> GetKnownColonizedStarSystems()
    {
        foreach (ColonizedStarSystem starSystem in this.colonizedStarSystemRepository.GetValues())
        {
            if (starSystem.Node.Visibility[this.empire] >= EntityVisibility.Layer.Known)
            {
                yield return starSystem;
            }
        }
    }

    /// <summary>
    /// Takes a fresh snapshot of the five net system values, keyed by their property names. Later
    /// changes to the system do not update the returned dictionary.
    /// </summary>
    public Dictionary<StaticString, float> GetFidsiOnSystem(ColonizedStarSystem colonizedStarSystem)
    {
        return new Dictionary<StaticString, float>
        {
            {
                SimulationProperties.StarSystem.NetSystemGrowth,
                colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemGrowth)
            },
            {
                SimulationProperties.StarSystem.NetSystemProduction,
                colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemProduction)
            },
            {
                SimulationProperties.StarSystem.NetSystemMoney,
                colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemMoney)
            },
            {
                SimulationProperties.StarSystem.NetSystemResearch,
                colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemResearch)
            },
            {
                SimulationProperties.StarSystem.NetSystemEmpirePoint,
                colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemEmpirePoint)
            }
        };
    }

    /// <summary>
    /// Fetches the services later used by OnLoadGame, EndTurnValidator and OnRelease. Then it
    /// registers the end-turn validator and a per-turn pass, which runs under the
    /// GameClientState_Turn_PreResourceCollection step and recounts known colonies.
    /// </summary>
    protected override IEnumerator OnInitialize()
    {
        yield return base.OnInitialize();
        this.playerControllerRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
        Game.AssertNotNull(this.playerControllerRepositoryService);
        this.endTurnService = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>();
        Game.AssertNotNull(this.endTurnService);
        this.eventService = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
        Game.AssertNotNull(this.eventService);

        this.endTurnService.RegisterValidator(new Func<bool, bool>(this.EndTurnValidator));

        base.Empire.RegisterPass("GameClientState_Turn_PreResourceCollection", "UpdateKnownSystemCount", new Cyrotor.Unity.Game.Agency.Action(GameClientState_Turn_End_UpdateKnownSystemCount), new string[0]);
        yield break;
    }

    /// <summary>
    /// Runs after deserialization. It creates the traitor view, resets the hacking notice turn,
    /// builds empire positions if needed, subscribes to events and re-attaches the saved probes.
    /// </summary>
    protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
    {
        yield return base.OnLoadGame(game);
        this.traitorPopulationsReadOnly = this.traitorPopulations.AsReadOnly();
        this.turnLastNotifiedHackingOperationLeftUnassigned = 0;
        // For a save without positions, every empire starts at the zero position with time -1 and
        // Known false, and is then refreshed at once. An empire without a DepartmentOfTheInterior
        // keeps that starting entry.
        if (this.empirePositions == null)
        {
            Game game2 = game as Game;
            this.empirePositions = new EmpirePosition[game2.EmpiresCount];
            for (int i = 0; i < game2.Empires.Length; i++)
            {
                Empire empire = game2.Empires[i];
                this.empirePositions[empire.Index] = new EmpirePosition(GalaxyPosition.Zero, -1.0, false);
                this.RefreshEmpirePosition(empire);
            }
        }
        // OnRelease removes these same four subscriptions.
        this.eventService.EventRaised += new EventHandler<EventRaisedEventArgs>(this.EventService_EventRaised);
        this.colonizedStarSystemRepository = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(this.colonizedStarSystemRepository);
        this.colonizedStarSystemRepository.OnColonizedStarSystemVisibilityChanged += new EventHandler<EntityVisibilityLayerChangedEventArgs>(this.ColonizedStarSystemRepository_OnVisibilityChanged);
        this.colonizedStarSystemRepository.OnColonizedStarSystemCollectionChanged += new CollectionChangeEventHandler(this.ColonizedStarSystemRepository_OnColonizedStarSystemCollectionChanged);
        this.colonizedStarSystemRepository.OnColonizedStarSystemStateChanged += new EventHandler<StarSystemStateChangedEventArgs>(this.ColonizedStarSystemRepository_OnStateChanged);
        this.gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(this.gameEntityRepositoryService);
        // The same attach steps as CreateDetectionProbe, minus the collection event and node
        // notification, because these probes already existed before the save.
        for (int j = 0; j < this.detectionProbes.Count; j++)
        {
            DetectionProbe detectionProbe = this.detectionProbes[j];
            detectionProbe.Load(base.Empire);
            base.Empire.AddChild(detectionProbe);
            base.Empire.Refresh(false);
            this.gameEntityRepositoryService.Register(detectionProbe);
        }
        yield break;
    }

    /// <summary>
    /// Delegate removal matches on target and method, so the freshly created delegates here remove
    /// the ones added in OnInitialize and OnLoadGame.
    /// </summary>
    protected override void OnRelease()
    {
        base.OnRelease();
        if (this.endTurnService != null)
        {
            this.endTurnService.UnregisterValidator(new Func<bool, bool>(this.EndTurnValidator));
            this.endTurnService = null;
        }
        if (this.colonizedStarSystemRepository != null)
        {
            this.colonizedStarSystemRepository.OnColonizedStarSystemVisibilityChanged -= new EventHandler<EntityVisibilityLayerChangedEventArgs>(this.ColonizedStarSystemRepository_OnVisibilityChanged);
            this.colonizedStarSystemRepository.OnColonizedStarSystemCollectionChanged -= new CollectionChangeEventHandler(this.ColonizedStarSystemRepository_OnColonizedStarSystemCollectionChanged);
            this.colonizedStarSystemRepository.OnColonizedStarSystemStateChanged -= new EventHandler<StarSystemStateChangedEventArgs>(this.ColonizedStarSystemRepository_OnStateChanged);
            this.colonizedStarSystemRepository = null;
        }
        this.eventService.EventRaised -= new EventHandler<EventRaisedEventArgs>(this.EventService_EventRaised);
        this.gameEntityRepositoryService = null;
        this.playerControllerRepositoryService = null;
        this.eventService = null;
    }

    /// <summary>
    /// The recount runs in full before the first yield, so it is done by the time the pass first
    /// hands back control.
    /// </summary>
    private IEnumerator GameClientState_Turn_End_UpdateKnownSystemCount(string context, string name)
    {
        this.UpdateKnownSystemCount();
        yield return null;
        yield break;
    }

    /// <summary>
    /// Recomputes this empire's estimate of where the given empire is, and returns true only when
    /// the stored entry changed. Systems are skipped if destroyed, if their node is neither
    /// Identified nor Known to this empire, or if the system itself is below Known. Example: with
    /// visible systems A (stock 5) and B (stock 12) and a hidden home system, B is chosen. If the
    /// home system passes the filters, it wins as soon as the loop reaches it.
    /// </summary>
    private bool RefreshEmpirePosition(Cyrotor.Unity.Game.Empire empire)
    {
        DepartmentOfTheInterior agency = empire.GetAgency<DepartmentOfTheInterior>();
        if (agency == null)
        {
            return false;
        }
        GalaxyPosition position = GalaxyPosition.Zero;
        ColonizedStarSystem s = null;
        float highestInfluenceStock = float.MinValue;
        if (agency.ColonizedStarSystems != null && agency.ColonizedStarSystems.Count > 0)
        {
            for (int i = 0; i < agency.ColonizedStarSystems.Count; i++)
            {
                ColonizedStarSystem colonizedStarSystem = agency.ColonizedStarSystems[i];
                if (colonizedStarSystem.Destroyed)
                {
                    continue;
                }
                if (colonizedStarSystem.Node.Exploration[this.empire.Index] < EntityExploration.State.Identified)
                {
                    if (colonizedStarSystem.Node.Visibility[this.empire] < EntityVisibility.Layer.Known)
                    {
                        continue;
                    }
                }
                if (colonizedStarSystem.Visibility[this.empire] < EntityVisibility.Layer.Known)
                {
                    continue;
                }
                // The home system, once seen, wins outright and ends the search. Otherwise the
                // visible system with the highest influence stock is chosen. Because highestInfluenceStock starts at
                // float.MinValue, any system passing the filters is picked even with zero or
                // negative stock.
                if (agency.HomeSystemNode != null && colonizedStarSystem.NodePosition == agency.HomeSystemNode.NodePosition)
                {
                    s = colonizedStarSystem;
                    break;
                }
                if (colonizedStarSystem.SystemInfluenceStock > highestInfluenceStock)
                {
                    s = colonizedStarSystem;
                    highestInfluenceStock = s.SystemInfluenceStock;
                }
            }
        }
        // The positionChanged flag becomes true when Known flips in either direction or when the position moves.
        // Only then is the shared refresh counter bumped and true returned.
        bool positionChanged = false;
        if (s != null)
        {
            position = s.GalaxyPosition;
            positionChanged = !this.empirePositions[empire.Index].Known;
            this.empirePositions[empire.Index].Known = true;
        }
        else
        {
            // With no visible system, the entry falls back to the home node's position, or stays
            // at zero if there is no home node, and is marked unknown.
            if (agency.HomeSystemNode != null)
            {
                position = agency.HomeSystemNode.GalaxyPosition;
            }
            positionChanged = this.empirePositions[empire.Index].Known;
            this.empirePositions[empire.Index].Known = false;
        }
        // A move counts only when the squared distance is above Mathf.Epsilon. For example, going
        // from (0,0) to (3,4) gives 25, so SetPosition runs and the old point is kept as
        // LastGalaxyPosition.
        if ((position - this.empirePositions[empire.Index].GalaxyPosition).SquareMagnitude > Mathf.Epsilon)
        {
            this.empirePositions[empire.Index].SetPosition(position, Game.Time);
            positionChanged = true;
        }
        if (positionChanged)
        {
            // This goes through the setter, so RefreshFlag advances as well.
            DepartmentOfIntelligence.PositionRefreshFlag += 1u;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Counts the known systems that are not destroyed and are in the Colony state, and stores the
    /// result as the KnownSystemCount base value. The whole list is walked on each call rather than
    /// updated step by step.
    /// </summary>
    private void UpdateKnownSystemCount()
    {
        int knownColonyCount = 0;
        using (IEnumerator<ColonizedStarSystem> enumerator = this.GetKnownColonizedStarSystems().GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                ColonizedStarSystem current = enumerator.Current;
                if (current.Destroyed)
                {
                    continue;
                }
                if (current.State != StarSystemState.Colony)
                {
                    continue;
                }
                knownColonyCount++;
            }
        }
        base.Empire.SetPropertyBaseValue(SimulationProperties.Empire.KnownSystemCount, knownColonyCount);
    }

    /// <summary>
    /// Raised with null arguments, so handlers must not read anything from them.
    /// </summary>
    private void NotifyEmpirePositionChanged()
    {
        if (this.EmpirePositionChanged != null)
        {
            this.EmpirePositionChanged(this, null);
        }
    }

    /// <summary>
    /// Every loaded agency subscribes to EventRaised, so one battle report can advance the shared
    /// encounter counter once per agency.
    /// </summary>
    private void ParseEvent(GameEvent gameEvent)
    {
        EventBattleReport eventBattleReport = gameEvent as EventBattleReport;
        if (eventBattleReport != null)
        {
            DepartmentOfIntelligence.EncounterRefreshFlag += 1u;
        }
    }

    /// <summary>
    /// The count is refreshed only for a colony whose node this empire knows. Add and Remove both
    /// trigger a full recount. The position of the system's owning empire is refreshed in every
    /// case.
    /// </summary>
    private void ColonizedStarSystemRepository_OnColonizedStarSystemCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        ColonizedStarSystem colonizedStarSystem = e.Element as ColonizedStarSystem;
        if (colonizedStarSystem != null && colonizedStarSystem.State == StarSystemState.Colony && colonizedStarSystem.Node.Visibility[this.empire] >= EntityVisibility.Layer.Known)
        {
            switch (e.Action)
            {
            case CollectionChangeAction.Add:
                this.UpdateKnownSystemCount();
                break;
            case CollectionChangeAction.Remove:
                this.UpdateKnownSystemCount();
                break;
            }
        }
        if (this.RefreshEmpirePosition(colonizedStarSystem.Empire))
        {
            this.NotifyEmpirePositionChanged();
        }
    }

    /// <summary>
    /// Reacts only when this empire is the observer and the system crosses the Known threshold. A
    /// change between two layers that are both below Known, or both at or above it, is ignored.
    /// </summary>
    private void ColonizedStarSystemRepository_OnVisibilityChanged(object sender, EntityVisibilityLayerChangedEventArgs args)
    {
        if (args.MajorEmpire == this.empire)
        {
            ColonizedStarSystem colonizedStarSystem = (ColonizedStarSystem)args.GameEntity;
            bool wasKnown = args.PreviousLayer >= EntityVisibility.Layer.Known;
            bool isKnown = args.Layer >= EntityVisibility.Layer.Known;
            if (wasKnown != isKnown)
            {
                if (colonizedStarSystem.State == StarSystemState.Colony)
                {
                    this.UpdateKnownSystemCount();
                }
                if (this.RefreshEmpirePosition(colonizedStarSystem.Empire))
                {
                    this.NotifyEmpirePositionChanged();
                }
            }
        }
    }

    /// <summary>
    /// Only changes into or out of the Colony state can change the known colony count, and only
    /// when this empire can see the node.
    /// </summary>
    private void ColonizedStarSystemRepository_OnStateChanged(object sender, StarSystemStateChangedEventArgs args)
    {
        ColonizedStarSystem colonizedStarSystem = args.ColonizedStarSystem;
        if (colonizedStarSystem.Node.Visibility[empire] >= EntityVisibility.Layer.Known)
        {
            if (args.OldState == StarSystemState.Colony || args.State == StarSystemState.Colony)
            {
                this.UpdateKnownSystemCount();
            }
        }
        if (this.RefreshEmpirePosition(colonizedStarSystem.Empire))
        {
            this.NotifyEmpirePositionChanged();
        }
    }

    /// <summary>
    /// The generic handler always runs. A minor empire then gets the minor handler and returns
    /// early, so it never reaches the major branch.
    /// </summary>
    private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
    {
        this.ParseEvent(e.RaisedEvent);
        if (base.Empire is MinorEmpire)
        {
            this.ParseEvent_Minor(e.RaisedEvent);
            return;
        }
        if (this.empire is MajorEmpire)
        {
            this.ParseEvent_Major(e.RaisedEvent);
        }
    }

    /// <summary>
    /// Returns true to let the turn end. It returns false at most once in any five turns, for the
    /// active player's own empire and only without force, and only when the content is shared, a
    /// hacking slot is free and some known star system can be hacked with outcomes available. In
    /// that case it raises EventHackingOperationLeftUnassigned.
    /// </summary>
    private bool EndTurnValidator(bool force)
    {
        if (this.playerControllerRepositoryService.ActivePlayerController.Empire != base.Empire || force)
        {
            return true;
        }
        IDownloadableContentService service = Cyrotor.Unity.Framework.Services.GetService<IDownloadableContentService>();
        bool flag = service != null && service.IsShared(DownloadableContent18.ReadOnlyName);
        if (!flag)
        {
            return true;
        }
        // Throttle example: after a notice on turn 12, turns 13 to 16 pass straight through, and
        // the check runs again from turn 17. Turns 1 to 4 are never throttled, and with the turn
        // reset to 0 the check runs from turn 5.
        if (this.endTurnService.Turn >= 5 && this.endTurnService.Turn - this.turnLastNotifiedHackingOperationLeftUnassigned < 5)
        {
            return true;
        }
        IHackingService service2 = Cyrotor.Unity.Framework.Services.GetService<IHackingService>();
        global::Empire empire = base.Empire as global::Empire;
        ReadOnlyCollection<HackingOperation> empireHackingOperations = service2.GetEmpireHackingOperations(empire);
        int usedHackingSlotCount = 0;
        if (empireHackingOperations != null)
        {
            for (int i = 0; i < empireHackingOperations.Count; i++)
            {
                // Trace operations do not take up a slot, so only the other operations count
                // against the maximum.
                if (!empireHackingOperations[i].IsTraceOperation)
                {
                    usedHackingSlotCount++;
                }
            }
        }
        // The cast truncates, so a property value of 2.9 allows 2 operations.
        int maxHackingOperationCount = (int)base.Empire.GetPropertyValue(SimulationProperties.Empire.MaximumHackingOperationsCount);
        if (usedHackingSlotCount >= maxHackingOperationCount)
        {
            return true;
        }
        Game game = Game.GetGame();
        Game.AssertNotNull(game);
        List<IHackingOperationStart> hackingOperationStarts = new List<IHackingOperationStart>();
        // Gathers every node that can serve as a start. If there is none, nothing can be hacked
        // and the turn is allowed to end.
        foreach (StarSystemNode node in game.Galaxy.StarSystemNodes)
        {
            IHackingOperationStart hackingOperationStart = service2.GetHackingOperationStart(empire, node);
            if (hackingOperationStart != null)
            {
                hackingOperationStarts.Add(hackingOperationStart);
            }
        }
        if (hackingOperationStarts.Count == 0)
        {
            return true;
        }
        bool hasHackableTarget = false;
        for (int j = 0; j < hackingOperationStarts.Count; j++)
        {
            IHackingOperationStart hackingOperationStart2 = hackingOperationStarts[j];
            // Targets are limited to nodes at least Known to this empire. The first start and
            // target pair that can hack and still has outcomes ends both loops.
            foreach (StarSystemNode node2 in game.Galaxy.StarSystemNodes)
            {
                if (node2.Visibility[empire] < EntityVisibility.Layer.Known)
                {
                    continue;
                }
                IHackingOperationTarget hackingOperationTarget = service2.GetHackingOperationTarget(empire, node2);
                if (hackingOperationTarget == null)
                {
                    continue;
                }
                if (hackingOperationStart2.CanHack(hackingOperationTarget, true, false, default(GameEntityGUID), null) && service2.HackingOperationTargetHasAvailableOutcomes(hackingOperationStart2.Empire, hackingOperationTarget))
                {
                    hasHackableTarget = true;
                    break;
                }
            }
            if (hasHackableTarget)
            {
                break;
            }
        }
        if (!hasHackableTarget)
        {
            return true;
        }
        this.eventService.Notify(new EventHackingOperationLeftUnassigned(base.Empire));
        // The turn is recorded so that the throttle above suppresses repeat notices for the next
        // four turns.
        this.turnLastNotifiedHackingOperationLeftUnassigned = this.endTurnService.Turn;
        return false;
    }
}

/// <summary>
/// Holds one empire's estimated galaxy position, the time it was set and the previous sample. Only
/// Known and GalaxyPosition are saved, so after loading UpdateTime is 0, LastUpdateTime is -1 and
/// LastGalaxyPosition is its default.
/// </summary>
public class EmpirePosition : Cyrotor.Serialization.ISerializable
{
    public EmpirePosition(GalaxyPosition position, double time, bool known)
    {
        this.GalaxyPosition = position;
        this.UpdateTime = time;
        // A LastUpdateTime of -1 means there is no previous sample yet.
        this.LastUpdateTime = -1.0;
        this.Known = known;
    }

    public EmpirePosition()
    {
        this.UpdateTime = 0.0;
        this.LastUpdateTime = -1.0;
    }

    public GalaxyPosition GalaxyPosition { get; private set; }

    public double UpdateTime { get; private set; }

    public GalaxyPosition LastGalaxyPosition { get; private set; }

    public double LastUpdateTime { get; private set; }

    public bool Known { get; set; }

    public override string ToString()
    {
        return "[" + Cyrotor.Extensions.FloatExtensions.ToString(this.GalaxyPosition.X, 1, false, false) + "," + Cyrotor.Extensions.FloatExtensions.ToString(this.GalaxyPosition.Y, 1, false, false) + "] (" + Cyrotor.Extensions.FloatExtensions.ToString((float)this.UpdateTime, 1, false, false) + ")";
    }

    /// <summary>
    /// Moves the current sample into the Last fields before storing the new one, so one step of
    /// history is kept.
    /// </summary>
    public void SetPosition(GalaxyPosition position, double time)
    {
        this.LastGalaxyPosition = this.GalaxyPosition;
        this.LastUpdateTime = this.UpdateTime;
        this.GalaxyPosition = position;
        this.UpdateTime = time;
    }

    public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        this.Known = serializer.SerializeAttribute<bool>("Known", this.Known);
    }

    public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        this.GalaxyPosition = serializer.SerializeElement<GalaxyPosition>("GalaxyPosition", this.GalaxyPosition);
    }
}

/// <summary>
/// Summary of past encounters at a node: the turn and how many encounters were counted.
/// </summary>
public class PastEncounter : Cyrotor.Serialization.ISerializable
{
    public PastEncounter(int turn)
    {
        this.Turn = turn;
        this.EncountersCount = 1;
    }

    /// <summary>
    /// Turn and EncountersCount stay 0 until SerializeAttributes fills them in.
    /// </summary>
    public PastEncounter()
    {
    }

    /// <summary>
    /// Produces a record with the same turn and a count one higher. For example, a source with
    /// count 2 yields 3.
    /// </summary>
    public PastEncounter(PastEncounter source)
    {
        this.Turn = source.Turn;
        this.EncountersCount = source.EncountersCount + 1;
    }

    public int Turn { get; private set; }

    public int EncountersCount { get; set; }

    public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        this.Turn = serializer.SerializeAttribute<int>("Turn", this.Turn);
        // The saved key is EncounterCount, not the property name, and changing it would stop
        // existing data from loading into this property.
        this.EncountersCount = serializer.SerializeAttribute<int>("EncounterCount", this.EncountersCount);
    }

    public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
    }
}
