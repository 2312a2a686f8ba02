/*
 * Lists the garrisons (fleets and the player's own hangar) held by the galaxy objects picked with
 * the galaxy garrison cursor, tracks which of them are selected, and turns player actions into
 * orders posted through the active player controller. Actions include merge, disband, scrap, sell,
 * and dragging ships to transfer them or form a new fleet. Cursor selection fills
 * selectedGalaxyGarrisonContainers, RebuildListOfGarrisons derives Garrisons from those
 * containers, and Refresh lays out the child panels from the current selection. Many event
 * handlers only set Dirty flags, so the work waits for the next Refresh. Posting an order disables
 * the window until OnOrderComplete runs. The static helpers that judge idle fleets rely on the
 * action definitions that Load fills and Unload clears.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Collections.ObjectModel;

public class FleetsScreen : GuiWindow, IGuiGarrisonsHandler, IInputHandler
{
    public static List<Ship> ShipsCache = new List<Ship>();

    /// <summary>
    /// Scratch list that CanBeExecuted fills in IsFleetValidForEntityAction. Every path through
    /// that method clears it before returning, so it is empty between calls. Being static, it is
    /// shared by every instance.
    /// </summary>
    private static readonly List<FailureInfo> failureInfosCache = new List<FailureInfo>();

    /// <summary>
    /// Collects, during one GetAnyInitiatorFleetForAction call, the fleets that failed the action
    /// check without the discard flag. Each return path of that method clears it, so a stale
    /// candidate never leaks into the next call.
    /// </summary>
    private static readonly List<Fleet> nonDiscardedFleets = new List<Fleet>();

    /// <summary>
    /// Records the fleets already examined by CheckIfRemovingShipsCausesInvisibilityCancelation, so
    /// a fleet that several moved ships come from is tested once. It is cleared before both
    /// returns.
    /// </summary>
    private static readonly List<GameEntityGUID> guidCache = new List<GameEntityGUID>();

    /// <summary>
    /// Containers picked by the cursor, plus the linked container of each one the player owns.
    /// Every entry has GalaxyGarrisonsCollectionChanged attached, and ClearSelectedContainers
    /// detaches those handlers before emptying the list.
    /// </summary>
    private readonly List<IGalaxyGarrisonContainer> selectedGalaxyGarrisonContainers = new List<IGalaxyGarrisonContainer>();

    /// <summary>
    /// Selected garrisons that a rebuild dropped because they were no longer listed. The next
    /// rebuild reselects any of them that reappear. A new cursor selection clears this list, so the
    /// memory only lasts while the same containers stay selected.
    /// </summary>
    private readonly List<Garrison> recentlyDeselectedGarrisons = new List<Garrison>();

    public FleetActionsPanel FleetActionsPanel;

    public FleetsManagementPanel FleetsManagementPanel;

    public GuiPanel HeroAndShipsPanel;

    public FleetHeroPanel FleetHeroPanel;

    public ShipsManagementPanel ShipsManagementPanel;

    public ShipItemDragged ShipItemDragged;

    /// <summary>
    /// Set when a transfer order will create a new fleet at a node rather than fill an existing
    /// garrison. The next fleet added to the department consumes the flag and gets selected. A
    /// cancelled confirmation or an unprocessed order clears it.
    /// </summary>
    private bool waitingForGarrisonCreation;

    /// <summary>
    /// Fleet to radio-select in the next Refresh, after the list rebuild that makes it part of
    /// Garrisons.
    /// </summary>
    private Garrison garrisonToSelectAtNextRefresh;

    /// <summary>
    /// Fleet requested through SelectIdleFleet while the window was hidden. OnBeginShow applies it
    /// after rebuilding the list.
    /// </summary>
    private Garrison garrisonToSelectAtNextShowing;

    /// <summary>
    /// Left margin of ShipsManagementPanel as laid out in the prefab, divided by the upscale factor
    /// in Load. Refresh assigns this value or the next one to the panel margin, and
    /// OnApplyHighDefinition rescales both.
    /// </summary>
    private float shipsManagementPanelLeftMarginWithHeroVisible;

    private float shipsManagementPanelLeftMarginWithHeroHidden;

    /// <summary>
    /// Width of HeroAndShipsPanel divided by the upscale factor in Load. Refresh multiplies it by
    /// the current factor each time it applies it.
    /// </summary>
    private float heroAndShipsPanelWidthWide;

    /// <summary>
    /// Requests a RebuildListOfGarrisons at the start of the next Refresh. It is kept apart from
    /// Dirty because a rebuild re-subscribes every garrison and can change the selection, which a
    /// plain repaint must not do.
    /// </summary>
    private bool listOfGarrisonsDirty;

    private Cyrotor.WeakReference<ICursorService> privateCursorService;

    private Cyrotor.WeakReference<IGuiSelectedGarrisonsRepositoryService> guiSelectedGarrisonsRepositoryService;

    private GalaxyGarrisonCursor privateCurrentGalaxyGarrisonCursor;

    private DepartmentOfDefense privateDepartmentOfDefense;

    private DepartmentOfTheTreasury privateDepartmentOfTheTreasury;

    private DepartmentOfLabour privateDepartmentOfLabour;

    private ITimeBubbleRepositoryService privateTimeBubbleRepositoryService;

    /// <summary>
    /// Order held while the invisibility confirmation box is open. OnOrderConfirmation posts it
    /// when the answer is Ok.
    /// </summary>
    private Order pendingOrder;

    public static FleetsScreenGuiElement FleetsScreenGuiElement { get; private set; }

    /// <summary>
    /// Definitions behind the fleet action buttons whose ConsiderForIdleFleets is set. IsFleetIdle
    /// asserts this is not null, so it only works between Load and Unload.
    /// </summary>
    public static EntityActionDefinition[] IdleFleetActionDefinitions { get; private set; }

    public static EntityActionDefinition AttackFleetActionDefinition { get; private set; }

    /// <summary>
    /// Listed garrisons in display order. AddGarrison always puts a hangar at index 0, which
    /// RefreshGarrisonSelection and OnCursorTargetsClicked use to skip it.
    /// </summary>
    public List<Garrison> Garrisons { get; private set; }

    /// <summary>
    /// Kept sorted by each garrison's index in Garrisons, because SelectGarrison sorts after every
    /// add.
    /// </summary>
    public List<Garrison> SelectedGarrisons { get; private set; }

    public DepartmentOfEducation DepartmentOfEducation { get; set; }

    /// <summary>
    /// The setter detaches the handler from the previous department before attaching it to the new
    /// one, so assigning null unsubscribes and reassigning never doubles a subscription. The other
    /// department and service properties below follow the same pattern.
    /// </summary>
    private DepartmentOfDefense DepartmentOfDefense
    {
        get
        {
            return this.privateDepartmentOfDefense;
        }
        set
        {
            if (this.privateDepartmentOfDefense != null)
            {
                this.privateDepartmentOfDefense.FleetsCollectionChange -= this.DepartmentOfDefense_FleetsCollectionChanged;
            }
            this.privateDepartmentOfDefense = value;
            if (this.privateDepartmentOfDefense != null)
            {
                this.privateDepartmentOfDefense.FleetsCollectionChange += this.DepartmentOfDefense_FleetsCollectionChanged;
            }
        }
    }

    private DepartmentOfTheTreasury DepartmentOfTheTreasury
    {
        get
        {
            return this.privateDepartmentOfTheTreasury;
        }
        set
        {
            if (this.privateDepartmentOfTheTreasury != null)
            {
                this.privateDepartmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
                this.privateDepartmentOfTheTreasury.ResourceCollectionPassEnded -= this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }
            this.privateDepartmentOfTheTreasury = value;
            if (this.privateDepartmentOfTheTreasury != null)
            {
                this.privateDepartmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
                this.privateDepartmentOfTheTreasury.ResourceCollectionPassEnded += this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }
        }
    }

    private DepartmentOfLabour DepartmentOfLabour
    {
        get
        {
            return this.privateDepartmentOfLabour;
        }
        set
        {
            if (this.privateDepartmentOfLabour != null)
            {
                this.privateDepartmentOfLabour.EntityActionsChanged -= this.DepartmentOfLabour_EntityActionsChanged;
            }
            this.privateDepartmentOfLabour = value;
            if (this.privateDepartmentOfLabour != null)
            {
                this.privateDepartmentOfLabour.EntityActionsChanged += this.DepartmentOfLabour_EntityActionsChanged;
            }
        }
    }

    /// <summary>
    /// A weak reference, so the handler is only moved when the target is still alive. If the old
    /// target has been collected there is nothing left to unhook.
    /// </summary>
    private Cyrotor.WeakReference<ICursorService> CursorService
    {
        get
        {
            return this.privateCursorService;
        }
        set
        {
            if (this.privateCursorService != null && this.privateCursorService.Target != null)
            {
                this.privateCursorService.Target.CursorChanged -= this.CursorService_CursorChanged;
            }
            this.privateCursorService = value;
            if (this.privateCursorService != null && this.privateCursorService.Target != null)
            {
                this.privateCursorService.Target.CursorChanged += this.CursorService_CursorChanged;
            }
        }
    }

    /// <summary>
    /// Assigned in Load once the GUI service exists. Load and Unload check IsAlive before using the
    /// target.
    /// </summary>
    private Cyrotor.WeakReference<IGuiService> GuiService { get; set; }

    private ITimeBubbleRepositoryService TimeBubbleRepositoryService
    {
        get
        {
            return this.privateTimeBubbleRepositoryService;
        }
        set
        {
            if (this.privateTimeBubbleRepositoryService != null)
            {
                this.privateTimeBubbleRepositoryService.TimeBubblesCollectionChange -= this.ITimeBubbleRepositoryService_TimeBubblesCollectionChange;
            }
            this.privateTimeBubbleRepositoryService = value;
            if (this.privateTimeBubbleRepositoryService != null)
            {
                this.privateTimeBubbleRepositoryService.TimeBubblesCollectionChange += this.ITimeBubbleRepositoryService_TimeBubblesCollectionChange;
            }
        }
    }

    /// <summary>
    /// Set from CursorChanged. It becomes null when the new cursor is not a GalaxyGarrisonCursor,
    /// which detaches the selection and click handlers, so galaxy picks only reach this window
    /// under that cursor.
    /// </summary>
    private GalaxyGarrisonCursor CurrentGalaxyGarrisonCursor
    {
        get
        {
            return this.privateCurrentGalaxyGarrisonCursor;
        }
        set
        {
            if (this.privateCurrentGalaxyGarrisonCursor != null)
            {
                this.privateCurrentGalaxyGarrisonCursor.SelectionChanged -= this.Cursor_SelectionChanged;
                this.privateCurrentGalaxyGarrisonCursor.Click -= this.Cursor_Click;
            }
            this.privateCurrentGalaxyGarrisonCursor = value;
            if (this.privateCurrentGalaxyGarrisonCursor != null)
            {
                this.privateCurrentGalaxyGarrisonCursor.SelectionChanged += this.Cursor_SelectionChanged;
                this.privateCurrentGalaxyGarrisonCursor.Click += this.Cursor_Click;
            }
        }
    }

    /// <summary>
    /// Clears the list the caller passes in, refills it with the empire's idle fleets, and returns
    /// that same list, so one list can be reused across calls.
    /// </summary>
    public static List<Fleet> GetIdleFleets(Empire empire, ref List<Fleet> fleets)
    {
        DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
        Gui.AssertNotNull(agency);
        fleets.Clear();
        foreach (Fleet fleet in agency.EnumerableFleets)
        {
            if (FleetsScreen.IsFleetIdle(fleet))
            {
                fleets.Add(fleet);
            }
        }
        return fleets;
    }

    /// <summary>
    /// The checks run in a fixed order. A destroyed fleet is never idle. A guarding fleet is idle
    /// only if it could attack, and this test comes before the busy, locked and docking tests, so a
    /// guarding fleet that can attack counts as idle even when one of those flags is set. Any other
    /// fleet is idle when any idle action definition can run on it.
    /// </summary>
    public static bool IsFleetIdle(Fleet fleet)
    {
        if (fleet.IsDestroyed)
        {
            return false;
        }
        if (fleet.IsGuarding)
        {
            Gui.AssertNotNull(FleetsScreen.AttackFleetActionDefinition);
            return FleetsScreen.AttackFleetActionDefinition.CanBeExecuted(fleet, null, null);
        }
        if (fleet.IsBusy || fleet.IsLocked || fleet.IsDocking)
        {
            return false;
        }
        Gui.AssertNotNull(FleetsScreen.IdleFleetActionDefinitions);
        for (int i = 0; i < FleetsScreen.IdleFleetActionDefinitions.Length; i++)
        {
            EntityActionDefinition entityActionDefinition = FleetsScreen.IdleFleetActionDefinitions[i];
            Gui.AssertNotNull(entityActionDefinition);
            if (entityActionDefinition.CanBeExecuted(fleet, null, null))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Picks a fleet to start an action at an orbit, in priority order. First come selected fleets
    /// the player owns (or any fleet under debug full control) that pass
    /// IsFleetValidForEntityAction. Next come docked fleets at the orbit that are not selected.
    /// Then comes the first fleet whose failure lacked the discard flag, then any docked fleet the
    /// player owns, and finally null.
    /// </summary>
    public static Fleet GetAnyInitiatorFleetForAction(EntityActionDefinition entityActionDefinition, GameNode orbit)
    {
        IGuiSelectedGarrisonsRepositoryService service = Services.GetService<IGuiSelectedGarrisonsRepositoryService>();
        ReadOnlyCollection<Garrison> garrisons = service.Garrisons;
        for (int i = 0; i < garrisons.Count; i++)
        {
            Fleet selectedFleet = garrisons[i] as Fleet;
            if (selectedFleet != null)
            {
                if (selectedFleet.Empire == Gui.PlayerEmpire || Gui.GuiService.DebugFullControlEnabled)
                {
                    // IsFleetValidForEntityAction appends fleets that fail without the discard
                    // flag to nonDiscardedFleets, which feeds the third fallback below.
                    if (selectedFleet != null && !selectedFleet.IsDestroyed && FleetsScreen.IsFleetValidForEntityAction(selectedFleet, entityActionDefinition, orbit, FleetsScreen.nonDiscardedFleets))
                    {
                        FleetsScreen.nonDiscardedFleets.Clear();
                        return selectedFleet;
                    }
                }
            }
        }
        ReadOnlyCollection<Fleet> dockedEntities = orbit.DockedEntities;
        foreach (Fleet dockedFleet in dockedEntities)
        {
            if (!garrisons.Contains(dockedFleet) && (dockedFleet.Empire == Gui.PlayerEmpire || Gui.GuiService.DebugFullControlEnabled) && FleetsScreen.IsFleetValidForEntityAction(dockedFleet, entityActionDefinition, orbit, FleetsScreen.nonDiscardedFleets))
            {
                FleetsScreen.nonDiscardedFleets.Clear();
                return dockedFleet;
            }
        }
        // Example: with nothing selected and docked fleets F1 (fails with the discard flag) and F2
        // (fails without it), neither loop returns. F2 is the only entry here, so F2 is returned.
        if (FleetsScreen.nonDiscardedFleets.Count > 0)
        {
            Fleet result = FleetsScreen.nonDiscardedFleets[0];
            FleetsScreen.nonDiscardedFleets.Clear();
            return result;
        }
        FleetsScreen.nonDiscardedFleets.Clear();
        // This last fallback checks only ownership, not debug full control, and does not consult
        // the action at all.
        foreach (Fleet ownedDockedFleet in dockedEntities)
        {
            if (ownedDockedFleet.Empire == Gui.PlayerEmpire)
            {
                return ownedDockedFleet;
            }
        }
        return null;
    }

    /// <summary>
    /// Rejects a null fleet, a null orbit, or a fleet at a different node than the orbit. Planet
    /// destruction is tested through CanDestroyPlanets rather than CanBeExecuted, so no failure
    /// infos are gathered in that branch. A failing fleet is recorded as a candidate unless its
    /// failure infos carry the discard flag.
    /// </summary>
    public static bool IsFleetValidForEntityAction(Fleet fleet, EntityActionDefinition entityActionDefinition, GameNode orbit, List<Fleet> nonDiscardedFleets)
    {
        if (fleet == null || orbit == null)
        {
            return false;
        }
        if (fleet.NodePosition != orbit.NodePosition)
        {
            return false;
        }
        if (entityActionDefinition is DestroyPlanetFleetActionDefinition)
        {
            if (fleet.CanDestroyPlanets())
            {
                return true;
            }
        }
        else if (entityActionDefinition.CanBeExecuted(fleet, FleetsScreen.failureInfosCache, null))
        {
            FleetsScreen.failureInfosCache.Clear();
            return true;
        }
        if (!FailureInfo.ContainsFlag(FailureInfo.DiscardFlag, FleetsScreen.failureInfosCache))
        {
            FleetsScreen.nonDiscardedFleets.Add(fleet);
        }
        FleetsScreen.failureInfosCache.Clear();
        return false;
    }

    /// <summary>
    /// Tells whether moving the given ships, and the hero if there is one, would leave an invisible
    /// source fleet with ships but no anti-vision source. The caller's list is modified while this
    /// runs: hero.HeroShip is appended so the hero counts as moved, and hero.Ship is removed before
    /// each return.
    /// </summary>
    public static bool CheckIfRemovingShipsCausesInvisibilityCancelation(List<Ship> ships, Hero hero)
    {
        // Holds the moved hero's GUID, compared below with each fleet's hero to tell whether that
        // fleet's hero is leaving.
        GameEntityGUID index = hero != null ? hero.GUID : GameEntityGUID.Zero;
        if (hero != null)
        {
            ships.Add(hero.HeroShip);
        }
        for (int i = 0; i < ships.Count; i++)
        {
            Fleet fleet = ships[i].Garrison as Fleet;
            if (fleet != null && fleet.IsInvisible)
            {
                if (!FleetsScreen.guidCache.Contains(fleet.GUID))
                {
                    FleetsScreen.guidCache.Add(fleet.GUID);
                    // A hero ship that stays behind and has anti-vision strength keeps the fleet
                    // hidden. Only fleets without one, or whose hero is the one being moved, are
                    // tested further.
                    if (fleet.HeroShip == null || fleet.HeroShip.Hero.GUID == index || fleet.HeroShip.GetPropertyValue(SimulationProperties.Fleet.AntiVisionStrengthForModule) <= 0f)
                    {
                        bool remainingShipHasAntiVision = false;
                        bool someShipsRemain = false;
                        for (int j = 0; j < fleet.Ships.Count; j++)
                        {
                            Ship ship = fleet.Ships[j];
                            if (!ships.Contains(ship))
                            {
                                someShipsRemain = true;
                                if (ship.GetPropertyValue(SimulationProperties.Fleet.AntiVisionStrengthForModule) > 0f)
                                {
                                    remainingShipHasAntiVision = true;
                                    break;
                                }
                            }
                        }
                        // Example: an invisible fleet of three ships where the only anti-vision
                        // ship is moved gives someShipsRemain true and remainingShipHasAntiVision false, so the result is true.
                        // Moving all three leaves nothing behind, so someShipsRemain stays false and no
                        // warning is raised.
                        if (someShipsRemain && !remainingShipHasAntiVision)
                        {
                            FleetsScreen.guidCache.Clear();
                            if (hero != null)
                            {
                                ships.Remove(hero.Ship);
                            }
                            return true;
                        }
                    }
                }
            }
        }
        FleetsScreen.guidCache.Clear();
        if (hero != null)
        {
            ships.Remove(hero.Ship);
        }
        return false;
    }

    /// <summary>
    /// Exit swaps back to the plain galaxy cursor and consumes the input. SleepForThisTurn posts an
    /// order for a single selected fleet but still returns false, so the input is not consumed.
    /// Other actions are ignored.
    /// </summary>
    public bool HandleInput(StaticString inputAction)
    {
        if (inputAction == InputAction.Exit)
        {
            this.CursorService.Target.ChangeCursor(typeof(GalaxyCursor), new object[]
            {
                Gui.GetCursor()
            });
            return true;
        }
        if (inputAction == InputAction.SleepForThisTurn)
        {
            ReadOnlyCollection<Garrison> garrisons = this.guiSelectedGarrisonsRepositoryService.Target.Garrisons;
            if (garrisons.Count == 1)
            {
                Fleet fleet = garrisons[0] as Fleet;
                if (fleet != null)
                {
                    OrderEntityAction order = new OrderEntityAction(fleet.Empire.Index, SleepForThisTurnFleetAction.ActionDefinitionReference, fleet, null);
                    fleet.Empire.PlayerControllers.Client.PostOrder(order);
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Forces every child GuiFrameExpander to the given state. OnBeginShow calls it with the saved
    /// ExpandFleetPanels option.
    /// </summary>
    public void SetupFrameExpanders(bool expand)
    {
        GuiFrameExpander[] componentsInChildren = GetComponentsInChildren<GuiFrameExpander>();
        for (int i = 0; i < componentsInChildren.Length; i++)
        {
            componentsInChildren[i].ForceExpansion(expand);
        }
    }

    /// <summary>
    /// Needs at least two selected garrisons; with fewer it returns false and a null failure. Every
    /// selected garrison must be a fleet that is out of encounter, in orbit at the first fleet's
    /// node, and not locked, and the first violation is reported. After that the fleets' non-hero
    /// ships together must pass CanCreateFleet.
    /// </summary>
    public bool CanMergeSelectedGarrisons(out FailureInfo failureInfo)
    {
        if (this.SelectedGarrisons.Count <= 1)
        {
            failureInfo = null;
            return false;
        }
        NodePosition nodePosition = this.SelectedGarrisons[0].NodePosition;
        bool hasHeroOnlyFleet = false;
        bool allPrivateering = true;
        bool anyPrivateering = false;
        List<Ship> nonHeroShips = new List<Ship>();
        for (int i = 0; i < this.SelectedGarrisons.Count; i++)
        {
            Fleet fleet = this.SelectedGarrisons[i] as Fleet;
            if (fleet == null)
            {
                failureInfo = new FailureInfo(FailureFlags.MustSelectOnlyFleets);
                return false;
            }
            if (fleet.IsInEncounter)
            {
                failureInfo = new FailureInfo(FailureFlags.EncounterInProgress);
                return false;
            }
            if (!fleet.Position.IsInOrbit)
            {
                failureInfo = new FailureInfo(FailureFlags.FleetNotInOrbit);
                return false;
            }
            if (fleet.NodePosition != nodePosition)
            {
                failureInfo = new FailureInfo(FailureFlags.FleetsNotInSameOrbit);
                return false;
            }
            if (fleet.IsLocked)
            {
                failureInfo = new FailureInfo(FailureFlags.SystemIsBeingFrozen);
                return false;
            }
            for (int j = 0; j < fleet.ShipsCount; j++)
            {
                Ship ship = fleet.Ships[j];
                if (!(ship is HeroShip))
                {
                    nonHeroShips.Add(ship);
                }
            }
            // anyPrivateering records whether any fleet is privateering and allPrivateering whether all are. Mixing
            // privateers with regular fleets is refused.
            anyPrivateering |= fleet.IsPrivateering;
            allPrivateering &= fleet.IsPrivateering;
            if (fleet.ShipsCount == 0 && fleet.AssignedHero != null)
            {
                hasHeroOnlyFleet = true;
            }
        }
        if (anyPrivateering && !allPrivateering)
        {
            failureInfo = new FailureInfo(FailureFlags.FleetIsPrivateers);
            return false;
        }
        // Example: fleet A with three ships and fleet B with only an assigned hero give
        // nonHeroShips three and hasHeroOnlyFleet true. If none of the three is AlwaysInSameFleet,
        // the merge is allowed without the CanCreateFleet check.
        if (this.SelectedGarrisons.Count == 2 && nonHeroShips.Count > 0 && hasHeroOnlyFleet)
        {
            bool hasShipAlwaysInSameFleet = false;
            for (int k = 0; k < nonHeroShips.Count; k++)
            {
                if (nonHeroShips[k].AlwaysInSameFleet)
                {
                    hasShipAlwaysInSameFleet = true;
                    break;
                }
            }
            if (!hasShipAlwaysInSameFleet)
            {
                failureInfo = null;
                return true;
            }
        }
        return DepartmentOfDefense.CanCreateFleet(nonHeroShips, out failureInfo);
    }

    /// <summary>
    /// Hero ships are removed from the panel selection before checking. An empty selection returns
    /// false with a null failure, but a selection of only hero ships still reaches CanCreateFleet
    /// with an empty list.
    /// </summary>
    public bool CanCreateFleetFromSelectedShips(out FailureInfo failureInfo)
    {
        List<Ship> selectedShips = this.ShipsManagementPanel.GetSelectedShips(false);
        if (selectedShips.Count == 0)
        {
            failureInfo = null;
            return false;
        }
        List<Ship> list = new List<Ship>();
        for (int i = 0; i < selectedShips.Count; i++)
        {
            if (!(selectedShips[i] is HeroShip))
            {
                list.Add(selectedShips[i]);
            }
        }
        return DepartmentOfDefense.CanCreateFleet(list, out failureInfo);
    }

    /// <summary>
    /// Stops at the first garrison that is not a fleet, is destroyed, or cannot be disbanded. A
    /// destroyed fleet returns false with a null failure, and an empty selection returns true.
    /// </summary>
    public bool CanDisbandSelectedGarrisons(out FailureInfo failureInfo)
    {
        for (int i = 0; i < this.SelectedGarrisons.Count; i++)
        {
            Fleet fleet = this.SelectedGarrisons[i] as Fleet;
            if (fleet == null)
            {
                failureInfo = new FailureInfo(FailureFlags.MustSelectOnlyFleets);
                return false;
            }
            if (fleet.IsDestroyed)
            {
                failureInfo = null;
                return false;
            }
            if (!this.DepartmentOfDefense.CanDisbandFleet(fleet, out failureInfo))
            {
                return false;
            }
        }
        failureInfo = null;
        return true;
    }

    public void CreateFleet(List<Ship> ships)
    {
        this.CreateFleet(ships, null);
    }

    /// <summary>
    /// The source garrison comes from the first ship, or from the hero's assignation when no ships
    /// are given. It must sit at a valid node, because TransferShips uses that node when the
    /// destination GUID passed to it is not valid.
    /// </summary>
    public void CreateFleet(List<Ship> ships, Hero hero)
    {
        if (ships == null)
        {
            throw new ArgumentNullException("ships");
        }
        if (hero == null && ships.Count == 0)
        {
            throw new Cyrotor.Diagnostics.Exception("The ship must contains at least one ship.");
        }
        Garrison garrison = (ships.Count > 0) ? ships[0].Garrison : (hero.Role.Assignation as Garrison);
        if (garrison == null || garrison.NodePosition == NodePosition.Invalid)
        {
            throw new Cyrotor.Diagnostics.Exception("The garrison must be valid.");
        }
        this.TransferShips(ships, hero, GameEntityGUID.Zero, garrison.NodePosition);
    }

    /// <summary>
    /// Only works from a single selected hangar; anything else logs an error and does nothing. A
    /// failed CanCreateFleet check returns silently.
    /// </summary>
    public void CreateFleetFromSelectedShips()
    {
        if (this.SelectedGarrisons.Count != 1 || !(this.SelectedGarrisons[0] is Hangar))
        {
            Gui.LogError("There must by only one selected garrison, and it must be the hangar.");
            return;
        }
        FailureInfo failureInfo;
        List<Ship> selectedShips = this.ShipsManagementPanel.GetSelectedShips(false);
        if (DepartmentOfDefense.CanCreateFleet(selectedShips, out failureInfo))
        {
            this.CreateFleet(selectedShips);
        }
    }

    public void MergeSelectedFleets()
    {
        // Hangars are filtered out. Nothing happens unless at least two fleets remain, since a
        // merge needs two.
        GameEntityGUID[] fleetGuids = this.SelectedGarrisons.Where((Garrison garrison) => garrison is Fleet).Select((Garrison garrison) => garrison.GUID).ToArray();
        if (fleetGuids.Length > 1)
        {
            // The window stays disabled until OnOrderComplete, so the player cannot post a second
            // order against the same garrisons meanwhile.
            this.AgeTransform.Enable = false;
            PlayerController activePlayerController = Gui.GetActivePlayerController();
            Order order = new OrderMergeFleets(activePlayerController.Empire.Index, fleetGuids);
            activePlayerController.PostOrder(order, new EventHandler<TicketRaisedEventArgs>(this.OnOrderComplete));
        }
    }

    /// <summary>
    /// Gathers the ships of every selected fleet that passes CanDisbandFleet and skips the rest
    /// silently. All of them go into a single order, and nothing is posted when no ship qualifies.
    /// </summary>
    public void DisbandSelectedFleets()
    {
        List<Ship> disbandedShips = new List<Ship>();
        for (int i = 0; i < this.SelectedGarrisons.Count; i++)
        {
            Fleet fleet = this.SelectedGarrisons[i] as Fleet;
            if (fleet != null)
            {
                FailureInfo failureInfo;
                if (this.DepartmentOfDefense.CanDisbandFleet(fleet, out failureInfo))
                {
                    disbandedShips.AddRange(fleet.Ships);
                }
            }
        }
        GameEntityGUID[] shipGuids = disbandedShips.Select((Ship ship) => ship.GUID).ToArray<GameEntityGUID>();
        if (shipGuids.Length > 0)
        {
            this.AgeTransform.Enable = false;
            PlayerController activePlayerController = Gui.GetActivePlayerController();
            Order order = new OrderDisbandShips(activePlayerController.Empire.Index, shipGuids);
            activePlayerController.PostOrder(order, new EventHandler<TicketRaisedEventArgs>(this.OnOrderComplete));
        }
    }

    /// <summary>
    /// An empty list posts nothing. Otherwise the ship GUIDs are posted in list order and the
    /// window is disabled until the order completes.
    /// </summary>
    public void ScrapShips(List<Ship> ships)
    {
        if (ships.Count <= 0)
        {
            return;
        }
        GameEntityGUID[] orderedShipGuids = ships.Select((Ship ship) => ship.GUID).ToArray<GameEntityGUID>();
        PlayerController activePlayerController = Gui.GetActivePlayerController();
        Order order = new OrderScrapShips(activePlayerController.Empire.Index, orderedShipGuids, true, false, true);
        this.AgeTransform.Enable = false;
        activePlayerController.PostOrder(order, new EventHandler<TicketRaisedEventArgs>(this.OnOrderComplete));
    }

    /// <summary>
    /// Besides a non-empty list, selling needs the trading service to allow the player's empire to
    /// sell ships. Otherwise it returns without posting.
    /// </summary>
    public void SellShips(List<Ship> ships)
    {
        if (ships.Count <= 0)
        {
            return;
        }
        ITradingManagementService service = Services.GetService<ITradingManagementService>();
        Gui.AssertNotNull(service);
        if (!service.CanSellShips(Gui.PlayerEmpire, null))
        {
            return;
        }
        GameEntityGUID[] orderedShipGuids = ships.Select((Ship ship) => ship.GUID).ToArray<GameEntityGUID>();
        PlayerController activePlayerController = Gui.GetActivePlayerController();
        Order order = new OrderSelloutTradableShips(activePlayerController.Empire.Index, orderedShipGuids);
        this.AgeTransform.Enable = false;
        activePlayerController.PostOrder(order, new EventHandler<TicketRaisedEventArgs>(this.OnOrderComplete));
    }

    /// <summary>
    /// A duplicate only logs a warning. A hangar added to a non-empty list is inserted at the
    /// front, for example [A, B] plus a hangar gives [Hangar, A, B]. The descriptor and
    /// assigned-hero subscriptions make later changes to the garrison mark the window dirty.
    /// </summary>
    public void AddGarrison(Garrison garrison)
    {
        Gui.AssertNotNull(garrison);
        if (this.Garrisons.Contains(garrison))
        {
            Gui.LogWarning("Trying to add the garrison '{0}' to the FleetsScreen garrison while it is already recorded", new object[]
            {
                garrison.Name
            });
            return;
        }
        if (this.Garrisons.Count > 0 && garrison is Hangar)
        {
            this.Garrisons.Insert(0, garrison);
        }
        else
        {
            this.Garrisons.Add(garrison);
        }
        garrison.DescriptorCollectionChanged += this.Fleet_DescriptorCollectionChanged;
        Fleet fleet = garrison as Fleet;
        if (fleet != null)
        {
            fleet.AssignedHeroChanged += this.Fleet_AssignedHeroChanged;
        }
    }

    /// <summary>
    /// Unsubscribes only when the garrison was listed, which mirrors AddGarrison and keeps each
    /// handler attached at most once.
    /// </summary>
    public void RemoveGarrison(Garrison garrison)
    {
        Gui.AssertNotNull(garrison);
        if (!this.Garrisons.Remove(garrison))
        {
            Gui.LogWarning("Trying to remove the garrison '{0}' from the FleetsScreen garrison while it wasn't recorded", new object[]
            {
                garrison.Name
            });
            return;
        }
        garrison.DescriptorCollectionChanged -= this.Fleet_DescriptorCollectionChanged;
        Fleet fleet = garrison as Fleet;
        if (fleet != null)
        {
            fleet.AssignedHeroChanged -= this.Fleet_AssignedHeroChanged;
        }
    }

    /// <summary>
    /// Iterates backward because RemoveGarrison shrinks the list.
    /// </summary>
    public void RemoveAllGarrisons()
    {
        for (int i = this.Garrisons.Count - 1; i >= 0; i--)
        {
            this.RemoveGarrison(this.Garrisons[i]);
        }
    }

    /// <summary>
    /// While the window is hidden the fleet is stored and selected in OnBeginShow, after the list
    /// has been rebuilt to contain it.
    /// </summary>
    public void SelectIdleFleet(Fleet fleet)
    {
        if (base.Shown)
        {
            this.SelectGarrisonRadioMode(fleet);
        }
        else
        {
            this.garrisonToSelectAtNextShowing = fleet;
        }
    }

    /// <summary>
    /// Already selected garrisons and destroyed fleets are refused with a warning. Dirty is still
    /// set in that case.
    /// </summary>
    public void SelectGarrison(Garrison garrison)
    {
        if (!this.SelectedGarrisons.Contains(garrison) && (!(garrison is Fleet) || !((Fleet)garrison).IsDestroyed))
        {
            this.SelectedGarrisons.Add(garrison);
            // The sort keeps the selection in list order. A garrison missing from Garrisons has
            // index -1 and sorts first.
            this.SelectedGarrisons.Sort((Garrison left, Garrison right) => this.Garrisons.IndexOf(left).CompareTo(this.Garrisons.IndexOf(right)));
            // The repository is what GetAnyInitiatorFleetForAction and HandleInput read, so it
            // must be kept in step with SelectedGarrisons.
            if (this.guiSelectedGarrisonsRepositoryService != null && this.guiSelectedGarrisonsRepositoryService.IsAlive)
            {
                guiSelectedGarrisonsRepositoryService.Target.Register(garrison);
            }
            this.OnSelectedFleetsCollectionChanged(CollectionChangeAction.Add, garrison);
        }
        else
        {
            Gui.LogWarning("Trying to select a garrison which was already selected.");
        }
        this.Dirty = true;
    }

    /// <summary>
    /// Coroutine that yields one frame at a time until the galaxy view reaches its overview level.
    /// It then selects the fleet's docking slot through the cursor service, looking the slot up
    /// when none is given, and selects the fleet in this window.
    /// </summary>
    public IEnumerator SelectFleetWhenViewReady(Fleet fleet, DockingSlotCursorTarget dockingSlotCursorTarget = null)
    {
        IViewService viewService = Services.GetService<IViewService>();
        Gui.AssertNotNull(viewService);
        GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
        while (!(galaxyView.GalaxyViewLevelCurrent is GalaxyViewLevel_GalaxyOverview))
        {
            yield return null;
        }
        if (dockingSlotCursorTarget == null)
        {
            IVisibleDockingSlotRepositoryService dockingSlotRepositoryService = Services.GetService<IVisibleDockingSlotRepositoryService>();
            Gui.AssertNotNull(dockingSlotRepositoryService);
            dockingSlotCursorTarget = dockingSlotRepositoryService.GetDockingSlotWithFleet(fleet);
            Gui.AssertNotNull(dockingSlotCursorTarget);
        }
        ICursorService cursorService = Services.GetService<ICursorService>();
        Gui.AssertNotNull(cursorService);
        cursorService.Select(dockingSlotCursorTarget);
        this.SelectIdleFleet(fleet);
        yield break;
    }

    /// <summary>
    /// Mirrors SelectGarrison: it unregisters from the repository and raises the event only when
    /// the garrison was actually selected. Otherwise it logs a warning.
    /// </summary>
    public void UnselectGarrison(Garrison garrison)
    {
        if (this.SelectedGarrisons.Remove(garrison))
        {
            if (this.guiSelectedGarrisonsRepositoryService != null && this.guiSelectedGarrisonsRepositoryService.IsAlive)
            {
                this.guiSelectedGarrisonsRepositoryService.Target.Unregister(garrison);
            }
            this.OnSelectedFleetsCollectionChanged(CollectionChangeAction.Remove, garrison);
        }
        else
        {
            Gui.LogWarning("Trying to unselect a garrison which wasn't selected.");
        }
        this.Dirty = true;
    }

    /// <summary>
    /// Example: with [A, B] selected, radio-selecting B unselects A and leaves B selected without
    /// raising a second add event for it. Radio-selecting C unselects both and then selects C.
    /// </summary>
    public void SelectGarrisonRadioMode(Garrison garrison)
    {
        for (int i = this.SelectedGarrisons.Count - 1; i >= 0; i--)
        {
            Garrison selectedGarrison = this.SelectedGarrisons[i];
            if (selectedGarrison != garrison)
            {
                this.UnselectGarrison(selectedGarrison);
            }
        }
        if (this.SelectedGarrisons.Count == 0)
        {
            this.SelectGarrison(garrison);
        }
        else
        {
            Gui.Assert(this.SelectedGarrisons[0] == garrison);
        }
        this.Dirty = true;
    }

    /// <summary>
    /// Hangars are not selected, only fleets, and they are added in list order.
    /// </summary>
    public void SelectAllFleets()
    {
        this.UnselectAllGarrisons();
        for (int i = 0; i < this.Garrisons.Count; i++)
        {
            if (this.Garrisons[i] is Fleet)
            {
                this.SelectGarrison(this.Garrisons[i]);
            }
        }
        this.Dirty = true;
    }

    public void UnselectAllGarrisons()
    {
        for (int i = this.SelectedGarrisons.Count - 1; i >= 0; i--)
        {
            this.UnselectGarrison(this.SelectedGarrisons[i]);
        }
        this.Dirty = true;
    }

    /// <summary>
    /// The dragged item shows the initiating ship, while the fleet panel is given the whole ship
    /// selection. The hero is included only when its hero ship is selected in the hero panel.
    /// </summary>
    public void OnDragStarted(ShipItem shipItemDragInitiator)
    {
        this.ShipItemDragged.AgeTransform.Visible = true;
        this.ShipItemDragged.Bind(shipItemDragInitiator.GuiShip, null);
        Hero hero = null;
        if (this.FleetHeroPanel.IsHeroShipSelected)
        {
            hero = this.FleetHeroPanel.GuiHero.Hero;
        }
        List<Ship> selectedShips = this.ShipsManagementPanel.GetSelectedShips(false);
        this.FleetsManagementPanel.OnShipsDragStarted(selectedShips, hero);
        UnityCoroutine.StartCoroutine(this.ShipItemDragged, this.ShipItemDragged.RepositionAtEveryFrameWhileVisible(), new EventHandler<CoroutineExceptionEventArgs>(Gui.CoroutineExceptionCb));
    }

    /// <summary>
    /// A drop counts only when the cursor is inside the fleet list scroll view. Over a listed
    /// garrison the ships are transferred if CanTransferShips allows it; over empty space a new
    /// fleet is created if CanCreateFleet allows it. The drag visuals are torn down in every case.
    /// </summary>
    public void OnDragCompleted()
    {
        if (this.FleetsManagementPanel.FleetLinesScrollView.AgeTransform.GetGlobalPosition().Contains(AgeManager.Instance.Cursor))
        {
            FailureInfo failureInfo;
            Garrison dragDestinationGarrison = this.FleetsManagementPanel.GetDragDestinationGarrison();
            List<Ship> selectedShips = this.ShipsManagementPanel.GetSelectedShips(false);
            Hero hero = this.FleetHeroPanel.IsHeroShipSelected ? this.FleetHeroPanel.GuiHero.Hero : null;
            if (dragDestinationGarrison != null)
            {
                if (DepartmentOfDefense.CanTransferShips(dragDestinationGarrison, selectedShips, hero, out failureInfo))
                {
                    this.TransferShips(selectedShips, hero, dragDestinationGarrison.GUID, NodePosition.Invalid);
                }
            }
            else if (DepartmentOfDefense.CanCreateFleet(selectedShips, hero, out failureInfo))
            {
                this.CreateFleet(selectedShips, hero);
            }
        }
        this.FleetsManagementPanel.OnShipsDragCompleted();
        this.ShipItemDragged.AgeTransform.Visible = false;
        this.ShipItemDragged.Unbind();
    }

    /// <summary>
    /// The visibility of the dragged item is the only record that a drag is in progress.
    /// </summary>
    public bool IsDragInProgress()
    {
        return this.ShipItemDragged.AgeTransform.Visible;
    }

    public event CollectionChangeEventHandler SelectedGarrisonsCollectionChanged;

    public event Action AttachMothershipHighlightRequested;

    /// <summary>
    /// Ship GUIDs are sent in list order. A valid destination GUID transfers into that garrison.
    /// Otherwise the order targets the node and waitingForGarrisonCreation is set, so the fleet the
    /// order creates gets selected when it appears.
    /// </summary>
    private void TransferShips(List<Ship> ships, Hero hero, GameEntityGUID destinationGarrisonGUID, NodePosition nodePosition)
    {
        List<GameEntityGUID> orderedInvolvedShipGuids = ships.Select((Ship ship) => ship.GUID).ToList<GameEntityGUID>();
        PlayerController activePlayerController = Gui.GetActivePlayerController();
        Order order;
        if (destinationGarrisonGUID.IsValid)
        {
            order = new OrderTransferShips(activePlayerController.Empire.Index, orderedInvolvedShipGuids, (hero != null) ? hero.GUID : GameEntityGUID.Zero, destinationGarrisonGUID);
        }
        else
        {
            Gui.Assert(nodePosition.IsValid);
            order = new OrderTransferShips(activePlayerController.Empire.Index, orderedInvolvedShipGuids, (hero != null) ? hero.GUID : GameEntityGUID.Zero, nodePosition);
            this.waitingForGarrisonCreation = true;
        }
        // When the move would end a fleet's invisibility, the order is parked in pendingOrder and
        // only posted once the message box is answered with Ok.
        if (FleetsScreen.CheckIfRemovingShipsCausesInvisibilityCancelation(ships, hero))
        {
            this.pendingOrder = order;
            string confirmationMessage = Gui.Localize("%ShipsManagementOperationWillCancelInvisibility") + " " + Gui.Localize("%ShipsManagementOperationConfirmation");
            Gui.GuiService.ShowMessage(confirmationMessage, MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnOrderConfirmation), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
        }
        else
        {
            activePlayerController.PostOrder(order, new EventHandler<TicketRaisedEventArgs>(this.OnOrderComplete));
        }
    }

    public void RequestAttachMothershipHighlight()
    {
        // The delegate is copied to a local before the null check so it cannot change between the
        // check and the call.
        Action attachMothershipHighlightRequested = this.AttachMothershipHighlightRequested;
        if (attachMothershipHighlightRequested != null)
        {
            attachMothershipHighlightRequested();
        }
    }

    /// <summary>
    /// RemoveAllGarrisons leaves SelectedGarrisons alone, so garrisons still listed after the
    /// rebuild keep their selection. Only garrisons that disappear are moved to
    /// recentlyDeselectedGarrisons.
    /// </summary>
    private void RebuildListOfGarrisons()
    {
        this.RemoveAllGarrisons();
        Empire playerEmpire = Gui.PlayerEmpire;
        DepartmentOfTheInterior agency = playerEmpire.GetAgency<DepartmentOfTheInterior>();
        Gui.AssertNotNull(agency);
        for (int i = 0; i < this.selectedGalaxyGarrisonContainers.Count; i++)
        {
            foreach (GalaxyGarrison galaxyGarrison in this.selectedGalaxyGarrisonContainers[i].GalaxyGarrisons)
            {
                if (galaxyGarrison == null || galaxyGarrison.Garrison == null)
                {
                    continue;
                }
                Fleet fleet = galaxyGarrison.Garrison as Fleet;
                // Foreign fleets are kept as long as the player sees them at least at the Visible
                // layer. Destroyed fleets are always dropped.
                if (fleet != null && (fleet.IsDestroyed || fleet.Visibility[playerEmpire] < EntityVisibility.Layer.Visible))
                {
                    continue;
                }
                Hangar hangar = galaxyGarrison.Garrison as Hangar;
                if (hangar != null)
                {
                    // Only the player's own hangars in colonized star systems are shown. The
                    // Contains check stops a hangar reached through two containers from being
                    // listed twice.
                    if (hangar.Empire != playerEmpire)
                    {
                        continue;
                    }
                    ColonizedStarSystem colonizedStarSystem = agency.GetStarSystem(hangar.NodePosition, false);
                    if (colonizedStarSystem.State != StarSystemState.Colony)
                    {
                        continue;
                    }
                    if (this.Garrisons.Contains(hangar))
                    {
                        continue;
                    }
                }
                this.AddGarrison(galaxyGarrison.Garrison);
            }
        }
        // Example: fleet A is selected and vanishes in one rebuild, so it is recorded below. If
        // the next rebuild lists A again, the current selection is replaced by A.
        if (this.recentlyDeselectedGarrisons.Count > 0)
        {
            this.UnselectAllGarrisons();
            for (int j = 0; j < this.Garrisons.Count; j++)
            {
                if (this.recentlyDeselectedGarrisons.Contains(this.Garrisons[j]) && !this.SelectedGarrisons.Contains(this.Garrisons[j]))
                {
                    this.SelectGarrison(this.Garrisons[j]);
                }
            }
        }
        this.recentlyDeselectedGarrisons.Clear();
        for (int k = this.SelectedGarrisons.Count - 1; k >= 0; k--)
        {
            if (!this.Garrisons.Contains(this.SelectedGarrisons[k]))
            {
                this.recentlyDeselectedGarrisons.Add(this.SelectedGarrisons[k]);
                this.UnselectGarrison(this.SelectedGarrisons[k]);
            }
        }
    }

    /// <summary>
    /// Base loading runs first. Then the idle and attack action definitions are resolved from the
    /// fleet action buttons, and the layout values are captured divided by the upscale factor. The
    /// method waits for the GUI service before wiring the panels with this window as their
    /// garrisons handler and hooking dock label clicks.
    /// </summary>
    protected override IEnumerator Load()
    {
        yield return base.Load();
        FleetsScreen.FleetsScreenGuiElement = (Gui.GetGuiElement("FleetsScreenGuiElement") as FleetsScreenGuiElement);
        Gui.AssertNotNull(FleetsScreen.FleetsScreenGuiElement);
        List<EntityActionDefinition> idleFleetActionDefinitions = new List<EntityActionDefinition>();
        for (int i = 0; i < FleetsScreen.FleetsScreenGuiElement.FleetActionButtons.Length; i++)
        {
            EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(FleetsScreen.FleetsScreenGuiElement.FleetActionButtons[i].ActionDefinitionName);
            Gui.AssertNotNull(entityActionDefinition);
            if (entityActionDefinition.ConsiderForIdleFleets)
            {
                idleFleetActionDefinitions.Add(entityActionDefinition);
            }
        }
        FleetsScreen.IdleFleetActionDefinitions = idleFleetActionDefinitions.ToArray();
        FleetsScreen.AttackFleetActionDefinition = EntityActionDefinition.GetEntityActionDefinition(AttackFleetAction.ActionDefinitionReference);
        this.Garrisons = new List<Garrison>();
        this.SelectedGarrisons = new List<Garrison>();
        float upscaleFactor = AgeUtils.CurrentUpscaleFactor();
        this.shipsManagementPanelLeftMarginWithHeroVisible = this.ShipsManagementPanel.AgeTransform.PixelMarginLeft / upscaleFactor;
        this.shipsManagementPanelLeftMarginWithHeroHidden = this.FleetHeroPanel.AgeTransform.PixelMarginLeft / upscaleFactor;
        this.heroAndShipsPanelWidthWide = this.HeroAndShipsPanel.AgeTransform.Width / upscaleFactor;
        this.CursorService = Services.GetServiceWeakRef<ICursorService>();
        yield return Gui.WaitForServiceThenAssignWeakRef<IGuiService>(delegate (Cyrotor.WeakReference<IGuiService> service)
        {
            this.GuiService = service;
        });
        this.FleetActionsPanel.Load();
        this.FleetsManagementPanel.Load();
        this.FleetHeroPanel.GuiGarrisonsHandler = this;
        this.FleetHeroPanel.Load(base.gameObject);
        this.ShipsManagementPanel.GuiGarrisonsHandler = this;
        this.ShipsManagementPanel.Load();
        this.ShipsManagementPanel.OnShipCollectionChanged += this.ShipsManagementPanel_OnShipCollectionChanged;
        this.ShipsManagementPanel.OnShipSelectionChanged += this.ShipsManagementPanel_OnShipSelectionChanged;
        this.ShipItemDragged.AgeTransform.Visible = false;
        if (this.GuiService.IsAlive)
        {
            DockLabelsWindow window = this.GuiService.Target.GetWindow<DockLabelsWindow>(true);
            window.DockLabelClicked += this.DockLabelsWindow_DockLabelClicked;
        }

        yield break;
    }

    /// <summary>
    /// Undoes Load in roughly reverse order: container handlers, panels, dock label handler, then
    /// the service references and static definitions. After this, IsFleetIdle asserts because the
    /// definitions are null.
    /// </summary>
    protected override void Unload()
    {
        this.ClearSelectedContainers();
        this.FleetActionsPanel.Unload();
        this.FleetsManagementPanel.Unload();
        this.FleetHeroPanel.Unload();
        this.ShipsManagementPanel.OnShipCollectionChanged -= this.ShipsManagementPanel_OnShipCollectionChanged;
        this.ShipsManagementPanel.OnShipSelectionChanged -= this.ShipsManagementPanel_OnShipSelectionChanged;
        this.ShipsManagementPanel.Unload();
        if (this.GuiService.IsAlive)
        {
            DockLabelsWindow window = this.GuiService.Target.GetWindow<DockLabelsWindow>(true);
            window.DockLabelClicked -= this.DockLabelsWindow_DockLabelClicked;
        }
        this.CursorService = null;
        this.GuiService = null;
        this.Garrisons = null;
        FleetsScreen.FleetsScreenGuiElement = null;
        FleetsScreen.IdleFleetActionDefinitions = null;
        FleetsScreen.AttackFleetActionDefinition = null;
        base.Unload();
    }

    /// <summary>
    /// The trading company service is optional and only marks the actions panel dirty. The
    /// selected-garrisons repository is held weakly, and assigning TimeBubbleRepositoryService
    /// subscribes to its changes.
    /// </summary>
    protected override IEnumerator OnGameCreated()
    {
        yield return base.OnGameCreated();
        ITradingCompanyRepositoryService service = Services.GetService<ITradingCompanyRepositoryService>();
        if (service != null)
        {
            service.TradingCompanyRepositoryChange += this.TradingCompanyRepositoryService_TradingCompanyRepositoryChange;
        }
        this.guiSelectedGarrisonsRepositoryService = Services.GetServiceWeakRef<IGuiSelectedGarrisonsRepositoryService>();
        this.TimeBubbleRepositoryService = Services.GetService<ITimeBubbleRepositoryService>();
        yield break;
    }

    /// <summary>
    /// Mirrors OnGameCreated, dropping the repository references and the time bubble subscription.
    /// </summary>
    protected override void OnGameReleasing()
    {
        base.OnGameReleasing();
        ITradingCompanyRepositoryService service = Services.GetService<ITradingCompanyRepositoryService>();
        if (service != null)
        {
            service.TradingCompanyRepositoryChange -= this.TradingCompanyRepositoryService_TradingCompanyRepositoryChange;
        }
        this.guiSelectedGarrisonsRepositoryService = null;
        this.TimeBubbleRepositoryService = null;
    }

    /// <summary>
    /// A pending rebuild runs first, so the selection and layout below work on the current list.
    /// </summary>
    protected override void Refresh()
    {
        if (this.listOfGarrisonsDirty)
        {
            this.listOfGarrisonsDirty = false;
            this.RebuildListOfGarrisons();
        }
        base.Refresh();
        // A fleet waiting to be selected ends the creation wait. It also skips the auto-close
        // check, since the list was just rebuilt around it.
        if (this.garrisonToSelectAtNextRefresh != null)
        {
            this.SelectGarrisonRadioMode(this.garrisonToSelectAtNextRefresh);
            this.waitingForGarrisonCreation = false;
            this.garrisonToSelectAtNextRefresh = null;
        }
        else if (this.Garrisons.Count == 0 || (this.Garrisons.Count == 1 && this.Garrisons[0] is Hangar && this.Garrisons[0].ShipsCount == 0))
        {
            Gui.GuiService.HideWindow(this, false);
            return;
        }
        this.RefreshGarrisonSelection();
        // ownsGarrisons is whether the listed garrisons belong to the player, isMultipleSelection whether several are
        // selected, hasHeroPanelContent whether the hero panel has something to show, isHangarOnlySelected whether the hangar
        // alone is selected and isSingleAutomatedFleetSelected whether a single automated fleet is selected.
        bool ownsGarrisons = this.Garrisons.Count > 0 && this.Garrisons[0].Empire == Gui.PlayerEmpire;
        bool isMultipleSelection = this.SelectedGarrisons.Count > 1;
        bool hasHeroPanelContent = false;
        if (ownsGarrisons)
        {
            hasHeroPanelContent = (this.DepartmentOfEducation.ActiveHeroes.Count > 0);
        }
        else if (this.SelectedGarrisons.Count == 1)
        {
            Fleet fleet = this.SelectedGarrisons[0] as Fleet;
            if (fleet != null && fleet.AssignedHero != null)
            {
                hasHeroPanelContent = true;
            }
        }
        bool isHangarOnlySelected = this.SelectedGarrisons.Count == 1 && this.SelectedGarrisons[0] is Hangar;
        bool isSingleAutomatedFleetSelected = this.SelectedGarrisons.Count == 1 && this.SelectedGarrisons[0] is Fleet && ((Fleet)this.SelectedGarrisons[0]).IsAutomated;
        // Example: with two fleets selected the hero panel is hidden and its margin dropped, and
        // ShowHeroShips lets hero ships appear among the ships instead. The width is the same in
        // every branch, recomputed from the stored value and the current upscale factor.
        if (isMultipleSelection || isSingleAutomatedFleetSelected)
        {
            this.ShipsManagementPanel.AgeTransform.PixelMarginLeft = this.shipsManagementPanelLeftMarginWithHeroHidden;
            this.HeroAndShipsPanel.AgeTransform.Width = this.heroAndShipsPanelWidthWide * AgeUtils.CurrentUpscaleFactor();
            this.ShipsManagementPanel.ShowHeroShips = true;
        }
        else if (isHangarOnlySelected)
        {
            this.ShipsManagementPanel.AgeTransform.PixelMarginLeft = this.shipsManagementPanelLeftMarginWithHeroHidden;
            this.HeroAndShipsPanel.AgeTransform.Width = this.heroAndShipsPanelWidthWide * AgeUtils.CurrentUpscaleFactor();
            this.ShipsManagementPanel.ShowHeroShips = false;
        }
        else if (!hasHeroPanelContent)
        {
            this.ShipsManagementPanel.AgeTransform.PixelMarginLeft = this.shipsManagementPanelLeftMarginWithHeroHidden;
            this.HeroAndShipsPanel.AgeTransform.Width = this.heroAndShipsPanelWidthWide * AgeUtils.CurrentUpscaleFactor();
            this.ShipsManagementPanel.ShowHeroShips = false;
        }
        else
        {
            this.ShipsManagementPanel.AgeTransform.PixelMarginLeft = this.shipsManagementPanelLeftMarginWithHeroVisible;
            this.HeroAndShipsPanel.AgeTransform.Width = this.heroAndShipsPanelWidthWide * AgeUtils.CurrentUpscaleFactor();
            this.ShipsManagementPanel.ShowHeroShips = false;
        }
        // The actions panel needs owned garrisons (or debug full control) and is hidden for a
        // single automated fleet. The hero panel needs hero content and a single selection that is
        // neither a hangar nor an automated fleet.
        this.SetPanelVisibilityAndRefresh(this.FleetActionsPanel, (ownsGarrisons || Gui.GuiService.DebugFullControlEnabled) && !isSingleAutomatedFleetSelected);
        this.SetPanelVisibilityAndRefresh(this.FleetsManagementPanel, true);
        this.SetPanelVisibilityAndRefresh(this.HeroAndShipsPanel, true);
        this.SetPanelVisibilityAndRefresh(this.FleetHeroPanel, hasHeroPanelContent && !isMultipleSelection && !isHangarOnlySelected && !isSingleAutomatedFleetSelected);
        this.SetPanelVisibilityAndRefresh(this.ShipsManagementPanel, true);
    }

    /// <summary>
    /// Only acts when nothing is selected. A leading hangar is skipped when another garrison
    /// exists, so [Hangar, A] selects A while [Hangar] selects the hangar.
    /// </summary>
    private void RefreshGarrisonSelection()
    {
        if (this.SelectedGarrisons.Count == 0 && this.Garrisons.Count > 0)
        {
            if (this.Garrisons[0] is Hangar && this.Garrisons.Count > 1)
            {
                this.SelectGarrison(this.Garrisons[1]);
            }
            else
            {
                this.SelectGarrison(this.Garrisons[0]);
            }
        }
    }

    /// <summary>
    /// A hidden panel is shown and a shown one is refreshed at once.
    /// </summary>
    private void SetPanelVisibilityAndRefresh(GuiPanel panel, bool visible)
    {
        if (visible)
        {
            if (!panel.Shown)
            {
                panel.Show();
            }
            else
            {
                panel.RefreshNow();
            }
        }
        else
        {
            panel.Hide();
        }
    }

    /// <summary>
    /// Expects a fleet. When no visible docking slot holds it, the cursor selection is left
    /// unchanged.
    /// </summary>
    private void SelectGarrisonInView(Garrison garrison)
    {
        Fleet fleet = garrison as Fleet;
        Gui.AssertNotNull(fleet);
        IVisibleDockingSlotRepositoryService service = Services.GetService<IVisibleDockingSlotRepositoryService>();
        Gui.AssertNotNull(service);
        DockingSlotCursorTarget dockingSlotWithFleet = service.GetDockingSlotWithFleet(fleet);
        if (dockingSlotWithFleet != null)
        {
            this.CursorService.Target.Select(dockingSlotWithFleet);
        }
    }

    /// <summary>
    /// The list is rebuilt before the deferred selection is applied, so the fleet is in Garrisons
    /// when SelectGarrison sorts by its index. The saved expansion option is applied before the
    /// immediate refresh.
    /// </summary>
    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.ShipItemDragged.AgeTransform.Visible = false;
        this.RebuildListOfGarrisons();
        if (this.garrisonToSelectAtNextShowing != null)
        {
            this.SelectGarrisonRadioMode(this.garrisonToSelectAtNextShowing);
            this.garrisonToSelectAtNextShowing = null;
        }
        IGuiOptionsService service = Services.GetService<IGuiOptionsService>();
        this.SetupFrameExpanders(service.ExpandFleetPanels);
        this.RefreshNow();
    }

    /// <summary>
    /// Any drag in progress is cancelled first. The selection is cleared before the garrisons are
    /// removed, so the repository and the event listeners see every unselect, and each garrison
    /// handler is detached before the panels hide instantly.
    /// </summary>
    protected override void OnBeginHide(bool instant)
    {
        DragDropWindow window = Gui.GuiService.GetWindow<DragDropWindow>(true);
        if (window.IsDragDropInProgress)
        {
            window.CancelDragDrop();
        }
        this.UnselectAllGarrisons();
        for (int i = this.Garrisons.Count - 1; i >= 0; i--)
        {
            this.RemoveGarrison(this.Garrisons[i]);
        }
        this.FleetActionsPanel.Hide(true);
        this.FleetsManagementPanel.Hide(true);
        this.HeroAndShipsPanel.Hide(true);
        this.FleetHeroPanel.Hide(true);
        this.ShipsManagementPanel.Hide(true);
        base.OnBeginHide(instant);
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();
    }

    private void ClearSelectedContainers()
    {
        for (int i = 0; i < this.selectedGalaxyGarrisonContainers.Count; i++)
        {
            this.selectedGalaxyGarrisonContainers[i].GalaxyGarrisonsCollectionChanged -= this.GalaxyGarrisonContainer_GalaxyGarrisonsCollectionChanged;
        }
        this.selectedGalaxyGarrisonContainers.Clear();
    }

    /// <summary>
    /// Each container may be added only once. A container the player owns also brings its linked
    /// container, so both sets of garrisons are listed and watched together.
    /// </summary>
    private void SelectContainers(Cyrotor.Unity.View.CursorTarget[] targets)
    {
        for (int i = 0; i < targets.Length; i++)
        {
            IGalaxyGarrisonContainer galaxyGarrisonContainer = targets[i] as IGalaxyGarrisonContainer;
            if (galaxyGarrisonContainer != null)
            {
                Game.Assert(!this.selectedGalaxyGarrisonContainers.Contains(galaxyGarrisonContainer));
                galaxyGarrisonContainer.GalaxyGarrisonsCollectionChanged += this.GalaxyGarrisonContainer_GalaxyGarrisonsCollectionChanged;
                this.selectedGalaxyGarrisonContainers.Add(galaxyGarrisonContainer);
                IGalaxyGarrisonContainer linkedContainer = galaxyGarrisonContainer.LinkedContainer;
                if (galaxyGarrisonContainer.Empire == Gui.PlayerEmpire && linkedContainer != null)
                {
                    linkedContainer.GalaxyGarrisonsCollectionChanged += this.GalaxyGarrisonContainer_GalaxyGarrisonsCollectionChanged;
                    this.selectedGalaxyGarrisonContainers.Add(linkedContainer);
                }
            }
        }
    }

    /// <summary>
    /// Ok posts the parked order and disables the window until it completes. Any other answer drops
    /// the order, ends the creation wait and repaints.
    /// </summary>
    private void OnOrderConfirmation(object sender, MessageBoxResultEventArgs e)
    {
        Gui.AssertNotNull(this.pendingOrder);
        if (e.Result == MessageBoxResult.Ok)
        {
            this.AgeTransform.Enable = false;
            PlayerController activePlayerController = Gui.GetActivePlayerController();
            activePlayerController.PostOrder(this.pendingOrder, new EventHandler<TicketRaisedEventArgs>(this.OnOrderComplete));
        }
        else
        {
            this.pendingOrder = null;
            this.waitingForGarrisonCreation = false;
            this.Dirty = true;
        }
    }

    /// <summary>
    /// Acts only when something is selected and a clicked target is an already selected container.
    /// Clicks on other containers are handled by the cursor selection change instead.
    /// </summary>
    private void OnCursorTargetsClicked(Cyrotor.Unity.View.CursorTarget[] targets)
    {
        if (this.SelectedGarrisons.Count > 0)
        {
            bool clickedSelectedContainer = false;
            for (int i = 0; i < targets.Length && !clickedSelectedContainer; i++)
            {
                IGalaxyGarrisonContainer galaxyGarrisonContainer = targets[i] as IGalaxyGarrisonContainer;
                if (galaxyGarrisonContainer != null && this.selectedGalaxyGarrisonContainers.Contains(galaxyGarrisonContainer))
                {
                    clickedSelectedContainer = true;
                }
            }
            if (clickedSelectedContainer)
            {
                // The two loops step past unselected garrisons and then past the first run of
                // selected ones. Example: with [A, B, C] and A and B selected, the index ends at
                // 2, so C becomes the only selection.
                int nextGarrisonIndex = 0;
                while (nextGarrisonIndex < this.Garrisons.Count && !this.SelectedGarrisons.Contains(this.Garrisons[nextGarrisonIndex]))
                {
                    nextGarrisonIndex++;
                }
                while (nextGarrisonIndex < this.Garrisons.Count && this.SelectedGarrisons.Contains(this.Garrisons[nextGarrisonIndex]))
                {
                    nextGarrisonIndex++;
                }
                // Example: with [Hangar, A, B, C] and C selected, nextGarrisonIndex is 4, which wraps to 0. If
                // the hangar is empty it moves on to 1, so A is selected.
                nextGarrisonIndex %= this.Garrisons.Count;
                if (this.Garrisons[nextGarrisonIndex] is Hangar && this.Garrisons[nextGarrisonIndex].ShipsIncludingHeroCount == 0)
                {
                    nextGarrisonIndex++;
                    nextGarrisonIndex %= this.Garrisons.Count;
                }
                this.UnselectAllGarrisons();
                this.SelectGarrison(this.Garrisons[nextGarrisonIndex]);
            }
        }
    }

    /// <summary>
    /// Every department is detached before the new empire's departments are attached, and a null
    /// empire leaves them all detached. An open window is hidden and shown again so it is rebuilt
    /// for the new empire.
    /// </summary>
    private void OnPlayerEmpireChanged(Empire empire)
    {
        this.DepartmentOfDefense = null;
        this.DepartmentOfEducation = null;
        this.DepartmentOfTheTreasury = null;
        this.DepartmentOfLabour = null;
        if (empire != null)
        {
            this.DepartmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
            this.DepartmentOfEducation = empire.GetAgency<DepartmentOfEducation>();
            this.DepartmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
            this.DepartmentOfLabour = empire.GetAgency<DepartmentOfLabour>();
            if (base.Shown)
            {
                Gui.GuiService.HideWindow(this, true);
                Gui.GuiService.ShowWindow(this, true);
            }
        }
    }

    private void OnSelectedFleetsCollectionChanged(CollectionChangeAction changeAction, object element)
    {
        if (this.SelectedGarrisonsCollectionChanged != null)
        {
            this.SelectedGarrisonsCollectionChanged(this, new CollectionChangeEventArgs(changeAction, element));
        }
    }

    /// <summary>
    /// Rescales the stored margins, rounding to whole pixels: at scale 2 a margin of 15 becomes 30.
    /// The stored width is not changed here.
    /// </summary>
    private void OnApplyHighDefinition(float scale)
    {
        this.shipsManagementPanelLeftMarginWithHeroVisible = Mathf.Round(scale * this.shipsManagementPanelLeftMarginWithHeroVisible);
        this.shipsManagementPanelLeftMarginWithHeroHidden = Mathf.Round(scale * this.shipsManagementPanelLeftMarginWithHeroHidden);
    }

    /// <summary>
    /// Toggles every expander and flips the saved option, so the next OnBeginShow restores the
    /// state the player chose.
    /// </summary>
    private void OnExpandCb(GameObject obj = null)
    {
        GuiFrameExpander[] componentsInChildren = base.GetComponentsInChildren<GuiFrameExpander>();
        for (int i = 0; i < componentsInChildren.Length; i++)
        {
            componentsInChildren[i].ToggleExpansion();
        }
        IGuiOptionsService service = Services.GetService<IGuiOptionsService>();
        service.ExpandFleetPanels = !service.ExpandFleetPanels;
    }

    private void Fleet_DescriptorCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        this.Dirty = true;
    }

    private void Fleet_AssignedHeroChanged(object sender, EventArgs e)
    {
        this.Dirty = true;
    }

    /// <summary>
    /// An add matters only while a created fleet is awaited, and the first added fleet is taken as
    /// that fleet. Removals and refreshes only repaint, and other actions are ignored.
    /// </summary>
    private void DepartmentOfDefense_FleetsCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        switch (e.Action)
        {
            case CollectionChangeAction.Add:
                if (this.waitingForGarrisonCreation)
                {
                    this.waitingForGarrisonCreation = false;
                    Fleet fleet = e.Element as Fleet;
                    if (fleet != null)
                    {
                        IViewService viewService = Services.GetService<IViewService>();
                        Gui.AssertNotNull(viewService);
                        GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
                        // In the overview the fleet is marked for a rebuild and a selection in the
                        // next Refresh. When the window lists at most one garrison, its docking
                        // slot is also selected through the cursor. Other view levels hand the
                        // fleet to SelectFleetWhenViewReady, which waits for the overview.
                        if (galaxyView.GalaxyViewLevelCurrent is GalaxyViewLevel_GalaxyOverview)
                        {
                            if (this.Garrisons.Count <= 1)
                            {
                                this.SelectGarrisonInView(fleet);
                            }
                            this.listOfGarrisonsDirty = true;
                            this.garrisonToSelectAtNextRefresh = fleet;
                            this.Dirty = true;
                        }
                        else
                        {
                            UnityCoroutine.StartCoroutine(this, this.SelectFleetWhenViewReady(fleet, null), null);
                        }
                    }
                }
                break;
            case CollectionChangeAction.Remove:
            case CollectionChangeAction.Refresh:
                this.Dirty = true;
                break;
        }
    }

    /// <summary>
    /// Resource values only affect the action buttons, so only that panel is repainted.
    /// </summary>
    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        this.FleetActionsPanel.Dirty = true;
    }

    /// <summary>
    /// The end of a resource collection pass repaints the whole window.
    /// </summary>
    private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
    {
        this.Dirty = true;
    }

    private void DepartmentOfLabour_EntityActionsChanged(object sender, CollectionChangeEventArgs e)
    {
        this.FleetActionsPanel.Dirty = true;
    }

    private void CursorService_CursorChanged(object sender, CursorChangeEventArgs e)
    {
        // A cursor that is not a GalaxyGarrisonCursor sets null, which detaches the selection and
        // click handlers until such a cursor returns.
        this.CurrentGalaxyGarrisonCursor = (e.CurrentCursor as GalaxyGarrisonCursor);
        this.Dirty = true;
    }

    private void Cursor_SelectionChanged(object sender, CursorTargetSelectionChangeEventArgs e)
    {
        // The containers and the deselection memory are reset together, because remembered
        // garrisons only make sense for the previous containers.
        this.ClearSelectedContainers();
        this.recentlyDeselectedGarrisons.Clear();
        // With no explicit selection, every target under the cursor is used instead.
        if (e.SelectedCursorTargets.Count == 0)
        {
            this.SelectContainers(e.CursorTargets);
        }
        else
        {
            this.SelectContainers(e.SelectedCursorTargets.ToArray<CursorTarget>());
        }
        // An open window rebuilds at once and picks a default selection. A hidden one leaves the
        // rebuild to OnBeginShow.
        if (base.Shown)
        {
            this.RebuildListOfGarrisons();
            this.RefreshGarrisonSelection();
            this.Dirty = true;
        }
        else if (e.SelectedCursorTargets.Count > 0 && this.selectedGalaxyGarrisonContainers.Count > 0)
        {
            // A docking slot, fleet or hangar selected on the galaxy opens the screen on its garrisons.
            Gui.GuiService.ShowWindow(this);
        }
    }

    private void Cursor_Click(object sender, CursorTargetMouseEventArgs e)
    {
        this.OnCursorTargetsClicked(e.CursorTargets);
    }

    /// <summary>
    /// A dock label click is handled as a click on its docking slot, so it cycles the selection the
    /// same way.
    /// </summary>
    private void DockLabelsWindow_DockLabelClicked(DockLabel dockLabel)
    {
        if (dockLabel != null)
        {
            this.OnCursorTargetsClicked(new Cyrotor.Unity.View.CursorTarget[]
            {
                dockLabel.DockingSlot
            });
        }
    }

    /// <summary>
    /// A container's garrisons changed, so the list must be rebuilt and not only repainted.
    /// </summary>
    private void GalaxyGarrisonContainer_GalaxyGarrisonsCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        this.listOfGarrisonsDirty = true;
        this.Dirty = true;
    }

    /// <summary>
    /// An order that was not processed ends the creation wait, so a later unrelated fleet is not
    /// auto-selected. The window is re-enabled whatever the result.
    /// </summary>
    private void OnOrderComplete(object sender, TicketRaisedEventArgs e)
    {
        if (this.waitingForGarrisonCreation && e.Result != PostOrderResponse.Processed)
        {
            this.waitingForGarrisonCreation = false;
        }
        this.AgeTransform.Enable = true;
        this.Dirty = true;
    }

    private void Ship_Refreshed(object sender)
    {
        this.Dirty = true;
    }

    /// <summary>
    /// A change in the ship set affects which fleet actions are offered, so the actions panel is
    /// repainted.
    /// </summary>
    private void ShipsManagementPanel_OnShipCollectionChanged(object sender, EventArgs e)
    {
        this.FleetActionsPanel.Dirty = true;
    }

    /// <summary>
    /// A change in ship selection is reflected in the fleets management panel.
    /// </summary>
    private void ShipsManagementPanel_OnShipSelectionChanged(object sender, EventArgs e)
    {
        this.FleetsManagementPanel.Dirty = true;
    }

    /// <summary>
    /// Time bubble changes can alter which fleet actions are available.
    /// </summary>
    private void ITimeBubbleRepositoryService_TimeBubblesCollectionChange(object sender, CollectionChangeEventArgs e)
    {
        this.FleetActionsPanel.Dirty = true;
    }

    /// <summary>
    /// Trading company changes only affect the actions panel.
    /// </summary>
    private void TradingCompanyRepositoryService_TradingCompanyRepositoryChange(object sender, TradingCompanyRepositoryChangeEventArgs e)
    {
        this.FleetActionsPanel.Dirty = true;
    }
}
