/*
 * Models a special star-system node whose gameplay effect is carried by simulation objects. One
 * effect object is built on Load, attached to the galaxy, and moved under the influencing system's
 * simulation object when that system changes. Each hacking beacon gets its own copy, hung under
 * the beacon. UpdateEffectMultiplier recomputes a shared multiplier from fleets docked here that
 * belong to the influencing empire, and writes it to the main and beacon objects whenever docking
 * or influence changes. Release disposes all of them. Serialization keeps a pre-version-1 path
 * that skips StarSystemNode data and rebuilds the star-system simulation object afterwards.
 */
using System;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Represents a special node in the star system.
/// </summary>
[SerializationVersion(1u)]
public class SpecialNode : StarSystemNode
{
    public event EventHandler OnDisplacementSource;

    public event EventHandler OnDisplacementTarget;

    /// <summary>
    /// Built in Load and owned by this node until Release disposes it; parented to the galaxy or to
    /// the influencing system's simulation object.
    /// </summary>
    private SimulationObject effectSimulationObject;
    /// <summary>
    /// One effect object per hacking beacon, keyed by beacon GUID, each a child of that beacon's
    /// simulation object.
    /// </summary>
    private Dictionary<GameEntityGUID, SimulationObject> beaconEffectSimulationObjects = new Dictionary<GameEntityGUID, SimulationObject>();
    /// <summary>
    /// Set in Load and cleared in Release; BuildEffectSimulationObject needs it, so effect objects
    /// can only be built while the node is loaded.
    /// </summary>
    private Galaxy galaxy;


    public SpecialNode(GameEntityGUID guid, NodePosition nodePosition, UnityEngine.Vector3 galaxyPosition, float orbitRadius, StaticString name, SpecialNodeDefinition definition, Constellation constellation)
    : base(guid, nodePosition, galaxyPosition, orbitRadius, name, constellation, definition)
    {
    }

    protected SpecialNode()
    {
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        // Version 1 and later data was written through StarSystemNode; older data only went
        // through GameNode, so the star-system fields get default values instead.
        uint version = versionProvider.GetVersionNumber();
        if (version >= 1u)
        {
            base.SerializeAttributes(serializer, versionProvider);
        }
        else
        {
            this.GameNode_SerializeAttributes(serializer, versionProvider);
            // Old saves carry no home-system index, so -1 is used for no home empire and the quest
            // rank starts at zero.
            this.HomeSystemEmpireIndex = -1;
            this.QuestNodeRank = 0f;
        }
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        uint version = versionProvider.GetVersionNumber();
        if (version >= 1u)
        {
            base.SerializeElements(serializer, versionProvider);
        }
        else
        {
            this.GameNode_SerializeElements(serializer, versionProvider);
        }
        // Name is read or written after the base elements in both paths, so its position in the
        // stream is the same for old and new versions.
        this.Name = serializer.SerializeElement<StaticString>("Name", this.Name);
        if (version < 1u)
        {
            // Old saves skipped StarSystemNode element serialization, so the star-system
            // simulation object is built here once the elements are restored.
            this.BuildStarSystemSimulationObject();
        }
    }

    /// <summary>
    /// Serializes the visibility condition element for this instance.
    /// </summary>
    protected override void SerializeVisibilityCondition(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // The definition is stored as a database reference under the "Definition" element; on load
        // the returned serializer's Element is looked up from the SpecialNodeDefinition database.
        DatabaseElementSerializer<SpecialNodeDefinition> nodeVisibilityConditionsDefinitionSerializer = new DatabaseElementSerializer<SpecialNodeDefinition>(this.SpecialNodeDefinition, Databases.GetDatabase<SpecialNodeDefinition>(false));
        nodeVisibilityConditionsDefinitionSerializer = serializer.SerializeElement<DatabaseElementSerializer<SpecialNodeDefinition>>("Definition", nodeVisibilityConditionsDefinitionSerializer);
        this.NodeVisibilityConditionsDefinition = nodeVisibilityConditionsDefinitionSerializer.Element;
        // SpecialNodeDefinition is a safe cast, so this assert also fails when the stored
        // definition is some other NodeVisibilityConditionsDefinition.
        Game.AssertNotNull(this.SpecialNodeDefinition);
    }

    public SpecialNodeDefinition SpecialNodeDefinition
    {
        get
        {
            // Yields null when the base definition is not a SpecialNodeDefinition; several methods
            // below use it without a null check.
            return this.NodeVisibilityConditionsDefinition as SpecialNodeDefinition;
        }
    }

    public override StaticString Name { get; set; }

    public override void Load(Galaxy galaxy)
    {
        base.Load(galaxy);

        this.galaxy = galaxy;
        // galaxy must be assigned first because BuildEffectSimulationObject attaches the new
        // object to the galaxy's simulation object.
        this.effectSimulationObject = this.BuildEffectSimulationObject();
    }

    public override void Release()
    {
        if (this.effectSimulationObject != null)
        {
            this.effectSimulationObject.Dispose();
            this.effectSimulationObject = null;
        }

        // Beacon effects are disposed without being detached from their beacons;
        // RemoveHackingBeacon is the path that also calls RemoveChild.
        foreach (KeyValuePair<GameEntityGUID, SimulationObject> pair in this.beaconEffectSimulationObjects)
        {
            pair.Value.Dispose();
        }

        this.beaconEffectSimulationObjects.Clear();
        this.galaxy = null;

        base.Release();
    }

    /// <summary>
    /// Registered as the NodeType variable when the encounter arena prerequisites are evaluated.
    /// </summary>
    private static StaticString nodeType = "SpecialNode";
    /// <summary>
    /// Name of the simulation descriptor looked up and added first to every effect object.
    /// </summary>
    private static StaticString effectClass = "ClassSpecialNodeEffect";

    #region IPropertyEvaluatorContext

    /// <summary>
    /// Maps this node to the "ClassSpecialNode" mapping for property evaluation, whatever its
    /// definition.
    /// </summary>
    public override bool TryResolve(out string mappingName)
    {
        mappingName = "ClassSpecialNode";
        return true;
    }

    #endregion

    #region INodeInterpreterContext

    public override bool TryResolve(out InterpreterContext context)
    {
        context = new InterpreterContext();
        context.Register("GUID", this.GUID);
        context.Register("LocalizedName", this.LocalizedName);

        const string Category = "CategorySpecialNode";
        // Strips the fixed prefix from the definition category: for example
        // "CategorySpecialNodeFoo" becomes "Foo", registered both as Category and as Type.
        string categorySuffix = this.SpecialNodeDefinition.Category;
        Game.Assert(categorySuffix.StartsWith(Category), "'{0}' doesn't start with '{1}'", categorySuffix, Category);
        categorySuffix = categorySuffix.Remove(0, Category.Length);

        context.Register("Category", categorySuffix);
        context.Register("Type", categorySuffix);

        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        Game.AssertNotNull(playerControllerRepositoryService);
        Game.AssertNotNull(playerControllerRepositoryService.ActivePlayerController);
        // Exploration state is taken from the active player's empire, so an active player
        // controller must exist when this context is resolved.
        context.Register("ExplorationState", this.Exploration[(Empire)playerControllerRepositoryService.ActivePlayerController.Empire]);

        return true;
    }

    #endregion

    public override void SetSystemWhichInfluences(ColonizedStarSystem systemWhichInfluences)
    {
        // Ownership events compare empires, not systems, so switching between two systems of the
        // same empire raises neither event.
        Empire previousSystemOwner = this.SystemWhichInfluences != null ? this.SystemWhichInfluences.Empire : null;
        Empire newSystemOwner = systemWhichInfluences != null ? systemWhichInfluences.Empire : null;
        if (previousSystemOwner != newSystemOwner)
        {
            if (previousSystemOwner != null)
            {
                IEventService eventService = Services.GetService<IEventService>();
                Game.AssertNotNull(eventService);
                eventService.Notify(new EventSpecialNodeLost(previousSystemOwner, newSystemOwner, this));
            }

            // The owned event also needs the new system's GUID to differ from the stored
            // systemWhichInfluencesGUID field.
            if (newSystemOwner != null && systemWhichInfluences.GUID != this.systemWhichInfluencesGUID)
            {
                IEventService eventService = Services.GetService<IEventService>();
                Game.AssertNotNull(eventService);
                eventService.Notify(new EventSpecialNodeOwned(newSystemOwner, previousSystemOwner, this));
            }
        }

        // Computed before the base call, because after it SystemWhichInfluences already holds the
        // new value.
        bool systemChanged = systemWhichInfluences != this.SystemWhichInfluences;
        if (this.SystemWhichInfluences != null && systemChanged)
        {
            // While the old system is still current, the effect object is hung back under the
            // galaxy and the old empire refreshed so it stops applying there; if the new value is
            // null it stays under the galaxy.
            this.galaxy.SimulationObject.AddChild(this.effectSimulationObject);
            this.SystemWhichInfluences.Empire.Refresh(true);
        }

        base.SetSystemWhichInfluences(systemWhichInfluences);

        if (this.SystemWhichInfluences != null && systemChanged)
        {
            // The multiplier is recomputed for the new owner's docked fleets before the effect
            // object is attached to the new system and that empire is refreshed.
            this.UpdateEffectMultiplier();

            this.SystemWhichInfluences.SimulationObject.AddChild(this.effectSimulationObject);
            this.SystemWhichInfluences.Empire.Refresh(true);
        }
    }

    public override void AddHackingBeacon(HackingBeacon beacon)
    {
        // The base registration runs before the duplicate check, so a beacon added twice still
        // reaches the base while only the first one gets an effect object.
        base.AddHackingBeacon(beacon);

        if (this.beaconEffectSimulationObjects.ContainsKey(beacon.GUID))
        {
            Game.LogError("Beacon#{0} is already registered on {1}", beacon.GUID, this);
            return;
        }

        // Each beacon effect is named after this node's GUID plus the beacon's, e.g.
        // "SpecialNodeEffect#<node> (Beacon#<beacon>)".
        SimulationObject effectSimulationObject = this.BuildEffectSimulationObject(" (Beacon#" + beacon.GUID + ")");
        this.beaconEffectSimulationObjects.Add(beacon.GUID, effectSimulationObject);
        // The effect object is first parented to the galaxy inside BuildEffectSimulationObject and
        // then added as a child of the beacon.
        beacon.SimulationObject.AddChild(effectSimulationObject);
    }

    public override void RemoveHackingBeacon(HackingBeacon beacon)
    {
        base.RemoveHackingBeacon(beacon);

        SimulationObject effectSimulationObject;
        // A beacon with no effect object, such as one rejected above as a duplicate, needs no
        // cleanup beyond the base call.
        if (!this.beaconEffectSimulationObjects.TryGetValue(beacon.GUID, out effectSimulationObject))
        {
            return;
        }

        this.beaconEffectSimulationObjects.Remove(beacon.GUID);
        beacon.SimulationObject.RemoveChild(effectSimulationObject);
        effectSimulationObject.Dispose();
    }

    public override void DockEntity(Fleet entity, bool fireEvents = true)
    {
        base.DockEntity(entity, fireEvents);

        // Each docked-fleet descriptor is added to the fleet; these all carry the
        // DockedDescriptorType type checked in the definition, which is what UndockEntity removes
        // by.
        for (int i = 0; i < this.SpecialNodeDefinition.DockedFleetsSimulationDescriptors.Length; i++)
        {
            entity.AddDescriptor(this.SpecialNodeDefinition.DockedFleetsSimulationDescriptors[i], false);
        }

        if (this.SystemWhichInfluences != null)
        {
            this.UpdateEffectMultiplier();
        }

        // The fleet's empire is refreshed even when no system influences this node.
        entity.Empire.Refresh(true);
    }

    public override void UndockEntity(Fleet entity)
    {
        base.UndockEntity(entity);

        // A destroyed fleet keeps its descriptors; only surviving fleets lose the docked type and
        // are refreshed.
        if (!entity.IsDestroyed)
        {
            entity.RemoveDescriptorByType(SpecialNodeDefinition.DockedDescriptorType);

            entity.Refresh(false);
        }

        if (this.SystemWhichInfluences != null)
        {
            // The multiplier must be recomputed without the departed fleet while a system
            // influences the node; the fleet's empire is refreshed only in that case.
            this.UpdateEffectMultiplier();

            entity.Empire.Refresh(true);
        }
    }

    public override void NotifyDockedFleetsModified()
    {
        base.NotifyDockedFleetsModified();

        // With no influencing system there is no empire to compare fleets against, so the
        // multiplier is left unchanged.
        if (this.SystemWhichInfluences == null)
        {
            return;
        }

        this.UpdateEffectMultiplier();

        this.SystemWhichInfluences.Empire.Refresh(false);
    }

    public override IEnumerable<EncounterEntityDefinition> GetEncounterEntities()
    {
        // Encounter entities from the base come first, followed by those of the definition.
        foreach (EncounterEntityDefinition entity in base.GetEncounterEntities())
        {
            yield return entity;
        }

        foreach (EncounterEntityDefinition entity in this.SpecialNodeDefinition.GetEncounterEntities())
        {
            yield return entity;
        }

        yield break;
    }

    public override IEnumerable<SimulationDescriptor> GetEncounterGlobalEffectDescriptors()
    {
        // Base global effect descriptors come first, followed by those of the definition.
        foreach (SimulationDescriptor descriptor in base.GetEncounterGlobalEffectDescriptors())
        {
            yield return descriptor;
        }

        foreach (SimulationDescriptor descriptor in this.SpecialNodeDefinition.GetEncounterGlobalEffectDescriptors())
        {
            yield return descriptor;
        }

        yield break;
    }

    /// <summary>
    /// Raises OnDisplacementSource with empty event args; no-op when nobody is subscribed.
    /// </summary>
    public void NotifyDisplacementSource()
    {
        if (this.OnDisplacementSource != null)
        {
            this.OnDisplacementSource(this, new EventArgs());
        }
    }

    /// <summary>
    /// Raises OnDisplacementTarget with empty event args; no-op when nobody is subscribed.
    /// </summary>
    public void NotifyDisplacementTarget()
    {
        if (this.OnDisplacementTarget != null)
        {
            this.OnDisplacementTarget(this, new EventArgs());
        }
    }

    protected override void InitEncounterArenaSelectionVariationMaxRegistryKey()
    {
        if (this.SpecialNodeDefinition != null)
        {
            // Builds a per-definition registry key from the shared path, the definition name and
            // the shared suffix; it is kept only if the registry has a value for it.
            this.encounterArenaBackgroundVariationMaxRegistryKey = ((StaticString)(GameNode.ArenaBackgroundVariationMaxPath + this.SpecialNodeDefinition.Name + GameNode.ArenaBackgroundVariationMaxSuffix));
            int variationMax = 0;
            if (Cyrotor.Unity.Framework.Application.Registry.TryGetValue(this.encounterArenaBackgroundVariationMaxRegistryKey, out variationMax))
            {
                return;
            }
        }

        // Reached when there is no definition or the per-definition key has no registry entry, so
        // every special node falls back to the shared special-node key.
        this.encounterArenaBackgroundVariationMaxRegistryKey = GameNode.SpecialNodeArenaBackgroundVariationMaxKey;
    }

    protected override void InitEncounterArenaSelectionPrerequisiteContext()
    {
        this.encounterArenaSelectionPrerequisiteContext.InterpreterContext.Register("NodeType", nodeType);

        if (this.SpecialNodeDefinition != null)
        {
            const string BaseCategory = "SpecialNode";
            string specialTypeSuffix = this.SpecialNodeDefinition.Name;
            Game.Assert(specialTypeSuffix.StartsWith(BaseCategory), "'{0}' doesn't start with '{1}'", specialTypeSuffix, BaseCategory);
            // Drops the "SpecialNode" prefix from the definition name, so "SpecialNodeFoo" is
            // registered as SpecialType "Foo".
            specialTypeSuffix = specialTypeSuffix.Remove(0, BaseCategory.Length);

            this.encounterArenaSelectionPrerequisiteContext.InterpreterContext.Register("SpecialType", specialTypeSuffix);
        }
        else
        {
            this.encounterArenaSelectionPrerequisiteContext.InterpreterContext.Register("SpecialType", string.Empty);
        }

        // The variation is zero-padded to two digits, e.g. 3 becomes "03".
        this.encounterArenaSelectionPrerequisiteContext.InterpreterContext.Register("Variation", this.encounterArenaSelectionVariation.ToString("D2"));
    }

    protected override void NotifyDiscovery(Empire empire, EntityExploration.State previousState)
    {
        base.NotifyDiscovery(empire, previousState);

        IEventService eventService = Services.GetService<IEventService>();

        // The discovered event is sent on every call, while the revealed event below goes out only
        // when the state crosses into Revealed or beyond.
        eventService.Notify(new EventSpecialNodeDiscovered(empire, this, previousState));
        if (previousState < EntityExploration.State.Revealed
            && this.Exploration.GetState(empire) >= EntityExploration.State.Revealed)
        {
            eventService.Notify(new EventSpecialNodeRevealed(empire, this));
        }
    }

    private SimulationObject BuildEffectSimulationObject(string suffix = null)
    {
        // The optional suffix keeps the main effect object and each beacon copy distinct by name.
        var simulationObject = new SimulationObject("SpecialNodeEffect#" + this.GUID + (suffix ?? string.Empty));
        this.galaxy.SimulationObject.AddChild(simulationObject);

        IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
        Game.AssertNotNull(simulationDescriptorDatabase);

        SimulationDescriptor simulationDescriptor = null;
        // A missing class descriptor is logged as a data error, but the object is still built with
        // the definition's own descriptors.
        if (simulationDescriptorDatabase.TryGetValue(effectClass, out simulationDescriptor))
        {
            simulationObject.AddDescriptor(simulationDescriptor);
        }
        else
        {
            Data.LogError("The descriptor '{0}' cannot be found in the database", effectClass);
        }

        for (int i = 0; i < this.SpecialNodeDefinition.SimulationDescriptors.Length; i++)
        {
            simulationObject.AddDescriptor(this.SpecialNodeDefinition.SimulationDescriptors[i]);
        }

        return simulationObject;
    }

    private void UpdateEffectMultiplier()
    {
        // The multiplier starts at 1 and adds each matching fleet's value: two fleets of the
        // influencing empire at 0.5 each give 2, while fleets of other empires add nothing.
        float effectMultiplier = 1f;
        for (int i = 0; i < this.DockedEntities.Count; i++)
        {
            Fleet fleet = this.DockedEntities[i];
            if (fleet.Empire != this.SystemWhichInfluences.Empire)
            {
                continue;
            }

            // Each counted fleet is refreshed before its multiplier property is read.
            fleet.Refresh(true);
            effectMultiplier += fleet.GetPropertyValue(SimulationProperties.Fleet.SpecialNodeEffectMultiplier);
        }

        this.effectSimulationObject.SetPropertyBaseValue(SimulationProperties.Fleet.SpecialNodeEffectMultiplier, effectMultiplier);
        // Beacon effects receive the same multiplier as the main effect object.
        foreach (KeyValuePair<GameEntityGUID, SimulationObject> pair in this.beaconEffectSimulationObjects)
        {
            pair.Value.SetPropertyBaseValue(SimulationProperties.Fleet.SpecialNodeEffectMultiplier, effectMultiplier);
        }
    }
}
