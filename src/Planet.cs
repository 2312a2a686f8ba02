/*
 * Models one planet in a star system as a simulation object and keeps its own state in step with
 * the optional colonized planet and ghost colonized planet that mirror it. Anomalies, curiosities,
 * resource deposits and remains are held in private lists. Each add or remove pushes descriptors,
 * property counts or child links onto the planet, onto whichever colonized planets exist and onto
 * the owning StarSystemNode, then raises a collection event. Colonization checks share one
 * PrerequisiteContext: GetColonizationConstructible primes it for an empire, and
 * IsEmpireAbleToColonize reuses it right after. After deserialization, Load must run with the
 * owning node before the planet is used, because it rebinds children, registers entities and
 * rebuilds the colonization constructible list.
 */
#define ENABLE_DIAGNOSTICS

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;




/// <summary>
/// Version 5 is the newest save layout; SerializeAttributes and SerializeElements gate the Name,
/// UniquePlanetName, UserDefinedName and Remains fields on versions 2 to 5.
/// </summary>
[SerializationVersion(5)]
public class Planet : SimulationObjectWrapper, IAnomalyHolder, IConstructibleContext, ICuriosityController, ISerializable, IGameEntityWithPosition, IGalaxyEntityMappingOverride, ILocalizedNameProvider, IGameEntity, ICostResolutionContext, IGameEntityWithGalaxyPosition, INodePositionProvider
{
    #region Constructors

    /// <summary>
    /// Runs the protected constructor first, so the service reference and the read-only anomaly
    /// view exist before the simulation object is built.
    /// </summary>
    public Planet(GameEntityGUID guid, StaticString name, StarSystemNode starSystem, int orbit)
        : this()
    {
        this.GUID = guid;
        this.StarSystemNode = starSystem;
        this.Name = name;
        this.Orbit = orbit;

        IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>();
        Game.AssertNotNull(simulationDescriptorDatabase);

        // A fresh planet must not already own a simulation object. The new one takes the planet
        // name, and every planet starts from the ClassPlanet descriptor.
        Game.Assert(base.SimulationObject == null);
        base.SimulationObject = new SimulationObject(name);

        SimulationDescriptor classPlanetSimulationDescriptor;
        // A missing ClassPlanet descriptor throws, so construction fails outright instead of
        // leaving a planet with no base simulation data.
        if (!simulationDescriptorDatabase.TryGetValue("ClassPlanet", out classPlanetSimulationDescriptor))
        {
            throw new Cyrotor.Diagnostics.Exception("Can't retrieve the descriptor ClassPlanet from simulation descriptor database.");
        }

        base.SimulationObject.AddDescriptor(classPlanetSimulationDescriptor);
        // Refreshes once so properties derived from ClassPlanet can be read straight after
        // construction.
        base.Refresh(false);

        this.EmpireWhoRestoredIndex = -1;
    }

    /// <summary>
    /// Also used on its own, without the public constructor. On that path the simulation object,
    /// GUID and node stay unset until they are assigned elsewhere or Load runs.
    /// </summary>
    protected Planet()
    {
        this.playerControllerRepository = Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
        Game.Assert((this.playerControllerRepository != null) && this.playerControllerRepository.IsAlive);
        
        // Wraps the list that exists at construction time. The wrapper is built once here and
        // never rebuilt.
        this.cachedReadOnlyAnomalies = new ReadOnlyCollection<Anomaly>(this.anomalies);
        // -1 means no empire has restored this planet.
        this.EmpireWhoRestoredIndex = -1;
    }
    #endregion

    #region Deplete
    /// <summary>
    /// Only looks for the DepletedPlanetTag tag on the planet's own simulation object, not on the
    /// colonized planet.
    /// </summary>
    public bool IsPartiallyOrFullyDepleted()
    {
        return SimulationObject.Tags.Contains(DepletedPlanetTag);
    }
    
    /// <summary>
    /// Despite the name, the result is the share of depletion capacity still left, capped at 100.
    /// For example, max 50 and 10 points used gives (1 - 10/50) * 100 = 80.
    /// </summary>
    public float GetDepletionPercentage()
    {
        SimulationProperty depletionPoint       = SimulationObject.GetProperty(SimulationProperties.Planet.PlanetDepletionPoints);
        SimulationProperty depletionMaxProperty = SimulationObject.GetProperty(SimulationProperties.Planet.PlanetDepletionMax);

        // A zero maximum counts as untouched (100) and also avoids dividing by zero below.
        if (depletionMaxProperty.Value == 0.0f)
        {
            return 100.0f;
        }

        return Math.Min(((1.0f - (depletionPoint.Value / depletionMaxProperty.Value)) * 100.0f), 100.0f);
    }

    public bool IsDepletionInProgress()
    {
        // Once the planet is colonized, the per-turn rate is read from the colonized planet,
        // because depletion runs there. Rates within float.Epsilon of zero count as stopped.
        if (this.ColonizedPlanet != null)
        {
            return Math.Abs(ColonizedPlanet.SimulationObject.GetPropertyValue(SimulationProperties.Planet.PlanetDepletionPerTurn)) > float.Epsilon;
        }

        return Math.Abs(base.SimulationObject.GetPropertyValue(SimulationProperties.Planet.PlanetDepletionPerTurn)) > float.Epsilon;
    }

    /// <summary>
    /// Max and points come from this planet, while the rate comes from GetDepletionPerTurn, which
    /// prefers the colonized planet. The result is rounded up to whole turns.
    /// </summary>
    public int GetDepletionRemainingTurns()
    {
        float depletionMax   = GetPropertyValue(SimulationProperties.Planet.PlanetDepletionMax);
        float depletionPoint = GetPropertyValue(SimulationProperties.Planet.PlanetDepletionPoints);

        float depletionPerTurn = GetDepletionPerTurn();

        // A zero rate never finishes, so int.MaxValue stands in for "no end".
        if (Math.Abs(depletionPerTurn) <= float.Epsilon)
        {
            return int.MaxValue;
        }

        // With a positive rate, points rise toward the max. For example, max 50, points 10, rate 3
        // gives ceil(40 / 3) = 14 turns.
        if (depletionPerTurn > 0)
        {
            float depletionLeft = depletionMax - depletionPoint;
            return (int)Math.Ceiling(depletionLeft / depletionPerTurn);
        }

        // With a negative rate, points fall toward zero. For example, points 10, rate -4 gives
        // ceil(-10 / -4) = ceil(2.5) = 3 turns.
        float inverted = -depletionPoint;
        return (int)Math.Ceiling(inverted / depletionPerTurn);
    }

    public float GetDepletionPerTurn()
    {
        if (this.ColonizedPlanet != null)
        {
            return ColonizedPlanet.GetPropertyValue(SimulationProperties.Planet.PlanetDepletionPerTurn);
        }

        return GetPropertyValue(SimulationProperties.Planet.PlanetDepletionPerTurn);
    }

    /// <summary>
    /// Works from GetDepletionPercentage, where 100 means nothing is used. At 100 or more the state
    /// is NotDepleted, near 0 it is FullyDepleted, and between those DepletionBonusTag separates
    /// PartiallyDepleted from AlmostDepleted.
    /// </summary>
    public DepletionState GetDepletionState()
    {
        if (GetDepletionPercentage() >= 100.0f)
        {
            return DepletionState.NotDepleted;
        }

        if (GetDepletionPercentage() <= float.Epsilon)
        {
            return DepletionState.FullyDepleted;
        }

        if (SimulationObject.Tags.Contains(DepletionBonusTag))
        {
            return DepletionState.PartiallyDepleted;
        }

        return DepletionState.AlmostDepleted;
    }

    public enum DepletionState
    {
        NotDepleted = 0,
        PartiallyDepleted,
        AlmostDepleted,
        FullyDepleted
    }
    #endregion
    #region Anomalies
    /// <summary>
    /// Raised by AddAnomaly and RemoveAnomaly after the lists, descriptors and star-system
    /// encounter data are updated. The element is the anomaly that was added or removed.
    /// </summary>
    public event CollectionChangeEventHandler AnomaliesCollectionChanged;

    public ReadOnlyCollection<Anomaly> Anomalies
    {
        get
        {
            return this.cachedReadOnlyAnomalies;
        }
    }

    /// <summary>
    /// Returns the first anomaly whose definition name matches, or null when none does.
    /// </summary>
    public Anomaly GetAnomalyByName(StaticString anomalyName)
    {
        for (int i = 0; i < this.anomalies.Count; i++)
        {
            Anomaly anomaly = this.anomalies[i];
            if (anomaly.AnomalyDefinition.Name == anomalyName)
            {
                return anomaly;
            }
        }

        return null;
    }

    /// <summary>
    /// Order: store the anomaly, apply its descriptors to this planet, then to the colonized and
    /// ghost planets (refreshing each), register its encounter data on the star system, refresh
    /// this planet, and finally notify listeners.
    /// </summary>
    public void AddAnomaly(Anomaly anomaly)
    {
        this.anomalies.Add(anomaly);

        anomaly.AnomalyDefinition.ApplyDescriptors(this);

        var colonizedPlanet = this.ColonizedPlanet;
        if (colonizedPlanet != null)
        {
            anomaly.AnomalyDefinition.ApplyDescriptors(colonizedPlanet);
            colonizedPlanet.Refresh();
        }

        colonizedPlanet = this.GhostColonizedPlanet;
        if (colonizedPlanet != null)
        {
            anomaly.AnomalyDefinition.ApplyDescriptors(colonizedPlanet);
            colonizedPlanet.Refresh();
        }

        // Encounter entities and global effects live on the StarSystemNode, so the anomaly affects
        // encounters in the whole system and not just this planet.
        foreach (var entityDefinition in anomaly.GetEncounterEntities())
        {
            StarSystemNode.AddEncounterEntityDefinition(entityDefinition);
        }

        foreach (var descriptor in anomaly.GetEncounterGlobalEffectDescriptors())
        {
            StarSystemNode.AddEncounterGlobalEffectDescriptor(descriptor);
        }

        base.Refresh();
        this.OnAnomaliesCollectionChanged(CollectionChangeAction.Add, anomaly);
    }

    /// <summary>
    /// Removes only the first anomaly with this name. The break is needed because the recursive
    /// removal shrinks the list being indexed.
    /// </summary>
    public void RemoveAnomaly(StaticString anomalyName)
    {
        for (int i = 0; i < this.anomalies.Count; i++)
        {
            if (this.anomalies[i].AnomalyName == anomalyName)
            {
                this.RemoveAnomaly(this.anomalies[i]);
                break;
            }
        }
    }

    /// <summary>
    /// Mirrors AddAnomaly step for step: descriptors come off this planet and both colonized
    /// planets, and encounter data comes off the star system, before listeners are told.
    /// </summary>
    public void RemoveAnomaly(Anomaly anomaly)
    {
        anomaly.AnomalyDefinition.RemoveDescriptors(this);
        this.anomalies.Remove(anomaly);

        var colonizedPlanet = this.ColonizedPlanet;
        if (colonizedPlanet != null)
        {
            anomaly.AnomalyDefinition.RemoveDescriptors(colonizedPlanet);
        }

        colonizedPlanet = this.GhostColonizedPlanet;
        if (colonizedPlanet != null)
        {
            anomaly.AnomalyDefinition.RemoveDescriptors(colonizedPlanet);
        }

        foreach (var entityDefinition in anomaly.GetEncounterEntities())
        {
            StarSystemNode.RemoveEncounterEntityDefinition(entityDefinition);
        }

        foreach (var descriptor in anomaly.GetEncounterGlobalEffectDescriptors())
        {
            StarSystemNode.RemoveEncounterGlobalEffectDescriptor(descriptor);
        }

        this.OnAnomaliesCollectionChanged(CollectionChangeAction.Remove, anomaly);
    }

    /// <summary>
    /// Listeners see a Remove event for the old anomaly followed by an Add event for a new instance
    /// built from the new definition.
    /// </summary>
    public void ReplaceAnomaly(Anomaly oldAnomaly, AnomalyDefinition newAnomalyDefinition)
    {
        this.RemoveAnomaly(oldAnomaly);
        this.AddAnomaly(new Anomaly(newAnomalyDefinition));
    }

    public bool HasAnomaliesOfQuality(AnomalyDefinition.AnomalyQuality quality)
    {
        for (int i = 0; i < this.anomalies.Count; i++)
        {
            if (this.anomalies[i].AnomalyDefinition.Quality == quality)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// An anomaly counts as reducible when its quality is Benign, Mixed or Moon. Any other quality
    /// returns false.
    /// </summary>
    public bool HasAnyReduceableAnomaly()
    {
        for (int i = 0; i < this.anomalies.Count; i++)
        {
            if (this.anomalies[i].AnomalyDefinition.Quality == AnomalyDefinition.AnomalyQuality.Benign ||
                this.anomalies[i].AnomalyDefinition.Quality == AnomalyDefinition.AnomalyQuality.Mixed ||
                this.anomalies[i].AnomalyDefinition.Quality == AnomalyDefinition.AnomalyQuality.Moon)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Copies nothing; the event is raised only when at least one handler is attached.
    /// </summary>
    private void OnAnomaliesCollectionChanged(CollectionChangeAction action, Anomaly anomaly)
    {
        if (this.AnomaliesCollectionChanged != null)
        {
            this.AnomaliesCollectionChanged(this, new CollectionChangeEventArgs(action, anomaly));
        }
    }

    /// <summary>
    /// Cost resolution needs an owner, so an uncolonized planet reports no empire. The ghost
    /// colonized planet is not consulted.
    /// </summary>
    Empire ICostResolutionContext.Empire
    {
        get
        {
            return this.ColonizedPlanet != null ? this.ColonizedPlanet.Empire : null;
        }
    }

    /// <summary>
    /// Resources are drawn from the colonized star system's stock, and there is none until the
    /// planet is colonized.
    /// </summary>
    IGameEntity ICostResolutionContext.StockLocation
    {
        get
        {
            return this.ColonizedPlanet != null ? this.ColonizedPlanet.ColonizedStarSystem : null;
        }
    }

    SimulationObject ICostResolutionContext.StockLocationSimulationObject
    {
        get
        {
            return this.ColonizedPlanet != null ? this.ColonizedPlanet.ColonizedStarSystem : null;
        }
    }

    /// <summary>
    /// Exposes the single anomaly-reduction category, so constructibles resolved against this
    /// planet are limited to that category.
    /// </summary>
    StaticString[] IConstructibleContext.ConstructibleCategories
    {
        get
        {
            return ConstructibleCategories;
        }
    }





    #endregion

    #region cAuRiOsItIeS
    /// <summary>
    /// Raised by both AddCuriosity overloads and by RemoveCuriosity. The Add event fires before the
    /// difficulty count property is updated.
    /// </summary>
    public event EventHandler<CollectionChangeEventArgs> CuriosityCollectionChanged;

    public int CuriosityCount
    {
        get
        {
            return this.curiosities.Count;
        }
    }

    /// <summary>
    /// Built on first read over the list held at that moment.
    /// </summary>
    public ReadOnlyCollection<Curiosity> Curiosities
    {
        get
        {
            return this.cachedCuriosities ?? (this.cachedCuriosities = this.curiosities.AsReadOnly());
        }
    }

    public int GetCuriosityCount()
    {
        return this.curiosities.Count;
    }

    /// <summary>
    /// FindAll builds a temporary list just to count the curiosities the given empire can see.
    /// </summary>
    public int GetVisibleCuriosityCount(Empire watchingEmpire)
    {
        return this.curiosities.FindAll(delegate(Curiosity curiosity)
        {
            return curiosity.CanBeSeen(watchingEmpire);
        }).Count;
    }

    /// <summary>
    /// Counts only curiosities the given empire may search, which can be fewer than the visible
    /// ones.
    /// </summary>
    public int GetSearchableCuriosityCount(Empire watchingEmpire)
    {
        return this.curiosities.FindAll(delegate(Curiosity curiosity)
        {
            return curiosity.CanBeSearched(watchingEmpire);
        }).Count;
    }

    /// <summary>
    /// Used to create a new curiosity and add it to our controller's list.
    /// </summary>
    public Curiosity AddCuriosity(GameEntityGUID guid, CuriosityDefinition curiosityDefinition, int empireCount, CuriosityEffect effect = null)
    {
        // Requires a definition and a valid GUID. The overload chosen depends only on whether an
        // explicit effect was passed.
        Game.AssertNotNull(curiosityDefinition);
        Game.Assert(guid.IsValid);

        Curiosity curiosity;
        if (effect == null)
        {
            curiosity = new Curiosity(guid, curiosityDefinition, empireCount);
        }
        else
        {
            curiosity = new Curiosity(guid, curiosityDefinition, empireCount, effect);
        }

        this.AddCuriosity(curiosity);
        return curiosity;
    }

    /// <summary>
    /// Used to reattach a previously existing curiosity to this controller.
    /// </summary>
    public void AddCuriosity(Curiosity curiosity)
    {
        // Load binds the curiosity to this planet before it is listed and announced, so listeners
        // get a curiosity that is already attached.
        curiosity.Load(this);
        this.curiosities.Add(curiosity);
        OnCuriosityCollectionChanged(curiosity, CollectionChangeAction.Add);

        // Update simulation
        string key = string.Format(SimulationProperties.Planet.CuriosityCountFormat, curiosity.CuriosityDefinition.Difficulty);

        // The value read from this planet is the one written to all three objects. If the planet
        // holds 2, then this planet, the colonized planet and the ghost planet all get base value
        // 3, so their counters stay identical.
        float curiosityCount = this.GetPropertyValue(key);
        this.SetPropertyBaseValue(key, curiosityCount + 1.0f);
        this.Refresh();

        ColonizedPlanet colonizedPlanet = this.ColonizedPlanet;
        if (colonizedPlanet != null)
        {
            colonizedPlanet.SetPropertyBaseValue(key, curiosityCount + 1.0f);
            colonizedPlanet.Refresh();
        }

        colonizedPlanet = this.GhostColonizedPlanet;
        if (colonizedPlanet != null)
        {
            colonizedPlanet.SetPropertyBaseValue(key, curiosityCount + 1.0f);
            colonizedPlanet.Refresh();
        }

        // Registration makes the curiosity findable by GUID through the entity repository.
        // RemoveCuriosity undoes it.
        IGameEntityRepositoryService entityManager = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(entityManager);
        entityManager.Register(curiosity);
    }

    /// <summary>
    /// Pass release as false to detach and unregister the curiosity while leaving its object
    /// unreleased for the caller.
    /// </summary>
    public void RemoveCuriosity(Curiosity curiosity, bool release = true)
    {
        Game.AssertNotNull(curiosity);

        // Decrements the same per-difficulty counter that AddCuriosity raised. The planet's
        // current value minus one is copied to the colonized and ghost planets.
        string key = string.Format(SimulationProperties.Planet.CuriosityCountFormat, curiosity.CuriosityDefinition.Difficulty);
        float curiosityCount = this.GetPropertyValue(key);
        this.SetPropertyBaseValue(key, curiosityCount - 1.0f);
        this.Refresh();

        ColonizedPlanet colonizedPlanet = this.ColonizedPlanet;
        if (colonizedPlanet != null)
        {
            colonizedPlanet.SetPropertyBaseValue(key, curiosityCount - 1.0f);
            colonizedPlanet.Refresh();
        }

        colonizedPlanet = this.GhostColonizedPlanet;
        if (colonizedPlanet != null)
        {
            colonizedPlanet.SetPropertyBaseValue(key, curiosityCount - 1.0f);
            colonizedPlanet.Refresh();
        }

        this.curiosities.Remove(curiosity);
        this.OnCuriosityCollectionChanged(curiosity, CollectionChangeAction.Remove);
        // Detaches only after the list and the event are updated, so listeners still see a
        // curiosity bound to this planet.
        curiosity.DetachFromController(false);

        IGameEntityRepositoryService entityManager = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(entityManager);
        entityManager.Unregister(curiosity);

        if (release)
        {
            curiosity.Release();
        }
    }

    public StarSystemNode GetNode()
    {
        return StarSystemNode;
    }

    /// <summary>
    /// Curiosity effects are evaluated against the planet and, once it is colonized, the colonized
    /// planet. The ghost colonized planet is not yielded.
    /// </summary>
    IEnumerable<SimulationObject> ICuriosityController.GetContexts()
    {
        yield return SimulationObject;

        if (ColonizedPlanet != null)
        {
            yield return ColonizedPlanet.SimulationObject;
        }

        yield break;
    }

    private void OnCuriosityCollectionChanged(Curiosity curiosity, CollectionChangeAction action)
    {
        if (this.CuriosityCollectionChanged != null)
        {
            CuriosityCollectionChanged(this, new CollectionChangeEventArgs(action, curiosity));
        }
    }
    #endregion

    #region Serialization
    /// <summary>
    /// The base class serializes first. The same calls both read and write: each returns the loaded
    /// value in read mode and the current value in write mode.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);

        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
        this.Orbit = serializer.SerializeAttribute<int>("Orbit", this.Orbit);
        
        uint version = versionProvider.GetVersionNumber();

        // Saves older than version 2 have no Name attribute, so Name keeps whatever the planet had
        // before reading.
        if (version >= 2)
        {
            this.Name = serializer.SerializeAttribute<string>("Name", this.Name);
        }

        if (version >= 3)
        {
            // Null is written as an empty StaticString, so the attribute always has a value. Older
            // saves (below version 3) leave the unique name unset.
            this.UniquePlanetName = serializer.SerializeAttribute<StaticString>("UniquePlanetName", this.UniquePlanetName ?? StaticString.Empty);
        }
        
        if (version >= 4)
        {
            // UserDefinedName appears in version 4 and is written as an empty string when null.
            this.UserDefinedName = serializer.SerializeAttribute<string>("UserDefinedName", this.UserDefinedName ?? string.Empty);
        }

        // Not version-gated, so every save version carries the restoring empire index.
        this.EmpireWhoRestoredIndex = serializer.SerializeAttribute<int>("EmpireWhoRestoredIndex", this.EmpireWhoRestoredIndex);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        
        // Skip unused old moons.
        serializer.Skip("Moons");
        
        // On read, each of these three lists is replaced by a newly deserialized list.
        this.resourceDeposits = serializer.SerializeElement<ResourceDeposit>("ResourceDeposits", this.resourceDeposits, "Deposit");
        this.anomalies = serializer.SerializeElement<Anomaly>("Anomalies", this.anomalies, "Anomaly");
        this.curiosities = serializer.SerializeElement<Curiosity>("Curiosities", this.curiosities, "Curiosity");
        
        serializer.Skip("EmpireWhoColonizes");

        // Only when reading, loaded deposits become simulation children again. Load later adds
        // only those whose parent is still null, which avoids a second attach.
        if (serializer.Mode == Serializer.SerializationMode.Read)
        {
            for (int i = 0; i < this.resourceDeposits.Count; i++)
            {
                base.AddChild(this.resourceDeposits[i]);
            }
        }
        
        uint version = versionProvider.GetVersionNumber();
        if (version >= 5)
        {
            // Remains were added in version 5; older saves keep the empty list from the field
            // initializer.
            this.remains = serializer.SerializeElement<Remains>("Remains", this.remains);
        }
    }
    #endregion

    #region Population
    /// <summary>
    /// The stored population is a float; the three counts below round it with Mathf.RoundToInt.
    /// </summary>
    public int PopulationCount
    {
        get
        {
            return Mathf.RoundToInt(GetPropertyValue(SimulationProperties.Planet.Population));
        }
    }

    public int MaxPopulation
    {
        get
        {
            return Mathf.RoundToInt(GetPropertyValue(SimulationProperties.Planet.MaximumPopulation));
        }
    }

    public int BaseMaxPopulation
    {
        get
        {
            return Mathf.RoundToInt(GetPropertyValue(SimulationProperties.Planet.BaseMaximumPopulation));
        }
    }
    #endregion

    #region Properties Held
    public GameEntityGUID GUID { get; private set; }

    public int Orbit { get; set; }

    public StarSystemNode StarSystemNode { get; private set; }

    /// <summary>
    /// Planets without a node report GalaxyPosition.Zero instead of throwing.
    /// </summary>
    public GalaxyPosition GalaxyPosition
    {
        get
        {
            if (this.StarSystemNode != null)
            {
                return this.StarSystemNode.GalaxyPosition;
            }

            return GalaxyPosition.Zero;
        }
    }

    /// <summary>
    /// Without a node, NodePosition.Invalid signals that there is no position.
    /// </summary>
    public NodePosition NodePosition
    {
        get
        {
            if (this.StarSystemNode != null)
            {
                return this.StarSystemNode.NodePosition;
            }

            return NodePosition.Invalid;
        }
    }

    /// <summary>
    /// Created on first access over the list held at that moment.
    /// </summary>
    public ReadOnlyCollection<ResourceDeposit> ResourceDeposits
    {
        get
        {
            if (this.resourceDepositsReadOnly == null)
            {
                this.resourceDepositsReadOnly = new ReadOnlyCollection<ResourceDeposit>(this.resourceDeposits);
            }

            return this.resourceDepositsReadOnly;
        }
    }

    public ReadOnlyCollection<Remains> Remains
    {
        get
        {
            if (this.remainsReadOnly == null)
            {
                this.remainsReadOnly = new ReadOnlyCollection<Remains>(this.remains);
            }

            return this.remainsReadOnly;
        }
    }

    /// <summary>
    /// Prefers the real colonized planet over the ghost one. Returns null only when neither exists.
    /// </summary>
    public ColonizedPlanet MainColonizedPlanet
    {
        get
        {
            if (this.ColonizedPlanet != null)
            {
                return this.ColonizedPlanet;
            }

            if (this.GhostColonizedPlanet != null)
            {
                return this.GhostColonizedPlanet;
            }

            return null;
        }
    }

    public ColonizedPlanet ColonizedPlanet
    {
        get
        {
            return this.colonizedPlanet;
        }

        // Assigning the same instance is a no-op and raises no event. Otherwise listeners receive
        // both the previous and the new value.
        private set
        {
            if (this.colonizedPlanet == value)
            {
                return;
            }

            ColonizedPlanet oldValue = this.colonizedPlanet;
            this.colonizedPlanet = value;

            if (this.OnColonizedPlanetChanged != null)
            {
                this.OnColonizedPlanetChanged(this, new ColonizedPlanetChangedArgs(oldValue, value));
            }
        }
    }

    public ColonizedPlanet GhostColonizedPlanet
    {
        get
        {
            return this.ghostColonizedPlanet;
        }

        // Same rules as the ColonizedPlanet setter, but raises OnGhostColonizedPlanetChanged.
        private set
        {
            if (this.ghostColonizedPlanet == value)
            {
                return;
            }

            ColonizedPlanet oldValue = this.ghostColonizedPlanet;
            this.ghostColonizedPlanet = value;

            if (this.OnGhostColonizedPlanetChanged != null)
            {
                this.OnGhostColonizedPlanetChanged(this, new ColonizedPlanetChangedArgs(oldValue, value));
            }
        }
    }

    /// <summary>
    /// Only the real colonized planet counts. A ghost colonized planet alone leaves this false.
    /// </summary>
    public bool IsColonized
    {
        get { return this.ColonizedPlanet != null; }
    }

    public string Name { get; set; }

    /// <summary>
    /// Unique planets use their GUI title and ignore any user-defined name. If no GUI element
    /// exists for the unique name, an empty string is returned.
    /// </summary>
    public string LocalizedName
    {
        get
        {
            if (this.IsUnique)
            {
                var guiElement = Gui.GetGuiElement(this.UniquePlanetName);
                if (guiElement != null)
                {
                    return Gui.Localize(guiElement.Title);
                }
            }
            else
            {
                // A player-chosen name wins over the generated one for planets that are not
                // unique.
                if (!string.IsNullOrEmpty(this.UserDefinedName))
                {
                    return this.UserDefinedName;
                }

                // Builds "<system name> <orbit label>". For orbit 2 the label is the localization
                // of the key "%PlanetNb2".
                return string.Format("{0} {1}", this.StarSystemNode.LocalizedName,
                        Gui.Localize(string.Format("%PlanetNb{0}", Orbit)));
            }

            return string.Empty;
        }
    }

    public StaticString UniquePlanetName { get; private set; }

    public string UserDefinedName { get; set; }

    public bool IsUnique
    {
        get { return !StaticString.IsNullOrEmpty(this.UniquePlanetName); }
    }

    /// <summary>
    /// One planet per system is picked by node index modulo planet count. For example, node index 7
    /// with 3 planets gives 7 % 3 = 1, so the planet at orbit 1 holds the lair.
    /// </summary>
    public bool IsPirateLairHolder
    {
        get
        {
            int orbit = this.StarSystemNode.NodePosition.NodeIndex % this.StarSystemNode.Planets.Count;
            return Orbit == orbit;
        }
    }

    /// <summary>
    /// Checks the simulation object first, so a planet with none reports not destroyed. Any
    /// property value of 1 or more counts as destroyed.
    /// </summary>
    public bool IsDestroyed
    {
        get
        {
            return base.SimulationObject != null && GetPropertyValue(SimulationProperties.Planet.PlanetIsDestroyed) >= 1.0f;
        }
    }

    public bool CannotBeDestroyed
    {
        get
        {
            return base.SimulationObject.Tags.Contains("CannotBeDestroyed");
        }
    }



    public int EmpireWhoRestoredIndex { get; set; }


    /// <summary>
    /// These three values read the descriptor name currently applied for each descriptor type, so
    /// terraforming or destruction descriptors change them.
    /// </summary>
    public StaticString Type
    {
        get { return SimulationObject.GetDescriptorNameFromType("PlanetType"); }
    }

    public StaticString Size
    {
        get { return SimulationObject.GetDescriptorNameFromType("PlanetSize"); }
    }

    public StaticString GameplayType
    {
        get { return SimulationObject.GetDescriptorNameFromType("PlanetGameplayType"); }
    }


    public MiningProbe MiningProbe { get; private set; }

    public TerraformPlanetEmpireLocalAction TerraformationInProgress { get; set; }

    public ReduceAnomalyEmpireLocalAction AnomalyReductionInProgress { get; set; }
    #endregion

    #region Events
    public event EventHandler<ColonizedPlanetChangedArgs> OnColonizedPlanetChanged;

    public event EventHandler<ColonizedPlanetChangedArgs> OnGhostColonizedPlanetChanged;

    public event EventHandler<PlanetTerraformationEventArgs> OnTerraformed;

    public event EventHandler OnPlanetConstructionStatusChanged;

    public event EventHandler OnPlanetDestroyed;

    public event EventHandler OnPlanetDecolonized;

    public event EventHandler OnMiningProbeChanged;

    public event EventHandler<CollectionChangeEventArgs> RemainsCollectionChanged;
    #endregion

    #region Methods

    /// <summary>
    /// Every descriptor reaches the base class. A descriptor of the UniquePlanet type also becomes
    /// the unique planet name; when a second one arrives it is logged and overrides the first.
    /// </summary>
    public override void AddDescriptor(SimulationDescriptor descriptor, bool silent = false)
    {
        base.AddDescriptor(descriptor, silent);
        if (descriptor.Type == UniquePlanetDescriptorType)
        {
            if (this.IsUnique)
            {
                Data.LogWarning("The planet {0}.{1} was already tagged as unique by the descriptor {2}. Overriden by {3}",
                                    StarSystemNode.LocalizedName, Gui.Localize(string.Format("%PlanetNb{0}", this.Orbit)), this.UniquePlanetName, descriptor.Name);
            }
            this.UniquePlanetName = descriptor.Name;
        }
    }

    /// <summary>
    /// Rebinds the planet to its node after loading. Curiosities and remains are reloaded and
    /// registered only if the repository does not already know their GUID, which prevents double
    /// registration.
    /// </summary>
    public void Load(StarSystemNode starSystemNode)
    {
        this.StarSystemNode = starSystemNode;

        IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(service);

        for (int index = 0; index < this.curiosities.Count; index++)
        {
            Curiosity curiosity = this.curiosities[index];
            curiosity.Load(this);

            if (service.Contains(curiosity.GUID) == false)
            {
                service.Register(curiosity);
            }
        }

        // Makes deposit names and indices unique by comparing each deposit with every later one.
        // For example, three "Iron" deposits become Iron, IronBIS and IronBIS after the first
        // pass, then the second pass turns the third into IronBISBIS.
        for (int outerIndex = 0; outerIndex < this.resourceDeposits.Count; outerIndex++)
        {
            StaticString resourceName = this.resourceDeposits[outerIndex].Name;
            int resourceIndex = this.resourceDeposits[outerIndex].Index;

            for (int innerIndex = outerIndex + 1; innerIndex < this.resourceDeposits.Count; innerIndex++)
            {
                if (resourceName == this.resourceDeposits[innerIndex].Name)
                {
                    Game.LogWarning("Found deposits with the same name on '{0}'. Renaming.", this);
                    this.resourceDeposits[innerIndex].Rename(resourceName + "BIS");
                }

                // Index clashes also cascade forward. Indices 0, 0, 1 become 0, 1, 1 and then 0,
                // 1, 2, because the bumped deposit is compared again when the outer loop reaches
                // it.
                if (resourceIndex == this.resourceDeposits[innerIndex].Index)
                {
                    Game.LogWarning("Found deposits with the same index on '{0}'. Changing.", this);
                    this.resourceDeposits[innerIndex].Index++;
                }
            }
        }

        // All ownership descriptors are stripped and then re-added once per deposit below, so the
        // planet carries exactly one per current deposit.
        this.RemoveDescriptorByType(ResourceDepositDefinition.OwnershipDescriptorType);

        for (int i = 0; i < this.resourceDeposits.Count; i++)
        {
            this.resourceDeposits[i].Load(this);
            // Deposits already attached while reading the save are not added as children a second
            // time.
            if (this.resourceDeposits[i].SimulationObject.Parent == null)
            {
                base.AddChild(this.resourceDeposits[i]);
            }

            SimulationDescriptor descriptor = this.resourceDeposits[i].Definition.DepositOwnershipDescriptor;
            this.AddDescriptor(descriptor);
        }

        for (int i = 0; i < this.remains.Count; i++)
        {
            Remains curiosity = this.remains[i];
            curiosity.Load(this);

            if (service.Contains(curiosity.GUID) == false)
            {
                service.Register(curiosity);
            }
        }

        // Must follow the descriptor rebuild, because the constructible list is filtered by Type,
        // which comes from the descriptors.
        RefreshColonizationConstructibles();

        this.Refresh();
    }

    /// <summary>
    /// Tears down owned content. Curiosities, deposits and remains are released (deposits are also
    /// disposed) and their lists cleared. The colonized planet field is cleared directly, bypassing
    /// the setter, so no change event fires.
    /// </summary>
    public void Release()
    {
        this.colonizationConstructibles.Clear();
        for (int index = 0; index < this.curiosities.Count; index++)
        {
            Curiosity curiosity = this.curiosities[index];
            curiosity.Release();
        }
        this.curiosities.Clear();

        this.colonizedPlanet = null;
        this.playerControllerRepository = null;

        for (int i = 0; i < this.resourceDeposits.Count; i++)
        {
            this.resourceDeposits[i].Release();
            this.resourceDeposits[i].Dispose();
        }
        this.resourceDeposits.Clear();

        for (int i = 0; i < this.remains.Count; i++)
        {
            this.remains[i].Release();
        }
        this.remains.Clear();

        // Anomalies are only dropped from the list. Their descriptors are not removed here, unlike
        // in RemoveAnomaly.
        this.anomalies.Clear();

        // Resets the shared prerequisite scratch context so it keeps no empire simulation object.
        this.prerequisiteContext.SimulationObject = null;
        this.prerequisiteContext.InterpreterContext.Clear();
    }

    /// <summary>
    /// A planet already colonized cannot switch straight to a different colonized planet; the
    /// switch is logged and refused. Passing null clears it, and passing the same instance is
    /// accepted.
    /// </summary>
    public void SetColonizedPlanet(ColonizedPlanet colonizedPlanet)
    {
        if (this.ColonizedPlanet != null && colonizedPlanet != null && this.ColonizedPlanet != colonizedPlanet)
        {
            Game.LogError("Planet#{0} is colonized by {1} (#{3}), and cannot be colonized by {2} (#{4})",
                GUID, ColonizedPlanet.Empire, colonizedPlanet.Empire, ColonizedPlanet.GUID, colonizedPlanet.GUID);
            return;
        }

        this.ColonizedPlanet = colonizedPlanet;
    }

    /// <summary>
    /// Same guard as SetColonizedPlanet, applied to the ghost colonized planet.
    /// </summary>
    public void SetGhostColonizedPlanet(ColonizedPlanet colonizedPlanet)
    {
        if (this.GhostColonizedPlanet != null && colonizedPlanet != null && this.GhostColonizedPlanet != colonizedPlanet)
        {
            Game.LogError("Planet#{0} is colonized by {1} (#{3}), and cannot be colonized by {2} (#{4})",
                GUID, GhostColonizedPlanet.Empire, colonizedPlanet.Empire, GhostColonizedPlanet.GUID, colonizedPlanet.GUID);
            return;
        }

        this.GhostColonizedPlanet = colonizedPlanet;
    }

    /// <summary>
    /// OnMiningProbeChanged always fires, with null event arguments. The node's collection notice
    /// depends on the transition: Refresh when one probe replaces another, Add when one appears,
    /// and Remove (carrying the old probe) when it goes away.
    /// </summary>
    public void SetMiningProbe(MiningProbe miningProbe)
    {
        MiningProbe oldValue = this.MiningProbe;
        this.MiningProbe = miningProbe;

        if (this.OnMiningProbeChanged != null)
        {
            this.OnMiningProbeChanged(this, null);
        }

        if (this.StarSystemNode != null)
        {
            if (oldValue != null && miningProbe != null)
            {
                this.StarSystemNode.NotifyMiningProbesCollectionChanged(CollectionChangeAction.Refresh, miningProbe);
            }
            else if (oldValue == null && miningProbe != null)
            {
                this.StarSystemNode.NotifyMiningProbesCollectionChanged(CollectionChangeAction.Add, miningProbe);
            }
            else if (oldValue != null && miningProbe == null)
            {
                this.StarSystemNode.NotifyMiningProbesCollectionChanged(CollectionChangeAction.Remove, oldValue);
            }
        }
    }

    /// <summary>
    /// Points the shared prerequisite context at the empire, then returns the first constructible
    /// matching this planet type whose Faction-flagged prerequisites pass. Null means none fits.
    /// </summary>
    public PlanetColonizationConstructibleElement GetColonizationConstructible(Empire empire, List<FailureInfo> failureInfos = null)
    {
        this.prerequisiteContext.SimulationObject = empire.SimulationObject;
        this.prerequisiteContext.InterpreterContext.Clear();
        this.prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, empire.SimulationObject);

        for (int i = 0; i < this.colonizationConstructibles.Count; i++)
        {
            PlanetColonizationConstructibleElement planetColonizationConstructibleElement = this.colonizationConstructibles[i];
            if (PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(this.prerequisiteContext, planetColonizationConstructibleElement, planetColonizationConstructibleElement, failureInfos, new string[] { ConstructionFlags.Faction }))
            {
                // On success, failures collected from earlier candidates are cleared, so the
                // caller sees no stale reasons.
                FailureInfo.Clear(failureInfos);
                return planetColonizationConstructibleElement;
            }
        }

        return null;
    }

    /// <summary>
    /// Capability is checked before permission. Failure reasons accumulate in the supplied list,
    /// and the first failing check stops the evaluation.
    /// </summary>
    public bool IsColonizable(Empire empire, List<FailureInfo> failureInfos = null)
    {
        if (!this.IsEmpireAbleToColonize(empire, failureInfos))
        {
            return false;
        }

        if (!this.IsEmpireAllowedToColonize(empire, failureInfos))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Rejects the planet if it is colonized or marked for colonization, if the empire is already
    /// colonizing this system, or if the system cannot be colonized. Then applies per-system rules
    /// from the colonized systems at this node, neighbour diplomacy and hunting-ground decay.
    /// </summary>
    public bool IsEmpireAllowedToColonize(Empire empire, List<FailureInfo> failureInfos = null)
    {
        if (this.IsColonized || this.empireWhoColonizes != -1)
        {
            FailureInfo.Add(FailureFlags.PlanetAlreadyColonized, failureInfos);
            return false;
        }

        if (this.StarSystemNode.IsBeingColonizedByEmpire(empire))
        {
            FailureInfo.Add(FailureFlags.SystemAlreadyColonized, failureInfos);
            return false;
        }

        if (this.StarSystemNode.CannotBeColonized)
        {
            FailureInfo.Add(FailureFlags.CannotColonizeSystem, failureInfos);
            return false;
        }

        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);
        IEnumerable<ColonizedStarSystem> colonizedStarSystems = colonizedStarSystemRepositoryService.GetValues(this.StarSystemNode.NodePosition);

        bool systemIsOurs = false;
        if (colonizedStarSystems != null)
        {
            // Each colonized system at this node is checked in turn, and the first rule that fails
            // returns at once. systemIsOurs only matters when the loop finishes without rejecting.
            foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystems)
            {
                if (colonizedStarSystem.Empire == empire)
                {
                    systemIsOurs = true;
                }

                // A super-colonizing empire may not share a system with another empire's live
                // presence. Lost and Ghost systems do not count.
                if (empire.HasSuperColonizer && colonizedStarSystem.Empire != empire && 
                    colonizedStarSystem.State != StarSystemState.Lost && colonizedStarSystem.State != StarSystemState.Ghost)
                {
                    FailureInfo.Add(FailureFlags.SystemAlreadyColonized, failureInfos);
                    return false;
                }

                // An empire's own outpost allows no second planet, so outposts stay at one planet.
                if (colonizedStarSystem.Empire == empire && colonizedStarSystem.State == StarSystemState.Outpost)
                {
                    FailureInfo.Add(FailureFlags.MaximumOnePlanetPerOutpost, failureInfos);
                    return false;
                }

                if (colonizedStarSystem.Empire != empire && colonizedStarSystem.State == StarSystemState.Colony)
                {
                    FailureInfo.Add(FailureFlags.SystemAlreadyColonized, failureInfos);
                    return false;
                }

                // The empire that deliberately razed a system cannot recolonize it, and no empire
                // may colonize a system razed on the current turn.
                if (colonizedStarSystem.WasPurposelyRazed && colonizedStarSystem.EmpireWhoCausedDecay == empire)
                {
                    FailureInfo.Add(FailureFlags.SystemWasPurposelyRazed, failureInfos);
                    return false;
                }

                Game game = Game.GetGame();
                Game.AssertNotNull(game);

                if (colonizedStarSystem.WasPurposelyRazed && colonizedStarSystem.TurnOfRaze == game.Turn)
                {
                    FailureInfo.Add(FailureFlags.SystemWasRazedThisTurn, failureInfos);
                    return false;
                }
            }
        }

        // Only major empires entering a system they do not already hold are checked against
        // neighbours. Any close system owned by another empire can block it through
        // foreign-affairs rules.
        if (!systemIsOurs && empire is MajorEmpire)
        {
            DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
            Game.AssertNotNull(departmentOfForeignAffairs);
            IEnumerable<ColonizedStarSystem> neighbourAndCloseSystems = colonizedStarSystemRepositoryService.GetNeighboursAndCloseSystems(this.StarSystemNode);
            foreach (ColonizedStarSystem colonizedStarSystem in neighbourAndCloseSystems)
            {
                if (colonizedStarSystem.Empire == empire)
                {
                    continue;
                }

                if (!departmentOfForeignAffairs.CanColonizeNeighbours(colonizedStarSystem.Empire, failureInfos))
                {
                    return false;
                }
            }
        }

        // If another empire caused the system's decay, colonizing needs the ColonizeHuntingGrounds
        // diplomatic ability toward that empire.
        if (this.StarSystemNode.DecayingSystem != null && this.StarSystemNode.DecayingSystem.EmpireWhoCausedDecay != null && this.StarSystemNode.DecayingSystem.EmpireWhoCausedDecay != empire &&
            !DepartmentOfForeignAffairs.HasDiplomaticAbility(empire, this.StarSystemNode.DecayingSystem.EmpireWhoCausedDecay, DiplomaticAbilityDefinition.Names.ColonizeHuntingGrounds))
        {
            FailureInfo.Add(FailureFlags.CannotColonizeHuntingGrounds, failureInfos);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Relies on GetColonizationConstructible leaving prerequisiteContext set to this empire. The
    /// second check then evaluates the Prerequisite-flagged conditions of the chosen constructible
    /// in that context.
    /// </summary>
    public bool IsEmpireAbleToColonize(Empire empire, List<FailureInfo> failureInfos = null)
    {
        PlanetColonizationConstructibleElement planetColonizationConstructibleElemenet = this.GetColonizationConstructible(empire, failureInfos);
        if (planetColonizationConstructibleElemenet == null)
        {
            FailureInfo.Add(FailureFlags.CannotColonizePlanet, failureInfos);
            return false;
        }

        // Prereq and meta prereq check
        if (!PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(this.prerequisiteContext, planetColonizationConstructibleElemenet, planetColonizationConstructibleElemenet, failureInfos, new string[] {ConstructionFlags.Prerequisite}))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// -1 means no one. Any non-negative value is the index of the colonizing empire.
    /// </summary>
    public bool IsBeingColonized()
    {
        return this.empireWhoColonizes >= 0;
    }

    public bool IsBeingColonizedByEmpire(Empire empire)
    {
        return this.empireWhoColonizes == empire.Index;
    }

    public bool IsBeingTerraformed()
    {
        return this.TerraformationInProgress != null;
    }

    public bool IsBeingTerraformedByEmpire(Empire empire)
    {
        return this.TerraformationInProgress != null && this.TerraformationInProgress.Empire != null && this.TerraformationInProgress.Empire == empire;
    }

    public bool IsBeingAnomalyReduced()
    {
        return this.AnomalyReductionInProgress != null;
    }

    public bool IsBeingAnomalyReducedByEmpire(Empire empire)
    {
        return this.AnomalyReductionInProgress != null && this.AnomalyReductionInProgress.Empire != null && this.AnomalyReductionInProgress.Empire == empire;
    }

    /// <summary>
    /// Tries the real colonized planet, then the ghost one, each only if owned by the given empire.
    /// With fallbackOnMain set, it returns MainColonizedPlanet even if another empire owns it. A
    /// non-null empireWhoMustSeeIt requires that empire to know the star system.
    /// </summary>
    public ColonizedPlanet GetColonizedPlanet(Cyrotor.Unity.Game.Empire empire, bool fallbackOnMain = false, Empire empireWhoMustSeeIt = null)
    {
        if (this.ColonizedPlanet != null && this.ColonizedPlanet.Empire == empire)
        {
            if (empireWhoMustSeeIt == null || this.ColonizedPlanet.ColonizedStarSystem.Visibility[empireWhoMustSeeIt] >= EntityVisibility.Layer.Known)
            {
                return this.ColonizedPlanet;
            }
        }

        if (this.GhostColonizedPlanet != null && this.GhostColonizedPlanet.Empire == empire)
        {
            if (empireWhoMustSeeIt == null || this.GhostColonizedPlanet.ColonizedStarSystem.Visibility[empireWhoMustSeeIt] >= EntityVisibility.Layer.Known)
            {
                return this.GhostColonizedPlanet;
            }
        }

        if (fallbackOnMain && this.MainColonizedPlanet != null)
        {
            if (empireWhoMustSeeIt == null || this.MainColonizedPlanet.ColonizedStarSystem.Visibility[empireWhoMustSeeIt] >= EntityVisibility.Layer.Known)
            {
                return this.MainColonizedPlanet;
            }
        }

        return null;
    }

    /// <summary>
    /// Root colonization needs the roots capability and an uncolonized planet; failing either
    /// returns false without a failure reason. After that, each rejection records one reason and
    /// returns.
    /// </summary>
    public bool CanBeRootColonized(Empire empire, List<FailureInfo> failureInfos = null)
    {
        DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
        Game.AssertNotNull(departmentOfTheInterior);
        if (!departmentOfTheInterior.CanUseRoots())
        {
            return false;
        }

        if (this.colonizedPlanet != null)
        {
            return false;
        }

        DepartmentOfForeignAffairs departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
        Game.AssertNotNull(departmentOfForeignAffairs);
        // Any non-destroyed foreign fleet docked here blocks rooting unless the relation with its
        // empire grants CanRootStarSystems.
        foreach (Fleet fleet in this.StarSystemNode.DockedEntities)
        {
            if (!fleet.IsDestroyed && fleet.Empire != empire)
            {
                DiplomaticRelation diplomaticRelation = departmentOfForeignAffairs.GetDiplomaticRelation(fleet.Empire);
                if (!diplomaticRelation.HasAbility(DiplomaticAbilityDefinition.Names.CanRootStarSystems))
                {
                    FailureInfo.Add(FailureFlags.CannotRootColonizeArmy, failureInfos);
                    return false;
                }
            }
        }

        // Lost systems are included in the search but, like ghost systems, do not block. A live
        // system of one's own needs a constructible instead, and a foreign one is already
        // colonized.
        ColonizedStarSystem colonizedStarSystem = departmentOfTheInterior.GetStarSystem(this.StarSystemNode.NodePosition, searchInLostSystems: true);
        if (colonizedStarSystem != null && colonizedStarSystem.State != StarSystemState.Lost && colonizedStarSystem.State != StarSystemState.Ghost)
        {
            if (colonizedStarSystem.Empire == empire)
            {
                FailureInfo.Add(FailureFlags.MustColonizeWithConstructible, failureInfos);
            }
            else
            {
                FailureInfo.Add(FailureFlags.SystemAlreadyColonized, failureInfos);
            }
            return false;
        }

        // Rooting requires undecayed roots owned by this empire with a rooting value of at least
        // 1.
        if (this.StarSystemNode.Roots.EmpireWhoCausedDecay != null)
        {
            FailureInfo.Add(FailureFlags.RootIsDecaying, failureInfos);
            return false;
        }

        if (this.StarSystemNode.Roots.Owner != empire)
        {
            FailureInfo.Add(FailureFlags.CannotRootColonize, failureInfos);
            return false;
        }

        if(this.StarSystemNode.Roots.RootingValue < 1.0f)
        {
            FailureInfo.Add(FailureFlags.CannotRootColonize, failureInfos);
            return false;
        }
        
        return true;
    }

    /// <summary>
    /// Adds the descriptors to the deposit, refreshes the node (or only this planet when it has no
    /// node), then forwards the same descriptors to the colonized and ghost planets, matched by
    /// deposit index.
    /// </summary>
    public void AddDesriptorsOnResourceDeposit(ResourceDeposit resourceDeposit, List<SimulationDescriptor> descriptors)
    {
        if (resourceDeposit == null)
        {
            return;
        }

        for (int i = 0; i < descriptors.Count; i++)
        {
            resourceDeposit.AddDescriptor(descriptors[i], false);
        }
        
        if (StarSystemNode != null)
        {
            StarSystemNode.Refresh();
        }
        else
        {
            Refresh();
        }

        if (this.colonizedPlanet != null)
        {
            this.colonizedPlanet.AddDesriptorsOnColonizedResourceDeposit(resourceDeposit.Index, descriptors);
        }

        if (this.ghostColonizedPlanet != null)
        {
            this.ghostColonizedPlanet.AddDesriptorsOnColonizedResourceDeposit(resourceDeposit.Index, descriptors);
        }
    }

    /// <summary>
    /// Looks deposits up by their Index property, not their list position. Load keeps these indices
    /// unique.
    /// </summary>
    public ResourceDeposit GetResourceDeposit(int index)
    {
        for (int i = 0; i < this.resourceDeposits.Count; i++)
        {
            if (this.resourceDeposits[i].Index == index)
            {
                return this.resourceDeposits[i];
            }
        }

        return null;
    }

    /// <summary>
    /// The deposit becomes a simulation child, and its ownership descriptor is added to the planet.
    /// RemoveResourceDeposit removes that descriptor again.
    /// </summary>
    public void AddResourceDeposit(ResourceDeposit resourceDeposit)
    {
        if (resourceDeposit == null)
        {
            return;
        }

        this.resourceDeposits.Add(resourceDeposit);
        base.AddChild(resourceDeposit);

        SimulationDescriptor descriptor = resourceDeposit.Definition.DepositOwnershipDescriptor;
        this.AddDescriptor(descriptor);

        // Luxury deposits make every major empire recompute its state for that luxury resource.
        // Other empires are skipped.
        if (resourceDeposit.Definition.RelatedResourceDefinition.ResourceType == ResourceDefinition.Type.Luxury)
        {
            IGameService gameService = Services.GetService<IGameService>();
            Game.AssertNotNull(gameService);
            Game game = gameService.Game as Game;
            Game.AssertNotNull(game);
            
            if (game.Empires != null)
            {
                for (int i = 0; i < game.Empires.Length; i++)
                {
                    MajorEmpire majorEmpire = game.Empires[i] as MajorEmpire;
                    if (majorEmpire == null)
                    {
                        continue;
                    }

                    majorEmpire.RefreshLuxuryState(resourceDeposit.Definition.RelatedResourceDefinition.Name);
                }
            }
        }

        // Each existing colonized planet builds its own colonized counterpart for the new deposit.
        if (this.colonizedPlanet != null)
        {
            this.colonizedPlanet.CreateColonizedResourceDeposit(resourceDeposit);
        }

        if (this.ghostColonizedPlanet != null)
        {
            this.ghostColonizedPlanet.CreateColonizedResourceDeposit(resourceDeposit);
        }
    }

    /// <summary>
    /// Colonized planets drop their counterparts before the deposit leaves this planet. Pass
    /// release as false to keep the deposit object unreleased and undisposed for the caller.
    /// </summary>
    public void RemoveResourceDeposit(ResourceDeposit resourceDeposit, bool release = true)
    {
        if (resourceDeposit == null)
        {
            return;
        }

        if (this.colonizedPlanet != null)
        {
            this.colonizedPlanet.RemoveColonizedResourceDeposit(resourceDeposit);
        }

        if (this.ghostColonizedPlanet != null)
        {
            this.ghostColonizedPlanet.RemoveColonizedResourceDeposit(resourceDeposit);
        }

        this.resourceDeposits.Remove(resourceDeposit);
        base.RemoveChild(resourceDeposit);
        SimulationDescriptor descriptor = resourceDeposit.Definition.DepositOwnershipDescriptor;
        this.RemoveDescriptor(descriptor);

        if (release)
        {
            resourceDeposit.Release();
            resourceDeposit.Dispose();
        }
    }

    /// <summary>
    /// No Load or registration happens here, unlike curiosities; the remains are only listed and
    /// announced.
    /// </summary>
    public void AddRemains(Remains remains)
    {
        this.remains.Add(remains);

        if (this.RemainsCollectionChanged != null)
        {
            this.RemainsCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Add, remains));
        }
    }

    /// <summary>
    /// The Remove event fires whether or not the remains were in the list.
    /// </summary>
    public void RemoveRemains(Remains remains)
    {
        this.remains.Remove(remains);

        if (this.RemainsCollectionChanged != null)
        {
            this.RemainsCollectionChanged(this, new CollectionChangeEventArgs(CollectionChangeAction.Remove, remains));
        }
    }

    /// <summary>
    /// Passing null clears the mark back to -1. Either way, the star system is told its
    /// colonization state changed.
    /// </summary>
    public void MarkAsBeingColonized(Empire empire)
    {
        this.empireWhoColonizes = (empire != null) ? empire.Index : -1;
        this.OnColonizationStateChanged();
    }

    /// <summary>
    /// Listeners are notified before the owning empire's interior department removes the colonized
    /// planet. A planet with only a ghost colonized planet raises the event but removes nothing.
    /// </summary>
    public void Decolonize()
    {
        if (this.OnPlanetDecolonized != null)
        {
            this.OnPlanetDecolonized(this, new EventArgs());
        }

        if (this.ColonizedPlanet != null)
        {
            Empire empire = this.ColonizedPlanet.Empire;
            Game.AssertNotNull(empire);
            DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
            Game.AssertNotNull(departmentOfTheInterior);
            departmentOfTheInterior.RemoveColonizedPlanet(this.ColonizedPlanet);
        }
    }

    /// <summary>
    /// True if any colonized system at this node is a pirate lair.
    /// </summary>
    public bool IsPlanetInPirateLairStarSystem()
    {
        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Gui.AssertNotNull(colonizedStarSystemRepositoryService);
        IEnumerable<ColonizedStarSystem> colonizedStarSystems = colonizedStarSystemRepositoryService.GetValues(this.StarSystemNode.NodePosition);
        foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystems)
        {
            if (colonizedStarSystem is PirateLair)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Loops run backwards because each removal shrinks the list being walked. Items flagged
    /// Indestructible are kept unless includeIndestructible is true.
    /// </summary>
    public void RemoveContent(bool includeIndestructible = true, bool includeDeposits = true)
    {
        for (int i = this.anomalies.Count - 1; i >= 0; i--)
        {
            if (includeIndestructible || !this.anomalies[i].Indestructible)
            {
                this.RemoveAnomaly(this.anomalies[i]);
            }
        }

        for (int i = this.curiosities.Count - 1; i >= 0; i--)
        {
            if (includeIndestructible || !this.curiosities[i].Indestructible)
            {
                this.RemoveCuriosity(this.curiosities[i]);
            }
        }

        if (includeDeposits)
        {
            for (int i = this.resourceDeposits.Count - 1; i >= 0; i--)
            {
                if (includeIndestructible || !this.resourceDeposits[i].Indestructible)
                {
                    this.RemoveResourceDeposit(this.resourceDeposits[i]);
                }
            }
        }

        // The mining probe is destroyed through its owner's treasury regardless of the two flags.
        if (this.MiningProbe != null)
        {
            DepartmentOfTheTreasury departmentOfTheTreasury = this.MiningProbe.Empire.GetAgency<DepartmentOfTheTreasury>();
            Game.AssertNotNull(departmentOfTheTreasury);
            departmentOfTheTreasury.DestroyMiningProbe(this.MiningProbe);
        }
    }

    /// <summary>
    /// Destruction changes the planet type, so the colonization constructibles are rebuilt first.
    /// silent suppresses only the destroyed event and the node's planet-type notice.
    /// </summary>
    public void OnDestructionApplied(bool silent = false)
    {
        this.RefreshColonizationConstructibles();

        if (!silent)
        {
            if (this.OnPlanetDestroyed != null)
            {
                this.OnPlanetDestroyed(this, new EventArgs());
            }

            if (this.StarSystemNode != null)
            {
                this.StarSystemNode.NotifyPlanetTypeChanged(this);
            }
        }
    }

    /// <summary>
    /// Applies the terraformation, rebuilds constructibles for the new type, and then notifies
    /// local listeners, the star system and the global event service, in that order.
    /// </summary>
    public void Terraform(PlanetTerraformationDefinition terraformationDefinition, Empire terraformer)
    {
        terraformationDefinition.Apply(this);
        this.RefreshColonizationConstructibles();

        if (this.OnTerraformed != null)
        {
            this.OnTerraformed(this, new PlanetTerraformationEventArgs(terraformationDefinition, this));
        }

        if (this.StarSystemNode != null)
        {
            this.StarSystemNode.NotifyPlanetTypeChanged(this);
        }

        IEventService eventService = Services.GetService<IEventService>();
        Game.AssertNotNull(eventService);
        eventService.Notify(new EventPlanetTerraformed(terraformer, this));
    }

    /// <summary>
    /// The star system is notified even when no local handler is attached, so every call needs a
    /// node.
    /// </summary>
    public void OnChangePlanetConstructionStatus()
    {
        if (this.OnPlanetConstructionStatusChanged != null)
        {
            this.OnPlanetConstructionStatusChanged(this, new EventArgs());
        }

        this.StarSystemNode.NotifyPlanetConstructionStatusChanged();
    }
    #endregion

    #region Misc
    /// <summary>
    /// For example, "Sol Planet 2(Sol2)"; the raw name in parentheses is dropped when it is empty.
    /// </summary>
    public override string ToString()
    {
        return this.LocalizedName + (string.IsNullOrEmpty(this.Name) ? string.Empty : "(" + this.Name + ")");
    }
    #endregion

    #region IGalaxyEntityMappingOverride

    /// <summary>
    /// Every planet maps to ClassPlanet, whatever its type or state.
    /// </summary>
    public bool TryResolve(out string mappingName)
    {
        mappingName = "ClassPlanet";

        return true;
    }

    /// <summary>
    /// A context is built only when both type and size descriptors exist; otherwise it returns
    /// false with a null context.
    /// </summary>
    public bool TryResolve(out InterpreterContext context)
    {
        StaticString planetType = this.Type;
        StaticString planetSize = this.Size;

        if (!StaticString.IsNullOrEmpty(planetType) && !StaticString.IsNullOrEmpty(planetSize))
        {
            context = new InterpreterContext();

            // Both destroyed planet types append "Destroyed" to the unique name. For example,
            // UniquePlanetAcademy becomes UniquePlanetAcademyDestroyed.
            bool isDestroyed = planetType == "PlanetTypeDestroyed" || planetType == "PlanetTypeDestroyedGas";
            if (isDestroyed)
            {
                context.Register("UniquePlanet", this.UniquePlanetName + "Destroyed");
            }
            else
            {
                context.Register("UniquePlanet", this.UniquePlanetName);
            }
            context.Register("Type", planetType);
            context.Register("Size", planetSize);
            context.Register("GUID", this.GUID);
            context.Register("LocalizedName", this.LocalizedName);
            // Exploration state is read for the active player's empire, taken through the weak
            // service reference and cast to MajorEmpire.
            context.Register("ExplorationState", this.StarSystemNode.Exploration[(MajorEmpire)this.playerControllerRepository.Target.ActivePlayerController.Empire]);

            if (IsColonized)
            {
                context.Register("ColonizationState", "Colonized");
            }
            else
            {
                context.Register("ColonizationState", "NotColonized");
            }

            return true;
        }

        context = null;
        return false;
    }

    #endregion

    #region IDisposable

    /// <summary>
    /// Adds nothing beyond the base disposal. Content teardown happens in Release.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
    }

    #endregion

    #region Private Methods

    private void OnColonizationStateChanged()
    {
        this.StarSystemNode.NotifyColonizationChanged();
    }

    /// <summary>
    /// Rebuilds the list from the database, keeping only entries whose PlanetType equals the
    /// current Type. Database order is kept, and GetColonizationConstructible returns the first
    /// passing entry in that order.
    /// </summary>
    private void RefreshColonizationConstructibles()
    {
        IDatabase<PlanetColonizationConstructibleElement> database = Databases.GetDatabase<PlanetColonizationConstructibleElement>();
        Game.AssertNotNull(database);

        this.colonizationConstructibles.Clear();
        foreach (PlanetColonizationConstructibleElement currentConstructible in database)
        {
            if (currentConstructible.PlanetType != this.Type)
            {
                continue;
            }

            this.colonizationConstructibles.Add(currentConstructible);
        }
    }
    #endregion

    #region Fields
    /// <summary>
    /// Read-only views over the private lists below, handed out by the matching public properties.
    /// </summary>
    private ReadOnlyCollection<Anomaly> cachedReadOnlyAnomalies;
    private ReadOnlyCollection<Curiosity> cachedCuriosities;
    private ColonizedPlanet colonizedPlanet;
    private ColonizedPlanet ghostColonizedPlanet;
    /// <summary>
    /// Held weakly; TryResolve dereferences it to find the active player's empire.
    /// </summary>
    private Cyrotor.WeakReference<IPlayerControllerRepositoryService> playerControllerRepository;
    private ReadOnlyCollection<ResourceDeposit> resourceDepositsReadOnly;
    private ReadOnlyCollection<Remains> remainsReadOnly;
    private List<Anomaly> anomalies = new List<Anomaly>();
    private List<Curiosity> curiosities = new List<Curiosity>();
    private List<ResourceDeposit> resourceDeposits = new List<ResourceDeposit>();
    private List<Remains> remains = new List<Remains>();
    /// <summary>
    /// Index of the empire colonizing this planet, or -1 when none. It is not saved.
    /// </summary>
    private int empireWhoColonizes = -1;
    /// <summary>
    /// Shared scratch context: GetColonizationConstructible fills it, IsEmpireAbleToColonize reuses
    /// it, and Release resets it.
    /// </summary>
    private PrerequisiteContext prerequisiteContext = new PrerequisiteContext();
    /// <summary>
    /// Candidates valid for the current planet type, filled by RefreshColonizationConstructibles.
    /// </summary>
    private List<PlanetColonizationConstructibleElement> colonizationConstructibles = new List<PlanetColonizationConstructibleElement>();
    #endregion

    #region Constants
    /// <summary>
    /// The tag IsPartiallyOrFullyDepleted checks for. DepletionBonusTag separates PartiallyDepleted
    /// from AlmostDepleted in GetDepletionState.
    /// </summary>
    public static readonly StaticString DepletedPlanetTag = "PlanetDepletionPartiallyOrFullyDepletedPlanet";
    public static readonly StaticString DepletionBonusTag = "PlanetDepletionBonus";

    private static readonly StaticString[] ConstructibleCategories = new StaticString[] { AnomalyReductionDefinition.ReadOnlyCategory };

    public static readonly StaticString PlanetSizeSmall = "PlanetSizeSmall";
    public static readonly StaticString PlanetSizeMedium = "PlanetSizeMedium";
    public static readonly StaticString PlanetSizeLarge = "PlanetSizeLarge";
    public static readonly StaticString PlanetSizeHuge = "PlanetSizeHuge";

    public static readonly StaticString PlanetTypeFake = "PlanetTypeFake";

    public static readonly StaticString UniquePlanetAcademy = "UniquePlanetAcademy";

    /// <summary>
    /// Descriptor type that AddDescriptor treats as naming a unique planet.
    /// </summary>
    private static readonly StaticString UniquePlanetDescriptorType = "UniquePlanet";
    #endregion

    #region ICuriosityController Members

    /// <summary>
    /// Both interfaces receive the planet's own simulation object, not the colonized planet's.
    /// </summary>
    SimulationObject ICuriosityController.SimulationObject
    {
        get
        {
            return this.SimulationObject;
        }
    }

    SimulationObject ICostResolutionContext.SimulationObject
    {
        get
        {
            return this.SimulationObject;
        }
    }

    #endregion
}
