/*
 * Holds data definitions read from XML tables, plus a spaceport that stores population per
 * affinity for a colonized star system, plus time-bubble types that change the game node they sit
 * on. The definition classes keep raw XML values and turn them into runtime forms: formula text
 * becomes reverse Polish tokens when set, and descriptor references become descriptors on first
 * read. The Spaceport is built with its populations and an optional saved destination id, then
 * Bind or LoadGame ties it to its star system before other members rely on StarSystem. It moves
 * population between itself and planets, picks a destination system and drops it if that system is
 * lost or destroyed, and posts an automated-ship order carrying its whole population. Each time
 * bubble sets a flag or reference on its node in Load and undoes it in Release, and reacts to
 * fleets or colonized systems entering or leaving.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// Effect definition that supplies simulation descriptors and a duration computed from a formula
/// stored in the data table.
/// </summary>
public class DisplacementEffectDefinition : DatatableElement, IDescriptorEffectProvider
{
    private SimulationDescriptor[] privateDescriptors;
    private string privateDurationFormula = string.Empty;

    [XmlIgnore]
    public Cyrotor.StaticString DefaultClass
    {
        get
        {
            return Empire.SimulationObjectClass;
        }

    }

    [XmlIgnore]
    public object[] DurationFormulaTokens { get; private set; }
    [XmlIgnore]
    public SimulationDescriptor[] Descriptors
    {
        get
        {
            if (privateDescriptors == null)
            {
                // Resolved once from the XML references and cached, so later reads return the same
                // array without another lookup.
                privateDescriptors = SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(XmlSerializableSimulationDescriptors, ref privateDescriptors);
            }

            return privateDescriptors;
        }
    }

    [XmlElement(ElementName = "DurationFormula", Type = typeof(string))]
    public string DurationFormula
    {
        get
        {
            return privateDurationFormula;
        }

        // The private setter is used by XML deserialization, so tokenizing here means
        // DurationFormulaTokens is ready as soon as the element is loaded and is never parsed
        // again at evaluation time.
        private set
        {
            privateDurationFormula = value;
            DurationFormulaTokens = Interpreter.TokenizeToReversePolishNotation(value);
        }
    }

    [XmlElement(ElementName = "SimulationDescriptorReference", Type = typeof(SimulationDescriptorReference))]
    public Cyrotor.Unity.Simulation.SimulationDescriptorReference[] XmlSerializableSimulationDescriptors { get; private set; }
    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return Descriptors;
    }

    /// <summary>
    /// Runs the pre-tokenized formula against the caller's context and converts the result to
    /// float, so an integer or double result is accepted. Any failure, whether in execution or in
    /// conversion, is logged with the formula text and yields 0, so callers always get a number.
    /// </summary>
    public float GetDuration(Cyrotor.Unity.Framework.InterpreterContext context)
    {
        try
        {
            object result = Interpreter.Execute(DurationFormulaTokens, context);
            return (float)Convert.ChangeType(result, typeof(float));
        }
        catch
        {
            Game.LogError("Formula does not evaluate to a float value (formula: '{0}').", new object[] { DurationFormula });
            return 0f;
        }
    }

}
public class PlanetReserveDefinition : DatatableElement
{
    /// <summary>
    /// The four attributes hold the names of simulation properties for stock, per-turn gain,
    /// minimum and maximum; they are kept as plain strings exactly as read.
    /// </summary>
    [XmlAttribute("StockProperty")]
    public string StockPropertyName;
    [XmlAttribute("PerTurnProperty")]
    public string PerTurnPropertyName;
    [XmlAttribute("MinimumProperty")]
    public string MinimumPropertyName;
    [XmlAttribute("MaximumProperty")]
    public string MaximumPropertyName;

    /// <summary>
    /// One interpreter context is shared by every reserve level of every definition, which is why
    /// CanEnableDescriptor locks it while it is in use.
    /// </summary>
    private static readonly Cyrotor.Unity.Framework.InterpreterContext InterpreterContext = new Cyrotor.Unity.Framework.InterpreterContext();

    public PlanetReserveDefinition() : base()
    {
    }

    [XmlElement(Type = typeof(ReserveLevelDefinition), ElementName = "ResourceLevel")]
    public ReserveLevelDefinition[] ReserveLevels { get; set; }
    /// <summary>
    /// Replaces null arrays with empty ones, so code walking ReserveLevels or resolving a level's
    /// descriptor references never receives null after loading.
    /// </summary>
    public override void PostDeserialization()
    {
        base.PostDeserialization();
        if (ReserveLevels == null)
        {
            ReserveLevels = new ReserveLevelDefinition[0];
        }
        else
        {
            for (int index = 0; index < ReserveLevels.Length; index++)
            {
                if (ReserveLevels[index].XmlSerializableSimulationDescriptorReferences == null)
                {
                    ReserveLevels[index].XmlSerializableSimulationDescriptorReferences = new SimulationDescriptorReference[0];
                }
            }
        }
    }

    /// <summary>
    /// One level of a planet reserve: a named condition formula and the descriptors tied to it.
    /// </summary>
    public class ReserveLevelDefinition
    {
        /// <summary>
        /// Name under which the evaluated simulation object is registered, so a condition formula
        /// refers to its subject as "Planet".
        /// </summary>
        [XmlIgnore]
        private static readonly StaticString SimulationObjectNameInFormula = (StaticString)"Planet";

        private object[] conditionTokens;
        private string condition;
        private SimulationDescriptor[] descriptors;
        public ReserveLevelDefinition() : base()
        {
        }

        [XmlAttribute("Name")]
        public string Name { get; set; }
        [XmlElement(Type = typeof(string), ElementName = "Condition")]
        public string Condition
        {
            get
            {
                return condition;
            }

            // Called by XML deserialization; tokenizing here keeps conditionTokens in step with
            // the condition text.
            private set
            {
                condition = value;
                conditionTokens = Interpreter.TokenizeToReversePolishNotation(value);
            }
        }

        [XmlIgnore]
        public Cyrotor.Unity.Simulation.SimulationDescriptor[] Descriptors
        {
            get
            {
                // Returns the cached array when present; otherwise resolves the references and
                // fills the cache through the ref argument.
                return descriptors ?? SimulationDescriptorReference.GetSimulationDescriptorsFromXmlReferences(XmlSerializableSimulationDescriptorReferences, ref descriptors);
            }
        }

        [XmlElement(Type = typeof(SimulationDescriptorReference), ElementName = "SimulationDescriptorReference")]
        public Cyrotor.Unity.Simulation.SimulationDescriptorReference[] XmlSerializableSimulationDescriptorReferences { get; set; }
        /// <summary>
        /// Evaluates the condition with the given object registered as "Planet". A level with no
        /// tokenized condition never enables. The register, execute and clear steps sit inside the
        /// lock because the context is static and shared; clearing afterwards keeps one object from
        /// leaking into the next evaluation. The result is cast straight to bool, so the formula
        /// has to produce a boolean.
        /// </summary>
        public bool CanEnableDescriptor(SimulationObject simulationObject)
        {
            bool canEnable = false;
            if (conditionTokens != null)
            {
                lock (PlanetReserveDefinition.InterpreterContext)
                {
                    PlanetReserveDefinition.InterpreterContext.Register(SimulationObjectNameInFormula, simulationObject);
                    canEnable = (bool)Interpreter.Execute(conditionTokens, PlanetReserveDefinition.InterpreterContext);
                    PlanetReserveDefinition.InterpreterContext.Clear();
                }
            }

            return canEnable;
        }
    }
}
/// <summary>
/// Carries the affinity whose population changed and its count after the change.
/// </summary>
public class PopulationCountChangeEventArgs : System.EventArgs
{
    public PopulationCountChangeEventArgs(StaticString affinity, int newCount)
    {
        Affinity = affinity;
        NewCount = newCount;
    }

    public Cyrotor.StaticString Affinity { get; private set; }
    public int NewCount { get; private set; }
}
public class PropagatedPlanetDescriptorDefinition : PropagatedSimulationElementDefinition
{
    public PropagatedPlanetDescriptorDefinition() : base()
    {
    }
}
public class PropagatedPlanetPropertyDefinition : PropagatedSimulationElementDefinition
{
    public PropagatedPlanetPropertyDefinition() : base()
    {
    }
}
/// <summary>
/// Base for definitions that name a category for propagated simulation elements.
/// </summary>
public class PropagatedSimulationElementDefinition : DatatableElement
{
    [XmlAttribute("Category")]
    public string XmlSerializableCategory;

    [XmlIgnore]
    public Cyrotor.StaticString Category
    {
        get
        {
            // Converted from the XML string on every read rather than cached.
            return (StaticString)XmlSerializableCategory;
        }

    }

    public static readonly Cyrotor.StaticString CategoryPlanet = (StaticString)"Planet";
}
/// <summary>
/// Population store attached to one colonized star system. Populations are keyed by affinity, the
/// capacity comes from the star system's simulation properties, and a destination system is the
/// target for automated ships.
/// </summary>
public class Spaceport : SimulationObjectWrapper, ICappedPopulationOwner<Population>, INodePositionProvider, IPopulationOwner<Population>
{
    /// <summary>
    /// A destination id given to the constructor is resolved through the entity repository on first
    /// read. The id is reset to zero whether or not the lookup succeeds, so a failed lookup is
    /// logged once and the destination stays null. When resolution succeeds, the spaceport also
    /// subscribes to that system's state changes, the same as SetDestination does.
    /// </summary>
    public ColonizedStarSystem CurrentDestination
    {
        get
        {
            if (currentDestination == null && destinationGUID != GameEntityGUID.Zero)
            {
                IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                ColonizedStarSystem destination;
                if (!gameEntityRepositoryService.TryGetValue<ColonizedStarSystem>(destinationGUID, out destination))
                {
                    Cyrotor.Diagnostics.LogError("Spaceport on {0} cannot find its destination: ColonizedStarSystem #{1}", new object[] { StarSystem.LocalizedName, destinationGUID });
                }

                destinationGUID = GameEntityGUID.Zero;
                currentDestination = destination;
                if (currentDestination != null)
                {
                    currentDestination.OnStarSystemStateChanged += CurrentDestination_OnStarSystemStateChanged;
                }
            }

            return currentDestination;
        }

        private set
        {
            currentDestination = value;
        }
    }

    public NodePosition NodePosition
    {
        get
        {
            return StarSystem.NodePosition;
        }

    }

    public ColonizedStarSystem StarSystem { get; private set; }
    public Empire Empire
    {
        get
        {
            if (StarSystem != null)
            {
                return StarSystem.Empire;
            }

            return null;
        }

    }

    public Dictionary<Cyrotor.StaticString, Population> PopulationsByAffinity { get; private set; }
    /// <summary>
    /// Sum of the counts of all affinities, or 0 after Dispose has set the dictionary to null.
    /// </summary>
    public int PopulationCount
    {
        get
        {
            return PopulationsByAffinity != null ? PopulationsByAffinity.Sum(population => population.Value.Count) : 0;
        }
    }

    /// <summary>
    /// The smaller of the current capacity and the maximum capacity, truncated to int; for example
    /// capacities 12.7 and 10 give 10. Without a bound star system the capacity is 0.
    /// </summary>
    public int MaxPopulation
    {
        get
        {
            if (StarSystem != null)
            {
                return (int)Mathf.Min(StarSystem.SimulationObject.GetPropertyValue(SimulationProperties.StarSystem.SpaceportCapacity), StarSystem.SimulationObject.GetPropertyValue(SimulationProperties.StarSystem.SpaceportMaximumCapacity));
            }

            return 0;
        }
    }

    public int BaseMaxPopulation
    {
        get
        {
            if (StarSystem != null)
            {
                return (int)StarSystem.SimulationObject.GetPropertyValue(SimulationProperties.StarSystem.SpaceportMaximumCapacity);
            }

            return 0;
        }
    }

    /// <summary>
    /// Population cannot move while the star system's node is locked. This reads StarSystem without
    /// a null check, so it needs Bind first.
    /// </summary>
    public bool CanMovePopulation
    {
        get
        {
            return !StarSystem.Node.IsLocked;
        }
    }

    public event Action OnPopulationChanged;
    public event Action OnDestinationChanged;
    public Spaceport() : base()
    {
        PopulationsByAffinity = new Dictionary<StaticString, Population>();
    }

    /// <summary>
    /// Used on load: the destination arrives as a raw id and stays unresolved until
    /// CurrentDestination is first read. A null dictionary is replaced with an empty one.
    /// </summary>
    public Spaceport(Dictionary<Cyrotor.StaticString, Population> populationsByAffinity, ulong destinationGUID = 0UL) : base()
    {
        PopulationsByAffinity = populationsByAffinity ?? new Dictionary<StaticString, Population>();
        this.destinationGUID = (GameEntityGUID)destinationGUID;
    }

    /// <summary>
    /// Must run before anything that reads StarSystem. It also subscribes to the empire's
    /// colonized-system collection changes so a destroyed destination can be dropped; Dispose
    /// undoes that subscription.
    /// </summary>
    public void Bind(ColonizedStarSystem starSystem)
    {
        StarSystem = starSystem;
        departmentOfTheInterior = StarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
        departmentOfTheInterior.ColonizedStarSystemCollectionChange += DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
    }

    public void Load()
    {
        foreach (KeyValuePair<StaticString, Population> affinityPopulation in PopulationsByAffinity)
        {
            affinityPopulation.Value.Load(null);
        }
    }

    /// <summary>
    /// Binds first so that each population can reach the star system while loading. Every stored
    /// population is expected to be a PopulationPlanet.
    /// </summary>
    public void LoadGame(ColonizedStarSystem starSystem, Game game)
    {
        Bind(starSystem);
        foreach (KeyValuePair<StaticString, Population> affinityPopulation in PopulationsByAffinity)
        {
            PopulationPlanet populationPlanet = affinityPopulation.Value as PopulationPlanet;
            Game.AssertNotNull(populationPlanet);
            populationPlanet.LoadGame(this, game);
        }
    }

    /// <summary>
    /// The checks run in a fixed order and only the first failure is reported: frozen node, siege,
    /// blockade, then no destination. A missing star system or simulation object fails with a null
    /// flag. The destination check reads CurrentDestination, so it may trigger the one-time id
    /// lookup.
    /// </summary>
    public bool CanCreateAutomatedShip(out StaticString failureFlag)
    {
        failureFlag = null;
        if (StarSystem == null || StarSystem.SimulationObject == null)
        {
            return false;
        }

        if (StarSystem.Node.IsLocked)
        {
            failureFlag = FailureFlags.SystemIsBeingFrozen;
            return false;
        }

        if (StarSystem.IsUnderSiege)
        {
            failureFlag = FailureFlags.SpaceportUnderSege;
            return false;
        }

        if (StarSystem.IsBeingBlockaded)
        {
            failureFlag = FailureFlags.SpaceportUnderBlockade;
            return false;
        }

        if (CurrentDestination == null)
        {
            failureFlag = FailureFlags.SpaceportNoDestination;
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns null when no population of that affinity is stored.
    /// </summary>
    public Population GetPopulationByAffinity(Cyrotor.StaticString affinity)
    {
        Population population;
        PopulationsByAffinity.TryGetValue(affinity, out population);
        return population;
    }

    public int GetPopulationCountByAffinity(Cyrotor.StaticString affinity)
    {
        Population population;
        if (PopulationsByAffinity.TryGetValue(affinity, out population))
        {
            return population.Count;
        }

        return 0;
    }

    /// <summary>
    /// Available only with positive capacity, on a plain colony that is neither exploited nor
    /// hidden.
    /// </summary>
    public bool IsAvailable()
    {
        Game.AssertNotNull(StarSystem);
        return MaxPopulation > 0 && !(StarSystem is ExploitedStarSystem) && StarSystem.State == StarSystemState.Colony && !StarSystem.IsHiddenSystem;
    }

    /// <summary>
    /// A positive count moves people from the planet into the spaceport; a negative count moves
    /// them from the spaceport onto the planet. The request is capped by free room on the receiving
    /// side. Example: spaceport max 10 holding 7 with request 5 gives 3; planet max 6 holding 4
    /// with request -4 gives -2. The signed amount actually moved is returned, and 0 returns at
    /// once without events.
    /// </summary>
    public int TransferPopulation(Cyrotor.StaticString affinity, int populationToTransferCount, ColonizedPlanet planet)
    {
        if (populationToTransferCount == 0)
        {
            return 0;
        }

        if (populationToTransferCount > 0)
        {
            populationToTransferCount = Mathf.Min(populationToTransferCount, MaxPopulation - PopulationCount);
        }
        else
        {
            populationToTransferCount = -Mathf.Min(-populationToTransferCount, planet.MaxPopulation - planet.PopulationCount);
        }

        Population population;
        // A missing affinity gets an empty entry, added silently, so the count update below has an
        // object to work on.
        if (!PopulationsByAffinity.TryGetValue(affinity, out population))
        {
            population = AddPopulation(affinity, 0, true);
        }

        PopulationPlanet populationPlanet = population as PopulationPlanet;
        bool traitorsRemoved = false;
        // When sending people out, traitors are first taken out of the spaceport population into
        // the shared cache so they can go with the transfer to the planet.
        if (populationToTransferCount < 0)
        {
            traitorsRemoved = populationPlanet.RemoveTraitors(-populationToTransferCount, traitorPopulationsCache, true);
        }

        // The base PopulationCount property is set directly to the new total. An entry that
        // reaches zero is removed and disposed instead of being kept empty.
        int newCount = populationToTransferCount + population.Count;
        if (newCount != 0)
        {
            population.SetPropertyBaseValue(SimulationProperties.Population.PopulationCount, (float)newCount);
            population.Refresh(false);
        }
        else
        {
            PopulationsByAffinity.Remove(population.Affinity);
            population.Dispose();
        }

        DepartmentOfTheInterior interior = StarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
        // The planet side receives the opposite amount and is given the same cache. When people
        // come in, whatever that call leaves in the cache is added to the spaceport population as
        // traitors and the cache is then cleared.
        interior.TransferPopulationOnStarSystem(StarSystem, affinity, -populationToTransferCount, planet, false, traitorPopulationsCache);
        if (populationToTransferCount > 0)
        {
            for (int index = 0; index < traitorPopulationsCache.Count; index++)
            {
                populationPlanet.AddTraitorPopulation(traitorPopulationsCache[index], true);
            }

            traitorPopulationsCache.Clear();
        }

        // If traitors left the spaceport, the traitor data for the planet's node is refreshed and
        // its star system is notified so views listing traitors update.
        if (traitorsRemoved)
        {
            IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
            Game.AssertNotNull(colonizedStarSystemRepositoryService);
            colonizedStarSystemRepositoryService.RefreshTraitors(planet.Planet.StarSystemNode);
            planet.ColonizedStarSystem.NotifyTraitorCollectionChanged(CollectionChangeAction.Refresh, null);
        }

        // The cache must be empty when the method ends, because the list is reused by the next
        // transfer.
        Game.Assert(traitorPopulationsCache.Count == 0);
        if (OnPopulationChanged != null)
        {
            OnPopulationChanged();
        }

        return populationToTransferCount;
    }

    /// <summary>
    /// Creates the affinity entry from the PopulationDefinition database when it is absent, then
    /// adds count to it. If the affinity has no definition, a warning is logged, nothing is stored
    /// and null is returned. silent suppresses OnPopulationChanged, as TransferPopulation does when
    /// it raises the event itself later.
    /// </summary>
    public PopulationPlanet AddPopulation(Cyrotor.StaticString affinity, int count, bool silent)
    {
        Population population;
        if (!PopulationsByAffinity.TryGetValue(affinity, out population))
        {
            IDatabase<PopulationDefinition> database = Databases.GetDatabase<PopulationDefinition>(false);
            Game.AssertNotNull(database);
            PopulationDefinition populationDefinition = null;
            if (database.TryGetValue(affinity, out populationDefinition))
            {
                population = new PopulationPlanet(this, populationDefinition);
                PopulationsByAffinity.Add(affinity, population);
            }
            else
            {
                Game.LogWarning("Could not retrieve PopulationDefinition '{0}' in database", new object[] { affinity });
                return null;
            }
        }

        PopulationPlanet populationPlanet = population as PopulationPlanet;
        populationPlanet.AddPopulation(count);
        if (!silent && OnPopulationChanged != null)
        {
            OnPopulationChanged();
        }

        return populationPlanet;
    }

    /// <summary>
    /// Removing at least the stored amount deletes and disposes the entry rather than leaving zero
    /// or a negative count. An unknown affinity is ignored. No change event is raised here.
    /// </summary>
    public void RemovePopulation(Cyrotor.StaticString affinity, int count)
    {
        Population population;
        if (!PopulationsByAffinity.TryGetValue(affinity, out population))
        {
            return;
        }

        if (population.Count <= count)
        {
            PopulationsByAffinity.Remove(affinity);
            population.Dispose();
        }
        else
        {
            PopulationPlanet populationPlanet = population as PopulationPlanet;
            populationPlanet.RemovePopulation(count);
        }
    }

    /// <summary>
    /// Reading CurrentDestination first resolves any pending id, so the old system's handler is
    /// unsubscribed before the new one is subscribed and a system never holds two handlers from
    /// this spaceport. OnDestinationChanged fires even when the destination did not change.
    /// </summary>
    public void SetDestination(ColonizedStarSystem starSystem)
    {
        if (starSystem != CurrentDestination)
        {
            if (CurrentDestination != null)
            {
                CurrentDestination.OnStarSystemStateChanged -= CurrentDestination_OnStarSystemStateChanged;
            }

            CurrentDestination = starSystem;
            if (CurrentDestination != null)
            {
                CurrentDestination.OnStarSystemStateChanged += CurrentDestination_OnStarSystemStateChanged;
            }
        }

        if (OnDestinationChanged != null)
        {
            OnDestinationChanged();
        }
    }

    /// <summary>
    /// Does nothing unless a ship can be created and the spaceport holds people. Otherwise one
    /// order is posted listing every affinity with its full count, to the current destination, paid
    /// for with spaceport population. This method does not change the counts itself.
    /// </summary>
    public void ServerSendPopulation(PlayerController serverPlayerController)
    {
        if (!CanCreateAutomatedShip() || PopulationCount <= 0)
        {
            return;
        }

        List<TransitingPopulation> transitingPopulations = new List<TransitingPopulation>();
        foreach (KeyValuePair<StaticString, Population> affinityPopulation in PopulationsByAffinity)
        {
            transitingPopulations.Add(new TransitingPopulation(affinityPopulation.Key, affinityPopulation.Value.Count, false));
        }

        OrderSendAutomatedShip order = new OrderSendAutomatedShip(StarSystem.Empire.Index, StarSystem.GUID, CurrentDestination.GUID, transitingPopulations.ToArray(), OrderSendAutomatedShip.AutomatedShipCostType.SpaceportPopulation);
        serverPlayerController.PostOrder(order);
    }

    public void OnAutomatedShipSent()
    {
        if (OnPopulationChanged != null)
        {
            OnPopulationChanged();
        }
    }

    /// <summary>
    /// The field is tested instead of the property so that disposing never triggers a repository
    /// lookup; an unresolved destination id is simply dropped. Populations are disposed before the
    /// dictionary is cleared and set to null, after which PopulationCount reads 0.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        StarSystem = null;
        if (currentDestination != null)
        {
            SetDestination(null);
        }

        if (PopulationsByAffinity != null)
        {
            foreach (KeyValuePair<StaticString, Population> affinityPopulation in PopulationsByAffinity)
            {
                affinityPopulation.Value.Dispose();
            }

            PopulationsByAffinity.Clear();
            PopulationsByAffinity = null;
        }

        if (departmentOfTheInterior != null)
        {
            departmentOfTheInterior.ColonizedStarSystemCollectionChange -= DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
            departmentOfTheInterior = null;
        }

        StarSystem = null;
        base.Dispose(disposing);
    }

    private bool CanCreateAutomatedShip()
    {
        StaticString failureFlag;
        return CanCreateAutomatedShip(out failureFlag);
    }

    private IEnumerable<Population> GetPopulations()
    {
        foreach (KeyValuePair<StaticString, Population> affinityPopulation in PopulationsByAffinity)
        {
            yield return affinityPopulation.Value;
        }
    }

    /// <summary>
    /// Raised for any change in the empire's colonized systems; the destination is cleared only if
    /// it has been destroyed.
    /// </summary>
    private void DepartmentOfTheInterior_ColonizedStarSystemCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        if (CurrentDestination != null && CurrentDestination.Destroyed)
        {
            SetDestination(null);
        }
    }

    /// <summary>
    /// Clears the destination once the watched system becomes Lost; SetDestination also removes
    /// this handler from it.
    /// </summary>
    private void CurrentDestination_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
    {
        if (CurrentDestination.State == StarSystemState.Lost)
        {
            SetDestination(null);
        }
    }

    private GameEntityGUID destinationGUID;
    private ColonizedStarSystem currentDestination;
    private DepartmentOfTheInterior departmentOfTheInterior;
    /// <summary>
    /// Reusable list passing traitor populations between this spaceport and the planet side during
    /// TransferPopulation; it is empty between calls.
    /// </summary>
    private List<TraitorPopulation> traitorPopulationsCache = new List<TraitorPopulation>();
}
[XmlTypeAttribute("SystemDefenseThreshold")]
[XmlRootAttribute("SystemDefenseThreshold")]
public class SystemDefenseThresholdDefinition : DatatableElement
{
    public SystemDefenseThresholdDefinition() : base()
    {
    }
    
    [XmlAttributeAttribute("ValueMin")]
    public int ValueMin { get; private set; }
    [XmlAttributeAttribute("ValueMax")]
    public int ValueMax { get; private set; }
    public StaticString DefaultClass
    {
        get 
        { 
            return null;
        }
    }
}
/// <summary>
/// While loaded, the node refills movement points. Heroes arriving by fleet or assigned to a system
/// entering the bubble lose their assignment cooldown, and each system in the bubble keeps an
/// improvement that mirrors the front of its construction queue.
/// </summary>
public class FastForwardTimeBubble : TimeBubble
{
    public FastForwardTimeBubble(GameEntityGUID guid, FastForwardTimeBubbleDefinition definition, Empire empire, GameNode node) : base(guid, definition, empire, node)
    {
    }
    
    public FastForwardTimeBubble() : base()
    {
    }
    
    public override void Load(Empire empire)
    {
        base.Load(empire);
        if (GameNode != null)
        {
            // Release turns this flag off again, so the effect lasts only while the bubble is
            // loaded.
            GameNode.RefillMovementPoints = true;
        }
    }
    
    public override void Release()
    {
        if (GameNode != null)
        {
            GameNode.RefillMovementPoints = false;
        }

        base.Release();
    }
    
    protected override void OnDockedFleetCollectionChange(Fleet fleet, CollectionChangeAction action)
    {
        base.OnDockedFleetCollectionChange(fleet, action);
        if (action == CollectionChangeAction.Add && fleet.AssignedHero != null)
        {
            fleet.AssignedHero.SetAssignmentCooldown(0f);
        }
    }
    
    /// <summary>
    /// Systems entering the bubble are watched for refreshes so the mirrored improvement follows
    /// queue changes. Systems leaving are unwatched and updated with creation disallowed, which
    /// only removes any existing improvement.
    /// </summary>
    protected override void OnColonizedStarSystemCollectionChange(ColonizedStarSystem colonizedStarSystem, CollectionChangeAction action)
    {
        base.OnColonizedStarSystemCollectionChange(colonizedStarSystem, action);
        if (action == CollectionChangeAction.Add)
        {
            colonizedStarSystem.Refreshed += ColonizedStarSystem_Refreshed;
            UpdateFastForwardedImprovement(colonizedStarSystem, true);
            if (colonizedStarSystem.AssignedHero != null)
            {
                colonizedStarSystem.AssignedHero.SetAssignmentCooldown(0f);
            }
        }
        else if (action == CollectionChangeAction.Remove)
        {
            colonizedStarSystem.Refreshed -= ColonizedStarSystem_Refreshed;
            UpdateFastForwardedImprovement(colonizedStarSystem, false);
        }
    }
    
    /// <summary>
    /// Looks at the construction at the front of the system's queue. If creation is allowed and
    /// that construction's prerequisites still hold, and its first additional id already equals the
    /// system's improvement id, nothing changes. Otherwise the existing improvement, if any, is
    /// destroyed, a new one is created when creation is still allowed and the construction has
    /// additional ids, and the empire is refreshed. Destroyed systems and systems without a queue
    /// are skipped.
    /// </summary>
    private void UpdateFastForwardedImprovement(ColonizedStarSystem colonizedStarSystem, bool allowCreation = true)
    {
        if (colonizedStarSystem.Destroyed)
        {
            return;
        }

        DepartmentOfIndustry departmentOfIndustry = colonizedStarSystem.Empire.GetAgency<DepartmentOfIndustry>();
        Game.AssertNotNull(departmentOfIndustry);
        ConstructionQueue constructionQueue = departmentOfIndustry.GetConstructionQueue(colonizedStarSystem.GUID);
        if (constructionQueue == null)
        {
            return;
        }

        Construction construction = constructionQueue.Peek();
        if (construction != null && allowCreation)
        {
            allowCreation &= PrerequisiteHelper.CheckPrerequisites(construction.ConstructionContext.SimulationObject, construction.ConstructibleElement, ConstructionFlags.Prerequisite);
        }

        if (allowCreation && construction != null && construction.AdditionalGUIDs.Length >= 1 && construction.AdditionalGUIDs[0] == colonizedStarSystem.FastForwardedImprovementGUID)
        {
            return;
        }

        if (colonizedStarSystem.FastForwardedImprovementGUID.IsValid)
        {
            colonizedStarSystem.DestroyFastForwardedImprovement();
        }

        if (construction != null && allowCreation && construction.AdditionalGUIDs.Length > 0)
        {
            colonizedStarSystem.CreateFastForwardedImprovement(construction);
        }

        ((SimulationObjectWrapper)colonizedStarSystem.Empire).Refresh(false);
    }
    
    /// <summary>
    /// The flag blocks nested calls: if the update itself makes the system raise Refreshed again,
    /// that inner call returns at once instead of repeating the update.
    /// </summary>
    private void ColonizedStarSystem_Refreshed(object sender)
    {
        if (alreadyRefreshing)
        {
            return;
        }

        ColonizedStarSystem colonizedStarSystem = sender as ColonizedStarSystem;
        Game.AssertNotNull(colonizedStarSystem);
        alreadyRefreshing = true;
        UpdateFastForwardedImprovement(colonizedStarSystem, true);
        alreadyRefreshing = false;
    }
    
    private bool alreadyRefreshing;
}
/// <summary>
/// Creates fast-forward bubbles; the created and destroyed hooks only defer to the base definition.
/// </summary>
public class FastForwardTimeBubbleDefinition : TimeBubbleDefinition
{
    public FastForwardTimeBubbleDefinition() : base()
    {
    }
    
    public override TimeBubble CreateTimeBubble(GameEntityGUID guid, Empire empire, GameNode node)
    {
        return new FastForwardTimeBubble(guid, this, empire, node);
    }
    
    public override void OnBubbleCreated(TimeBubble timeBubble)
    {
        base.OnBubbleCreated(timeBubble);
    }
    
    public override void OnBubbleDestroyed(TimeBubble timeBubble)
    {
        base.OnBubbleDestroyed(timeBubble);
    }
}
/// <summary>
/// Locks the node and every entity docked on it while loaded, and locks fleets as they dock.
/// Spaceport checks the lock on its own system's node to refuse moves and ships, reporting the
/// system as being frozen.
/// </summary>
public class FreezeTimeBubble : TimeBubble
{
    public FreezeTimeBubble(GameEntityGUID guid, FreezeTimeBubbleDefinition definition, Empire empire, GameNode node) : base(guid, definition, empire, node)
    {
    }
    
    public FreezeTimeBubble() : base()
    {
    }
    
    public override void Load(Empire empire)
    {
        base.Load(empire);
        if (GameNode != null)
        {
            GameNode.IsLocked = true;
            // Entities already docked when the bubble loads are locked here; later arrivals are
            // handled by OnDockedFleetCollectionChange.
            for (int index = 0; index < GameNode.DockedEntities.Count; index++)
            {
                GameNode.DockedEntities[index].IsLocked = true;
            }
        }
    }
    
    /// <summary>
    /// Unlocks the node and every entity docked at release time before the base release.
    /// </summary>
    public override void Release()
    {
        if (GameNode != null)
        {
            GameNode.IsLocked = false;
            for (int index = 0; index < GameNode.DockedEntities.Count; index++)
            {
                GameNode.DockedEntities[index].IsLocked = false;
            }
        }

        base.Release();
    }
    
    /// <summary>
    /// A fleet is locked on arrival and unlocked on leaving, so a fleet that leaves during the
    /// freeze moves freely again.
    /// </summary>
    protected override void OnDockedFleetCollectionChange(Fleet fleet, CollectionChangeAction action)
    {
        base.OnDockedFleetCollectionChange(fleet, action);
        if (action == CollectionChangeAction.Add)
        {
            fleet.IsLocked = true;
        }
        else if (action == CollectionChangeAction.Remove)
        {
            fleet.IsLocked = false;
        }
    }
}
/// <summary>
/// Creates freeze bubbles for a given entity id, empire and node.
/// </summary>
public class FreezeTimeBubbleDefinition : TimeBubbleDefinition
{
    public FreezeTimeBubbleDefinition() : base()
    {
    }
    
    public override TimeBubble CreateTimeBubble(GameEntityGUID guid, Empire empire, GameNode node)
    {
        return new FreezeTimeBubble(guid, this, empire, node);
    }
}
/// <summary>
/// Registers itself on its node while loaded and clears that reference on release, so the node
/// holds at most this bubble's reference during its lifetime.
/// </summary>
public class RollbackTimeBubble : TimeBubble
{
    public RollbackTimeBubble(GameEntityGUID guid, RollbackTimeBubbleDefinition definition, Empire empire, GameNode node) : base(guid, definition, empire, node)
    {
    }
    
    public RollbackTimeBubble() : base()
    {
    }
    
    public override void Load(Empire empire)
    {
        base.Load(empire);
        if (GameNode != null)
        {
            GameNode.RollbackTimeBubble = this;
        }
    }
    
    public override void Release()
    {
        if (GameNode != null)
        {
            GameNode.RollbackTimeBubble = null;
        }

        base.Release();
    }
}
/// <summary>
/// Creates rollback bubbles for a given entity id, empire and node.
/// </summary>
public class RollbackTimeBubbleDefinition : TimeBubbleDefinition
{
    public RollbackTimeBubbleDefinition() : base()
    {
    }
    
    public override TimeBubble CreateTimeBubble(GameEntityGUID guid, Empire empire, GameNode node)
    {
        return new RollbackTimeBubble(guid, this, empire, node);
    }
}
