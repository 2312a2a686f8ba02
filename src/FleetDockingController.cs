/*
 * Groups the fleets docked at a galaxy node into visual docking slots. Each empire gets one slot
 * for its manual fleets and one for its automated fleets, and an attached mothership gets its own
 * slot. Ignite subscribes to dock, fleet, node-visibility and displacement events, and Release
 * undoes those subscriptions and destroys the slots. Most structural changes funnel into
 * RefreshFleetPositions, which empties every slot, reassigns the docked fleets, places the slots
 * on a ring 36 degrees apart, and then refreshes slot visibility and the mothership slot. Fleets
 * of other empires are grouped under their DisplayedEmpire as seen by the active player. Slot
 * selection and fleet arrivals or departures drive the cursor service.
 */
#define ENABLE_DIAGNOSTICS

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

/// <summary>
/// Relies on the base controller for Dock, the dockedGalaxyEntities list, and plain
/// DockGalaxyEntity/UndockGalaxyEntity that skip this class's extra bookkeeping.
/// </summary>
public class FleetDockingController : DockingController<Fleet, GalaxyFleet>, IFleetDockingController, IDockingController<Fleet, GalaxyFleet>
{
    /// <summary>
    /// Slots for non-automated fleets, looked up by empire. The list index decides each slot's ring
    /// angle (36 degrees times the index). The list is null until Ignite runs, and slots are only
    /// removed in Release.
    /// </summary>
    protected List<DockingSlotCursorTarget> activeDockingSlots;

    /// <summary>
    /// Created lazily once a mothership with an empire is attached. After a detach it is cleared
    /// and hidden but kept until Release.
    /// </summary>
    protected DockingSlotCursorTarget mothershipDockingSlot;

    /// <summary>
    /// Slots for automated fleets, looked up by empire. Each one is placed beside its empire's
    /// active slot when that slot is active, otherwise at the next free ring index after the active
    /// slots.
    /// </summary>
    protected List<DockingSlotCursorTarget> automatedDockingSlots;

    /// <summary>
    /// The three prefab caches are static, so every controller shares the loaded assets. If
    /// Resources.Load returns null, the getter tries again on the next access.
    /// </summary>
    private static UnityEngine.Object dockingSlotPrefab = null;

    private static UnityEngine.Object mothershipDockingSlotPrefab;

    private static UnityEngine.Object automatedDockingSlotPrefab;

    /// <summary>
    /// Held weakly and nulled in Release. Handlers that can run late check it before use.
    /// </summary>
    private Cyrotor.WeakReference<IPlayerControllerRepositoryService> playerControllerRepositoryService;

    /// <summary>
    /// Release clears only this wrapper's Target and keeps the wrapper itself, unlike the player
    /// service reference, which is nulled outright.
    /// </summary>
    private Cyrotor.WeakReference<ICursorService> cursorService;

    /// <summary>
    /// The dock cast to GameNode in Ignite. RefreshSlotsVisibility asserts it is non-null.
    /// </summary>
    private GameNode node;

    /// <summary>
    /// Fleets whose VisualChanged, CompositionChanged and FleetActionStatusChanged events this
    /// controller subscribed to. Release uses it to unsubscribe exactly those fleets.
    /// </summary>
    private List<Fleet> fleets = new List<Fleet>();

    public static UnityEngine.Object DockingSlotPrefab
    {
        get
        {
            if (FleetDockingController.dockingSlotPrefab == null)
            {
                FleetDockingController.dockingSlotPrefab = Resources.Load("Prefabs/Game/Dock/DockingSlotWithHangar");
            }
            return FleetDockingController.dockingSlotPrefab;
        }
    }

    public static UnityEngine.Object MothershipDockingSlotPrefab
    {
        get
        {
            if (FleetDockingController.mothershipDockingSlotPrefab == null)
            {
                FleetDockingController.mothershipDockingSlotPrefab = Resources.Load("Prefabs/Game/Dock/DockingSlot");
            }
            return FleetDockingController.mothershipDockingSlotPrefab;
        }
    }

    public static UnityEngine.Object AutomatedDockingSlotPrefab
    {
        get
        {
            if (FleetDockingController.automatedDockingSlotPrefab == null)
            {
                FleetDockingController.automatedDockingSlotPrefab = Resources.Load("Prefabs/Game/Dock/DockingSlot");
            }
            return FleetDockingController.automatedDockingSlotPrefab;
        }
    }

    public GalaxyFleet MothershipGalaxyFleet
    {
        get;
        private set;
    }

    public GalaxyFleet FollowedGalaxyFleet
    {
        get;
        private set;
    }

    /// <summary>
    /// Yields active slots, then automated slots, then the mothership slot. The lists are read by
    /// index, so a slot added while a caller is still iterating is also yielded.
    /// </summary>
    public IEnumerable<DockingSlotCursorTarget> DockingSlots
    {
        get
        {
            if (this.activeDockingSlots != null)
            {
                for (int i = 0; i < this.activeDockingSlots.Count; i++)
                {
                    yield return this.activeDockingSlots[i];
                }
            }

            if (this.automatedDockingSlots != null)
            {
                for (int i = 0; i < this.automatedDockingSlots.Count; i++)
                {
                    yield return this.automatedDockingSlots[i];
                }
            }

            if (this.mothershipDockingSlot != null)
            {
                yield return this.mothershipDockingSlot;
            }
        }
    }

    /// <summary>
    /// Both slot lists and the service references are set up before base.Ignite runs. Any
    /// DockGalaxyEntity call reaching this controller ends in RefreshFleetPositions, which
    /// dereferences all of them.
    /// </summary>
    public override IEnumerator Ignite(IDock<Fleet> dock)
    {
        this.activeDockingSlots = new List<DockingSlotCursorTarget>();
        this.automatedDockingSlots = new List<DockingSlotCursorTarget>();
        this.playerControllerRepositoryService = Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
        this.cursorService = Services.GetServiceWeakRef<ICursorService>();
        // Fleets docked later arrive through this event. The loop below covers the fleets already
        // docked.
        dock.OnDockedEntitiesCollectionChanged += new CollectionChangeEventHandler(this.Dock_OnDockedEntitiesCollectionChanged);

        int i = 0;
        while (i < dock.DockedEntities.Count)
        {
            Fleet fleet = dock.DockedEntities[i];
            // Null entries are skipped, so they are never tracked or unsubscribed.
            if (fleet != null)
            {
                this.fleets.Add(fleet);
                fleet.VisualChanged += this.Fleet_VisualChanged;
                fleet.CompositionChanged += this.Fleet_CompositionChanged;
                fleet.FleetActionStatusChanged += this.Fleet_FleetActionStatusChanged;
            }

            i++;
        }

        // For a dock that is not a GameNode, node stays null, so no visibility or displacement
        // hooks are attached.
        this.node = dock as GameNode;
        if (this.node != null)
        {
            this.node.Visibility.OnLayerChanged += new EventHandler<EntityVisibilityLayerChangedEventArgs>(this.NodeVisibility_OnLayerChanged);
            SpecialNode specialNode = this.node as SpecialNode;
            if (specialNode != null)
            {
                // Being either the source or the target of a displacement triggers the same full
                // relayout.
                specialNode.OnDisplacementSource += this.SpecialNode_OnDisplacement;
                specialNode.OnDisplacementTarget += this.SpecialNode_OnDisplacement;
            }
        }

        yield return base.Ignite(dock);
        yield break;
    }

    /// <summary>
    /// Undoes Ignite in reverse. Tracked fleets are unsubscribed, then the dock and node hooks are
    /// removed, then every slot is released and its GameObject destroyed. The slot lists are
    /// cleared but stay non-null.
    /// </summary>
    public override void Release()
    {
        base.Release();

        int i = 0;
        while (i < this.fleets.Count)
        {
            Fleet value = this.fleets[i];
            // Removing a new delegate built from the same method cancels the method-group
            // subscription added earlier, because delegate equality compares target and method.
            value.VisualChanged -= new EventHandler(this.Fleet_VisualChanged);
            value.CompositionChanged -= new EventHandler(this.Fleet_CompositionChanged);
            value.FleetActionStatusChanged -= new EventHandler(this.Fleet_FleetActionStatusChanged);

            i++;
        }

        this.fleets.Clear();
        if (base.Dock != null)
        {
            base.Dock.OnDockedEntitiesCollectionChanged -= new CollectionChangeEventHandler(this.Dock_OnDockedEntitiesCollectionChanged);
        }

        if (this.node != null)
        {
            SpecialNode specialNode = this.node as SpecialNode;
            if (specialNode != null)
            {
                specialNode.OnDisplacementSource -= this.SpecialNode_OnDisplacement;
                specialNode.OnDisplacementTarget -= this.SpecialNode_OnDisplacement;
            }

            this.node.Visibility.OnLayerChanged -= new EventHandler<EntityVisibilityLayerChangedEventArgs>(this.NodeVisibility_OnLayerChanged);
            this.node = null;
        }

        if (this.activeDockingSlots != null)
        {
            for (int f = 0; f < this.activeDockingSlots.Count; f++)
            {
                this.activeDockingSlots[f].Release();
                UnityEngine.Object.Destroy(this.activeDockingSlots[f].gameObject);
            }

            this.activeDockingSlots.Clear();
        }

        if (this.mothershipDockingSlot != null)
        {
            this.mothershipDockingSlot.Release();
            UnityEngine.Object.Destroy(this.mothershipDockingSlot.gameObject);
            this.mothershipDockingSlot = null;
        }

        if (this.automatedDockingSlots != null)
        {
            for (int g = 0; g < this.automatedDockingSlots.Count; g++)
            {
                this.automatedDockingSlots[g].Release();
                UnityEngine.Object.Destroy(this.automatedDockingSlots[g].gameObject);
            }

            this.automatedDockingSlots.Clear();
        }

        this.MothershipGalaxyFleet = null;
        this.FollowedGalaxyFleet = null;
        this.playerControllerRepositoryService = null;
        this.cursorService.Target = null;
    }

    /// <summary>
    /// If the entity is the attached mothership, base docking is skipped with a warning. Its
    /// controller notification, event subscriptions and relayout still happen.
    /// </summary>
    public override void DockGalaxyEntity(GalaxyFleet entity)
    {
        if (this.MothershipGalaxyFleet == entity)
        {
            View.LogWarning("{0} is attached to the system but is docking. Skipping it.", new object[]
            {
                entity.name
            });
        }
        else
        {
            base.DockGalaxyEntity(entity);
        }

        entity.OnDockToController();
        entity.OnVisibilityChanged += new EventHandler(this.GalaxyFleet_OnVisibilityChanged);
        entity.Fleet.EmpireChanged += new EventHandler<EventArgs>(this.Fleet_EmpireChanged);
        this.RefreshFleetPositions();
    }

    /// <summary>
    /// Clears the mothership reference when that fleet undocks, so RefreshMothershipDockingSlot
    /// will then hide the mothership slot.
    /// </summary>
    public override void UndockGalaxyEntity(GalaxyFleet entity)
    {
        base.UndockGalaxyEntity(entity);
        if (this.MothershipGalaxyFleet == entity)
        {
            this.MothershipGalaxyFleet = null;
        }

        entity.OnUndockFromController();
        entity.OnVisibilityChanged -= new EventHandler(this.GalaxyFleet_OnVisibilityChanged);
        entity.Fleet.EmpireChanged -= new EventHandler<EventArgs>(this.Fleet_EmpireChanged);
        this.RefreshFleetPositions();
    }

    /// <summary>
    /// Picks the empire a fleet is grouped under. The active player's own fleets use the real
    /// empire; any other fleet uses its DisplayedEmpire. A new slot is created if needed, and
    /// creating one triggers a full relayout.
    /// </summary>
    public DockingSlotCursorTarget GetDockingSlotForFleet(Fleet fleet, bool createIFN = true)
    {
        View.Assert(this.playerControllerRepositoryService != null && this.playerControllerRepositoryService.IsAlive);
        Empire empire = this.playerControllerRepositoryService.Target.ActivePlayerController.Empire as Empire;
        Empire empire2 = fleet.Empire;
        if (empire2 != empire)
        {
            empire2 = fleet.DisplayedEmpire;
        }

        // Automated fleets never share a slot with manual fleets of the same empire.
        if (!fleet.IsAutomated)
        {
            return this.GetDockingSlotByEmpire(empire2, createIFN, true);
        }

        return this.GetAutomatedDockingSlotByEmpire(empire2, createIFN, true);
    }

    /// <summary>
    /// Returns the first active slot whose empire matches. With createIFN it creates and appends a
    /// new slot, and it returns null when nothing is found and nothing is created.
    /// RefreshFleetPositions calls this with organizeOnCreation false, which avoids re-entering
    /// itself.
    /// </summary>
    public DockingSlotCursorTarget GetDockingSlotByEmpire(Empire empire, bool createIFN = true, bool organizeOnCreation = false)
    {
        for (int i = 0; i < this.activeDockingSlots.Count; i++)
        {
            if (this.activeDockingSlots[i].Empire == empire)
            {
                return this.activeDockingSlots[i];
            }
        }

        if (createIFN)
        {
            DockingSlotCursorTarget dockingSlotCursorTarget = this.CreateDockingSlotForEmpire(empire);
            if (dockingSlotCursorTarget != null)
            {
                this.activeDockingSlots.Add(dockingSlotCursorTarget);
                if (organizeOnCreation)
                {
                    this.RefreshFleetPositions();
                }

                return dockingSlotCursorTarget;
            }
        }

        return null;
    }

    public DockingSlotCursorTarget GetMothershipDockingSlot()
    {
        return this.mothershipDockingSlot;
    }

    /// <summary>
    /// Toggles every slot's GameObject and registers or unregisters it with the visible-slot
    /// service only when its active state actually changes, so repeated calls do not register a
    /// slot twice. Then each active slot's empire hangar at this node refreshes its visibility.
    /// </summary>
    public virtual void SetVisible(bool visible)
    {
        foreach (DockingSlotCursorTarget dockingSlotCursorTarget in this.DockingSlots)
        {
            if (visible && !dockingSlotCursorTarget.gameObject.activeSelf)
            {
                dockingSlotCursorTarget.gameObject.SetActive(true);
                IVisibleDockingSlotRepositoryService service = Services.GetService<IVisibleDockingSlotRepositoryService>();
                Gui.AssertNotNull(service);
                service.Register(dockingSlotCursorTarget);
            }
            else if (!visible && dockingSlotCursorTarget.gameObject.activeSelf)
            {
                dockingSlotCursorTarget.gameObject.SetActive(false);
                IVisibleDockingSlotRepositoryService service2 = Services.GetService<IVisibleDockingSlotRepositoryService>();
                Gui.AssertNotNull(service2);
                service2.Unregister(dockingSlotCursorTarget);
            }
        }

        for (int i = 0; i < this.activeDockingSlots.Count; i++)
        {
            DockingSlotCursorTarget dockingSlotCursorTarget2 = this.activeDockingSlots[i];
            DepartmentOfDefense agency = dockingSlotCursorTarget2.Empire.GetAgency<DepartmentOfDefense>();
            View.AssertNotNull(agency);
            Hangar hangar = agency.GetHangar(dockingSlotCursorTarget2.GameNode.NodePosition);
            if (hangar != null)
            {
                GalaxyHangar galaxyHangar = GalaxyEntity.GetGalaxyEntity(hangar) as GalaxyHangar;
                if (galaxyHangar != null)
                {
                    galaxyHangar.RefreshVisibility();
                }
            }
        }

        // The relayout runs after activation because automated slot placement checks whether the
        // paired active slot is active in the hierarchy.
        if (visible)
        {
            this.RefreshFleetPositions();
        }
    }

    /// <summary>
    /// Does nothing if a mothership is already attached. The mothership is removed through the base
    /// undock, not the override, so the fleet leaves the ordinary docked list but keeps its
    /// visibility and empire subscriptions and receives no OnUndockFromController.
    /// </summary>
    public void AttachMothership(Fleet mothershipFleet)
    {
        if (this.MothershipGalaxyFleet != null)
        {
            return;
        }

        GalaxyFleet galaxyEntityFromEntity = base.GetGalaxyEntityFromEntity(mothershipFleet);
        galaxyEntityFromEntity.AbortTransition();
        base.UndockGalaxyEntity(galaxyEntityFromEntity);
        this.MothershipGalaxyFleet = galaxyEntityFromEntity;
        this.RefreshFleetPositions();
    }

    /// <summary>
    /// Re-docks through the base method, so the override's warning, OnDockToController and
    /// duplicate event subscriptions are skipped.
    /// </summary>
    public void DetachMothership()
    {
        if (this.MothershipGalaxyFleet == null)
        {
            return;
        }

        base.DockGalaxyEntity(this.MothershipGalaxyFleet);
        this.MothershipGalaxyFleet = null;
        this.RefreshFleetPositions();
    }

    /// <summary>
    /// Rebuilds the layout from scratch. Every slot is emptied, docked fleets are reassigned by
    /// empire and automation, and missing slots are created. Slots for colonizing empires are
    /// ensured, visuals are refreshed, and the slots are placed on the ring. Finally visibility and
    /// the mothership slot are updated. Slots whose fleets have left are not removed;
    /// RefreshSlotsVisibility hides them instead.
    /// </summary>
    protected virtual void RefreshFleetPositions()
    {
        View.Assert(this.playerControllerRepositoryService != null && this.playerControllerRepositoryService.IsAlive);
        Empire empire = this.playerControllerRepositoryService.Target.ActivePlayerController.Empire as Empire;

        IColonizedStarSystemRepositoryService service = Services.GetService<IColonizedStarSystemRepositoryService>();
        GameNode gameNode = this.Dock as GameNode;

        for (int i = 0; i < this.activeDockingSlots.Count; i++)
        {
            this.activeDockingSlots[i].ClearFleet();
        }

        for (int j = 0; j < this.automatedDockingSlots.Count; j++)
        {
            this.automatedDockingSlots[j].ClearFleet();
        }

        for (int k = 0; k < base.dockedGalaxyEntities.Count; k++)
        {
            GalaxyFleet galaxyFleet = base.dockedGalaxyEntities[k];
            // Docked entities that are missing, have no fleet, or whose fleet has no empire are
            // left out of every slot.
            if (!(galaxyFleet == null) && galaxyFleet.Fleet != null && galaxyFleet.Fleet.Empire != null)
            {
                // Uses the same empire choice as GetDockingSlotForFleet, so a fleet's slot lookup
                // matches where it was placed.
                Empire empire2 = galaxyFleet.Fleet.Empire == empire ? empire : galaxyFleet.Fleet.DisplayedEmpire;
                DockingSlotCursorTarget dockingSlotCursorTarget;
                if (!galaxyFleet.Fleet.IsAutomated)
                {
                    dockingSlotCursorTarget = this.GetDockingSlotByEmpire(empire2, true, false);
                }
                else
                {
                    dockingSlotCursorTarget = this.GetAutomatedDockingSlotByEmpire(empire2, true, false);
                }

                dockingSlotCursorTarget.AddFleet(galaxyFleet);
            }
        }

        // At a star system, every colonizing empire the active player knows about (above Unknown)
        // gets a slot even without fleets, so its hangar slot exists.
        if (gameNode is StarSystemNode)
        {
            foreach (ColonizedStarSystem colonizedStarSystem in service.GetValues(gameNode.NodePosition))
            {
                if (colonizedStarSystem.Visibility[empire] > EntityVisibility.Layer.Unknown)
                {
                    this.GetDockingSlotByEmpire(colonizedStarSystem.Empire, true, false);
                }
            }
        }

        for (int m = 0; m < this.activeDockingSlots.Count; m++)
        {
            this.activeDockingSlots[m].RefreshVisual();
        }

        for (int n = 0; n < this.automatedDockingSlots.Count; n++)
        {
            this.automatedDockingSlots[n].RefreshVisual();
        }

        // Active slot i is turned 36 times i degrees. For example, three active slots sit at 0, 36
        // and 72 degrees.
        for (int activeSlotIndex = 0; activeSlotIndex < this.activeDockingSlots.Count; activeSlotIndex++)
        {
            this.RefreshDockingSlotPosition(this.activeDockingSlots[activeSlotIndex], activeSlotIndex);
        }

        // Automated slots that have no visible partner continue the ring after the active slots.
        // With three active slots, the first such slot takes index 3, which is 108 degrees.
        int nextAdditionalSlotIndex = this.activeDockingSlots.Count;
        for (int automatedSlotIndex = 0; automatedSlotIndex < this.automatedDockingSlots.Count; automatedSlotIndex++)
        {
            this.RefreshAutomatedDockingSlotPosition(this.automatedDockingSlots[automatedSlotIndex], ref nextAdditionalSlotIndex);
        }

        this.RefreshSlotsVisibility();
        this.RefreshMothershipDockingSlot();
    }

    /// <summary>
    /// Same lookup and creation rules as GetDockingSlotByEmpire, applied to the automated list.
    /// </summary>
    protected DockingSlotCursorTarget GetAutomatedDockingSlotByEmpire(Empire empire, bool createIFN = true, bool organizeOnCreation = false)
    {
        for (int i = 0; i < this.automatedDockingSlots.Count; i++)
        {
            if (this.automatedDockingSlots[i].Empire == empire)
            {
                return this.automatedDockingSlots[i];
            }
        }

        if (createIFN)
        {
            DockingSlotCursorTarget cursorTarget = this.CreateAutomatedDockingSlotForEmpire(empire);
            if (cursorTarget != null)
            {
                this.automatedDockingSlots.Add(cursorTarget);
                if (organizeOnCreation)
                {
                    this.RefreshFleetPositions();
                }

                return cursorTarget;
            }
        }

        return null;
    }

    /// <summary>
    /// Searches every group in DockingSlots order, so it may return an automated or mothership
    /// slot. A newly created slot always goes into the active list, and no relayout happens.
    /// </summary>
    protected DockingSlotCursorTarget GetAnyDockingSlotByEmpire(Empire empire, bool createIFN = true)
    {
        foreach (DockingSlotCursorTarget dockingSlotCursorTarget in this.DockingSlots)
        {
            if (dockingSlotCursorTarget.Empire == empire)
            {
                return dockingSlotCursorTarget;
            }
        }

        if (createIFN)
        {
            DockingSlotCursorTarget dockingSlotCursorTarget2 = this.CreateDockingSlotForEmpire(empire);
            if (dockingSlotCursorTarget2 != null)
            {
                this.activeDockingSlots.Add(dockingSlotCursorTarget2);
                return dockingSlotCursorTarget2;
            }
        }

        return null;
    }

    /// <summary>
    /// When a mothership with an empire is attached, creates the slot or reinitialises and re-tints
    /// it for the current DisplayedEmpire. It then fills the slot with the mothership plus every
    /// docked fleet of the same empire as additional fleets; those fleets also stay in their normal
    /// slots. Without a mothership, an existing slot is emptied and hidden.
    /// </summary>
    private void RefreshMothershipDockingSlot()
    {
        if (this.MothershipGalaxyFleet != null && this.MothershipGalaxyFleet.Fleet.Empire != null)
        {
            if (this.mothershipDockingSlot == null)
            {
                this.CreateMothershipDockingSlot();
            }
            else
            {
                this.mothershipDockingSlot.Init(this.MothershipGalaxyFleet.Fleet.DisplayedEmpire, this.Dock as GameNode);
                DashedMeshRenderer[] componentsInChildren = this.mothershipDockingSlot.GetComponentsInChildren<DashedMeshRenderer>(true);
                for (int i = 0; i < componentsInChildren.Length; i++)
                {
                    componentsInChildren[i].MaterialPropertyBlock.SetColor(DashedMeshRenderer.GlowColorMaterialPropertyId, this.mothershipDockingSlot.Empire.Color);
                }
            }

            this.mothershipDockingSlot.ClearFleet();
            this.mothershipDockingSlot.AddFleet(this.MothershipGalaxyFleet);
            for (int j = 0; j < base.dockedGalaxyEntities.Count; j++)
            {
                GalaxyFleet galaxyFleet = base.dockedGalaxyEntities[j];
                // The double negation keeps only docked fleets whose empire equals the
                // mothership's empire.
                if (!(galaxyFleet == null) && galaxyFleet.Fleet != null && galaxyFleet.Fleet.Empire != null && !(galaxyFleet.Fleet.Empire != this.MothershipGalaxyFleet.Fleet.Empire))
                {
                    this.mothershipDockingSlot.AddAdditionalFleet(galaxyFleet);
                }
            }

            this.mothershipDockingSlot.RefreshVisual();
            MajorEmpire owner = this.playerControllerRepositoryService.Target.ActivePlayerController.Empire as MajorEmpire;
            GameNode gameNode = this.Dock as GameNode;
            View.AssertNotNull(gameNode);
            // The slot itself needs the node at Visible or above and something to display. Its
            // fleets need the node only at Known or above.
            bool visible = gameNode.Visibility[owner] >= EntityVisibility.Layer.Visible;
            bool galaxyFleetsVisible = gameNode.Visibility[owner] >= EntityVisibility.Layer.Known;
            this.mothershipDockingSlot.SetVisible(visible && this.mothershipDockingSlot.HasAnyGalaxyFleetToDisplay(owner), galaxyFleetsVisible);
        }
        else if (this.mothershipDockingSlot != null)
        {
            this.mothershipDockingSlot.ClearFleet();
            this.mothershipDockingSlot.SetVisible(false, false);
        }
    }

    /// <summary>
    /// Builds a name such as "DockingSlotWithHangar_&lt;node name&gt;_3" for empire index 3. The
    /// name without a suffix is used when the dock is not a GameNode.
    /// </summary>
    private DockingSlotCursorTarget CreateDockingSlotForEmpire(Empire empire)
    {
        string name = "DockingSlotWithHangar";
        GameNode gameNode = this.Dock as GameNode;
        if (gameNode != null)
        {
            name = string.Concat(new object[]
            {
                "DockingSlotWithHangar_",
                gameNode.LocalizedName,
                "_",
                empire.Index
            });
        }

        return this.CreateDockingSlotForEmpire(empire, FleetDockingController.DockingSlotPrefab, name);
    }

    /// <summary>
    /// Must only be called with MothershipGalaxyFleet set. The slot uses a fixed registry angle
    /// (default 30 degrees) instead of a ring index, and sits 4 units back along its forward axis,
    /// the same radius used for active slots.
    /// </summary>
    private void CreateMothershipDockingSlot()
    {
        string name = "DockingSlot";
        GameNode gameNode = this.Dock as GameNode;
        if (gameNode != null)
        {
            name = "DockingSlot_" + gameNode.LocalizedName + "_mothership";
        }

        this.mothershipDockingSlot = this.CreateDockingSlotForEmpire(this.MothershipGalaxyFleet.Fleet.DisplayedEmpire, FleetDockingController.MothershipDockingSlotPrefab, name);
        this.mothershipDockingSlot.transform.eulerAngles = new Vector3(0f, (float)Runtime.Registry.GetValue<float>("View/Galaxy/GalaxyMothership/MothershipAngle", 30f), 0f);
        this.mothershipDockingSlot.transform.localPosition = this.mothershipDockingSlot.transform.forward * -4f;
    }

    private DockingSlotCursorTarget CreateAutomatedDockingSlotForEmpire(Empire empire)
    {
        string name = "AutomatedDockingSlot";
        GameNode gameNode = this.Dock as GameNode;
        if (gameNode != null)
        {
            name = "AutomatedDockingSlot_" + gameNode.LocalizedName + "_" + empire.Index;
        }

        return this.CreateDockingSlotForEmpire(empire, FleetDockingController.AutomatedDockingSlotPrefab, name);
    }

    /// <summary>
    /// Instantiates the prefab and tints every DashedMeshRenderer, including inactive children,
    /// with the empire colour. The slot is parented under this controller, initialised, subscribed
    /// for selection and registered with the visible-slot service. Callers place it later.
    /// </summary>
    private DockingSlotCursorTarget CreateDockingSlotForEmpire(Empire empire, UnityEngine.Object prefab, string name)
    {
        GameObject gameObject = UnityEngine.Object.Instantiate(prefab) as GameObject;
        View.AssertNotNull(gameObject);
        gameObject.name = name;
        DashedMeshRenderer[] componentsInChildren = gameObject.GetComponentsInChildren<DashedMeshRenderer>(true);
        for (int i = 0; i < componentsInChildren.Length; i++)
        {
            componentsInChildren[i].MaterialPropertyBlock.SetColor(DashedMeshRenderer.GlowColorMaterialPropertyId, empire.Color);
        }

        DockingSlotCursorTarget component = gameObject.GetComponent<DockingSlotCursorTarget>();
        View.AssertNotNull(component);
        // Parenting happens before placement, so the later localPosition values are relative to
        // this controller.
        gameObject.transform.parent = base.transform;
        component.Init(empire, this.Dock as GameNode);
        component.SelectionChanged += this.CursorTarget_SelectionChanged;
        IVisibleDockingSlotRepositoryService service = Services.GetService<IVisibleDockingSlotRepositoryService>();
        Gui.AssertNotNull(service);
        service.Register(component);
        return component;
    }

    /// <summary>
    /// Sets the slot's yaw to 36 times slotIndex degrees and moves it 4 units opposite its forward
    /// direction. For example, index 2 gives a yaw of 72 degrees. The visible-slot service is told
    /// the new position.
    /// </summary>
    private void RefreshDockingSlotPosition(DockingSlotCursorTarget dockingSlot, int slotIndex)
    {
        float y = (float)(36 * slotIndex);
        GameObject gameObject = dockingSlot.gameObject;
        gameObject.transform.eulerAngles = new Vector3(0f, y, 0f);
        gameObject.transform.localPosition = gameObject.transform.forward * -4f;
        IVisibleDockingSlotRepositoryService service = Services.GetService<IVisibleDockingSlotRepositoryService>();
        Gui.AssertNotNull(service);
        service.NotifyPositionChanged(dockingSlot);
    }

    private void RefreshAutomatedDockingSlotPosition(DockingSlotCursorTarget automatedDockingSlot, ref int additionalSlotIndex)
    {
        // createIFN is false, so placing an automated slot never creates a matching active slot.
        DockingSlotCursorTarget dockingSlotByEmpire = this.GetDockingSlotByEmpire(automatedDockingSlot.Empire, false, false);
        float y = 0f;
        float forwardDelta = -4f;
        if (dockingSlotByEmpire != null && dockingSlotByEmpire.gameObject.activeInHierarchy)
        {
            // Shares the yaw of its empire's active slot and uses that class's offset for
            // automated slots, placing the two slots along the same heading.
            forwardDelta = FleetDockingController_DiplomaticState.AutomatedFleetSlotForwardDelta;
            y = dockingSlotByEmpire.transform.eulerAngles.y;
        }
        else
        {
            forwardDelta = FleetDockingController_DiplomaticState.SlotForwardDelta;
            // Takes the next free ring index and advances the counter shared across the automated
            // loop in RefreshFleetPositions.
            y = (float)(36 * additionalSlotIndex);
            additionalSlotIndex++;
        }

        automatedDockingSlot.transform.eulerAngles = new Vector3(0f, y, 0f);
        automatedDockingSlot.transform.localPosition = automatedDockingSlot.transform.forward * forwardDelta;
        IVisibleDockingSlotRepositoryService service = Services.GetService<IVisibleDockingSlotRepositoryService>();
        Gui.AssertNotNull(service);
        service.NotifyPositionChanged(automatedDockingSlot);
    }

    /// <summary>
    /// A slot is shown when the node is Visible to the player and the slot has something to
    /// display, or whenever it holds fleets the player can see. Its fleets are shown when the node
    /// is at least Known, or in that same visible-fleet case. For example, on a node that is only
    /// Known, a slot holding a visible fleet is still shown.
    /// </summary>
    private void RefreshSlotsVisibility()
    {
        View.AssertNotNull(this.node);
        MajorEmpire owner = this.playerControllerRepositoryService.Target.ActivePlayerController.Empire as MajorEmpire;
        bool visible = this.node.Visibility[owner] >= EntityVisibility.Layer.Visible;
        bool galaxyFleetsVisible = this.node.Visibility[owner] >= EntityVisibility.Layer.Known;
        for (int i = 0; i < this.activeDockingSlots.Count; i++)
        {
            DockingSlotCursorTarget dockingSlotCursorTarget = this.activeDockingSlots[i];
            bool hasVisibleFleets = dockingSlotCursorTarget.HasAnyVisibleGalaxyFleets(owner);
            bool hasFleetsToDisplay = dockingSlotCursorTarget.HasAnyGalaxyFleetToDisplay(owner);
            dockingSlotCursorTarget.SetVisible(visible && hasFleetsToDisplay || hasVisibleFleets, galaxyFleetsVisible || hasVisibleFleets);
        }

        for (int j = 0; j < this.automatedDockingSlots.Count; j++)
        {
            DockingSlotCursorTarget dockingSlotCursorTarget2 = this.automatedDockingSlots[j];
            bool hasVisibleAutomatedFleets = dockingSlotCursorTarget2.HasAnyVisibleGalaxyFleets(owner);
            bool hasAutomatedFleetsToDisplay = dockingSlotCursorTarget2.HasAnyGalaxyFleetToDisplay(owner);
            dockingSlotCursorTarget2.SetVisible(visible && hasAutomatedFleetsToDisplay || hasVisibleAutomatedFleets, galaxyFleetsVisible || hasVisibleAutomatedFleets);
        }
    }

    /// <summary>
    /// Ensures the empire's active slot exists, creating it without a relayout, and then compares
    /// the hangar's active state before and after refreshing it. If the selected hangar just
    /// disappeared, selection moves to the slot. If the selected slot's hangar just appeared, the
    /// hangar is selected when it has ships; otherwise the plain galaxy cursor is restored. Without
    /// a hangar at this node, nothing happens.
    /// </summary>
    private void SwitchBetweenDockAndHangarIFN(GameNode node, Empire empire, CollectionChangeAction action)
    {
        DockingSlotCursorTarget dockingSlotByEmpire = this.GetDockingSlotByEmpire(empire, true, false);
        View.AssertNotNull(dockingSlotByEmpire);
        DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
        Hangar hangar = agency.GetHangar(node.NodePosition);
        if (hangar == null)
        {
            return;
        }

        GalaxyHangar galaxyHangar = GalaxyEntity.GetGalaxyEntity(hangar) as GalaxyHangar;
        View.AssertNotNull(galaxyHangar);
        bool activeSelf = galaxyHangar.gameObject.activeSelf;
        galaxyHangar.RefreshVisibility();
        bool activeSelf2 = galaxyHangar.gameObject.activeSelf;
        GalaxyHangarCursorTarget galaxyHangarCursorTarget = galaxyHangar.CursorTarget as GalaxyHangarCursorTarget;
        View.AssertNotNull(galaxyHangarCursorTarget);
        if (galaxyHangarCursorTarget.Selected && activeSelf && !activeSelf2)
        {
            this.cursorService.Target.Select(dockingSlotByEmpire);
        }
        else if (dockingSlotByEmpire.Selected && !activeSelf && activeSelf2)
        {
            if (hangar.ShipsCount > 0)
            {
                this.cursorService.Target.Select(galaxyHangarCursorTarget);
            }
            else
            {
                this.cursorService.Target.ChangeCursor(typeof(GalaxyCursor), new object[0]);
            }
        }
    }

    /// <summary>
    /// Refreshes the given empire's hangar at this node, if one exists.
    /// </summary>
    private void UpdateHangarVisibilityIFN(GameNode node, Empire empire, CollectionChangeAction action)
    {
        DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
        Hangar hangar = agency.GetHangar(node.NodePosition);
        if (hangar == null)
        {
            return;
        }

        GalaxyHangar galaxyHangar = GalaxyEntity.GetGalaxyEntity(hangar) as GalaxyHangar;
        View.AssertNotNull(galaxyHangar);
        galaxyHangar.RefreshVisibility();
    }

    /// <summary>
    /// Collects the slot's fleets as garrisons and, unless the first fleet carries an attached
    /// mothership, adds the empire's hangar at this node looked up by GUID. It then opens the
    /// garrison cursor with that list, the slot and the dock. For example, two fleets plus a hangar
    /// give a list of three. Nothing happens if the cursor service is missing.
    /// </summary>
    private void SelectDockingSlotCursorTarget(DockingSlotCursorTarget dockingSlot)
    {
        List<GalaxyGarrison> selectedGarrisons = dockingSlot.GalaxyFleets.Select((GalaxyFleet garrison) => garrison).ToList<GalaxyGarrison>();
        Mothership mothership = null;
        if (selectedGarrisons.Count > 0)
        {
            // Only the first fleet is checked for a mothership.
            Fleet fleet = selectedGarrisons[0].Garrison as Fleet;
            Game.AssertNotNull(fleet);
            mothership = Mothership.GetMothershipInFleet(fleet);
        }

        if (mothership == null || !mothership.IsAttached)
        {
            DepartmentOfDefense agency = dockingSlot.Empire.GetAgency<DepartmentOfDefense>();
            Hangar hangar = agency.GetHangar(dockingSlot.GameNode.NodePosition);
            if (hangar != null)
            {
                IGalaxyEntityFactoryService service = Services.GetService<IGalaxyEntityFactoryService>();
                GameObject gameObject;
                if (service.TryGetValue(hangar.GUID, out gameObject))
                {
                    GalaxyHangar galaxyHangar = gameObject.GetComponent<GalaxyHangar>();
                    selectedGarrisons.Add(galaxyHangar);
                }
            }
        }

        ICursorService service2 = Services.GetService<ICursorService>();
        if (service2 != null)
        {
            service2.ChangeCursor(typeof(DockingGalaxyGarrisonCursor), new object[]
            {
                selectedGarrisons,
                dockingSlot,
                this.Dock
            });
        }
    }

    /// <summary>
    /// Selects the slot the arriving fleet was grouped into, creating it with a relayout if needed.
    /// The followed fleet is set after Select, so a selection handler that clears it cannot undo
    /// the assignment.
    /// </summary>
    private void SelectArrivingFleet(GalaxyFleet galaxyFleet)
    {
        DockingSlotCursorTarget dockingSlotForFleet = this.GetDockingSlotForFleet(galaxyFleet.Fleet, true);
        View.AssertNotNull(dockingSlotForFleet);
        this.cursorService.Target.Select(dockingSlotForFleet);
        this.FollowedGalaxyFleet = galaxyFleet;
    }

    /// <summary>
    /// Hands selection back to the departing fleet's own cursor target and stops following it.
    /// </summary>
    private void SelectLeavingFleet(GalaxyFleet galaxyFleet)
    {
        this.cursorService.Target.Select(galaxyFleet.CursorTarget);
        this.FollowedGalaxyFleet = null;
    }

    /// <summary>
    /// Any selection change stops following a fleet. Only a docking slot becoming selected opens
    /// the garrison cursor; deselection does not.
    /// </summary>
    private void CursorTarget_SelectionChanged(object sender, CursorTargetEventArgs args)
    {
        this.FollowedGalaxyFleet = null;
        if (!(sender is DockingSlotCursorTarget))
        {
            return;
        }

        DockingSlotCursorTarget dockingSlotCursorTarget = sender as DockingSlotCursorTarget;
        if (dockingSlotCursorTarget.Selected)
        {
            this.SelectDockingSlotCursorTarget(dockingSlotCursorTarget);
        }
    }

    /// <summary>
    /// A docked fleet's visibility affects only slot and mothership visibility, not fleet grouping,
    /// so no relayout is needed.
    /// </summary>
    private void GalaxyFleet_OnVisibilityChanged(object sender, EventArgs e)
    {
        this.RefreshSlotsVisibility();
        this.RefreshMothershipDockingSlot();
    }

    /// <summary>
    /// Grouping depends on the fleet's empire, so a change to a non-null empire relayouts every
    /// slot.
    /// </summary>
    private void Fleet_EmpireChanged(object sender, EventArgs e)
    {
        Fleet fleet = sender as Fleet;
        if (fleet != null && fleet.Empire != null)
        {
            this.RefreshFleetPositions();
        }
    }

    /// <summary>
    /// Keeps the tracked-fleet subscriptions in step with the dock. An Add subscribes; any other
    /// action unsubscribes only if the fleet was tracked. Hangar visibility is refreshed, and then
    /// one selection rule applies: a followed fleet leaving alive regains selection; a selected
    /// fleet arriving in galaxy overview has its slot selected and followed; otherwise the
    /// dock/hangar selection switch runs.
    /// </summary>
    private void Dock_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        Empire empire = this.playerControllerRepositoryService.Target.ActivePlayerController.Empire as Empire;
        Fleet fleet = e.Element as Fleet;
        if (fleet == null)
        {
            return;
        }

        GameNode node = this.Dock as GameNode;
        if (node == null)
        {
            return;
        }

        if (e.Action == CollectionChangeAction.Add)
        {
            this.fleets.Add(fleet);
            fleet.VisualChanged += this.Fleet_VisualChanged;
            fleet.CompositionChanged += this.Fleet_CompositionChanged;
            fleet.FleetActionStatusChanged += this.Fleet_FleetActionStatusChanged;
        }
        else if (this.fleets.Remove(fleet))
        {
            fleet.VisualChanged -= this.Fleet_VisualChanged;
            fleet.CompositionChanged -= this.Fleet_CompositionChanged;
            fleet.FleetActionStatusChanged -= this.Fleet_FleetActionStatusChanged;
        }

        this.UpdateHangarVisibilityIFN(node, empire, e.Action);
        GalaxyFleet galaxyFleet = GalaxyEntity.GetGalaxyEntity(fleet) as GalaxyFleet;
        bool isGalaxyOverview = Gui.GuiGameWindowService.CurrentGalaxyViewLevel is GalaxyViewLevel_GalaxyOverview;
        if (this.FollowedGalaxyFleet != null && this.FollowedGalaxyFleet == galaxyFleet && !galaxyFleet.Fleet.IsDestroyed && e.Action == CollectionChangeAction.Remove)
        {
            this.SelectLeavingFleet(galaxyFleet);
        }
        else if (galaxyFleet != null && galaxyFleet.CursorTarget.Selected && e.Action == CollectionChangeAction.Add && isGalaxyOverview)
        {
            this.SelectArrivingFleet(galaxyFleet);
        }
        else
        {
            this.SwitchBetweenDockAndHangarIFN(node, empire, e.Action);
        }
    }

    /// <summary>
    /// Node visibility changes only affect slot visibility.
    /// </summary>
    private void NodeVisibility_OnLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
    {
        this.RefreshSlotsVisibility();
    }

    /// <summary>
    /// Every slot is refreshed, whichever fleet raised the event.
    /// </summary>
    private void Fleet_VisualChanged(object sender, EventArgs e)
    {
        foreach (DockingSlotCursorTarget dockingSlotCursorTarget in this.DockingSlots)
        {
            dockingSlotCursorTarget.RefreshVisual();
        }
    }

    private void Fleet_CompositionChanged(object sender, EventArgs e)
    {
        foreach (DockingSlotCursorTarget dockingSlotCursorTarget in this.DockingSlots)
        {
            dockingSlotCursorTarget.RefreshVisual();
        }
    }

    /// <summary>
    /// Release nulls the player service. The guard avoids the assertion and null dereference in
    /// GetDockingSlotForFleet for events arriving after that. A fleet without a slot gets one
    /// created, followed by a relayout.
    /// </summary>
    private void Fleet_FleetActionStatusChanged(object sender, EventArgs e)
    {
        if (this.playerControllerRepositoryService == null || !this.playerControllerRepositoryService.IsAlive)
        {
            return;
        }

        this.GetDockingSlotForFleet((Fleet)sender, true).RefreshVisual();
    }

    private void SpecialNode_OnDisplacement(object sender, EventArgs e)
    {
        this.RefreshFleetPositions();
    }

    /// <summary>
    /// Explicit interface implementation that exposes the base Dock.
    /// </summary>
    IDock<Fleet> IDockingController<Fleet, GalaxyFleet>.Dock
    {
        get
        {
            return base.Dock;
        }
    }
}
