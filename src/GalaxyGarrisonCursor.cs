/*
 * Lets the player order selected fleets to move on the galaxy map by dragging with the right mouse
 * button. Pressing the move button picks the selected fleet with the highest maximum movement and
 * previews its path to the hovered node or link. Hovering re-runs the preview, and so does
 * toggling Control, since Control makes pathfinding ignore closed borders. Releasing the button
 * posts a go-to order for every selected fleet. When no path is found, pathfinding is retried with
 * relaxed flags to report why. Three fields carry state between these callbacks:
 * isPrevisualizingPath, hoveredCursorTargets and movementPreviewFailureInfos. While no preview is
 * running, LateUpdate redraws the chosen fleet's current path every frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;

/// <summary>
/// Cursor used while garrisons are selected; a left click on empty space or on a lone link switches
/// back to the plain GalaxyCursor.
/// </summary>
public class GalaxyGarrisonCursor : GalaxyCursor
{
    /// <summary>
    /// True from a successful move-button press until release; after release it stays true if any
    /// order was posted, until OnGoToFleetEntityActionOrderComplete clears it. While it is true,
    /// LateUpdate does not call UpdatePath, so the preview is not overwritten by the fleet's
    /// current path.
    /// </summary>
    private bool isPrevisualizingPath;
    /// <summary>
    /// Control state seen on the previous frame, updated only while previewing, so LateUpdate can
    /// detect a toggle and recompute with the other pathfinding flags.
    /// </summary>
    private bool controlKeyPressed;
    /// <summary>
    /// Targets from the last OnCursorEnter; null after OnCursorExit or deactivation, which stops
    /// LateUpdate from re-previewing.
    /// </summary>
    private CursorTarget[] hoveredCursorTargets;
    /// <summary>
    /// Shared, reused list: filled by preview pathfinding and CanBeExecuted, handed to the GUI by
    /// RenderPath or ChooseFleetAndPrevisualizePath, and cleared on button release.
    /// </summary>
    private List<FailureInfo> movementPreviewFailureInfos = new List<FailureInfo>();

    public GalaxyGarrisonCursor()
    {
        this.isPrevisualizingPath = false;

        // Sets the bit for the layer named CursorManager.LineLayerName in the inherited mask with
        // a bitwise OR, keeping any bits already set.
        this.LayerMask |= 1 << UnityEngine.LayerMask.NameToLayer(CursorManager.LineLayerName);
    }

    /// <summary>
    /// Garrisons passed at activation, as a list or a single garrison. Only GetFirstFleet reads
    /// them, as the fallback when nothing is selected and force is requested.
    /// </summary>
    public List<GalaxyGarrison> GalaxyGarrisons
    {
        get;
        private set;
    }

    /// <summary>
    /// Runs after the base update. During a preview, it recomputes only when Control flipped and
    /// something is hovered. Otherwise it redraws the chosen fleet's existing path each frame.
    /// </summary>
    public override void LateUpdate()
    {
        base.LateUpdate();
        if (isPrevisualizingPath)
        {
            // Check if one of the modifiers has been pressed since the last iteration
            bool _controlKeyPressedNow = Input.IsControlKeyDown();
            // Without this check, a Control press while the cursor stays still would not refresh
            // the preview, because enter and exit events only fire on movement.
            if (hoveredCursorTargets != null && controlKeyPressed != _controlKeyPressedNow)
            {
                ChooseFleetAndPrevisualizePath(hoveredCursorTargets);
            }

            controlKeyPressed = _controlKeyPressedNow;
        }
        else
        {
            UpdatePath();
        }
    }

    /// <summary>
    /// On activation, the first parameter may be a list of garrisons or a single garrison, which is
    /// wrapped in a new list; any other type leaves GalaxyGarrisons unchanged. On deactivation, the
    /// path drawing, failure infos and preview state are all reset.
    /// </summary>
    protected override void OnCursorActivate(bool activate, params object[] parameters)
    {
        base.OnCursorActivate(activate, parameters);

        if (activate)
        {
            if (parameters.Length >= 1)
            {
                if (parameters[0] is List<GalaxyGarrison>)
                {
                    this.GalaxyGarrisons = parameters[0] as List<GalaxyGarrison>;
                }
                else if (parameters[0] is GalaxyGarrison)
                {
                    this.GalaxyGarrisons = new List<GalaxyGarrison>();
                    this.GalaxyGarrisons.Add(parameters[0] as GalaxyGarrison);
                }
            }

            // Without force, only the GUI selection is considered, so the fleet with the highest
            // maximum movement is shown; null means nothing to draw.
            Fleet fleet = this.ChooseFleet();
            if (fleet != null)
            {
                // The path is shown both for a fleet already moving and for one holding a planned
                // path.
                if (fleet.Position.IsInMovement || (fleet.Path != null))
                {
                    this.ClearPath();
                    this.RenderPath(fleet, fleet.Path);
                }
            }
        }
        else
        {
            this.GalaxyGarrisons = null;

            IPathRendererService pathRendererService = Services.GetService<IPathRendererService>();
            View.AssertNotNull(pathRendererService);
            pathRendererService.ClearPathData();

            IGuiService guiService = Services.GetService<IGuiService>();
            Game.AssertNotNull(guiService);
            guiService.ClearFailureInfos();

            this.isPrevisualizingPath = false;
            this.hoveredCursorTargets = null;
        }
    }

    /// <summary>
    /// Returns to GalaxyCursor when the select button hits nothing, or hits only a single link
    /// target; this cursor is passed as the parameter to the new cursor.
    /// </summary>
    protected override void OnCursorClick(MouseButton mouseButton, CursorTarget[] cursorTargets)
    {
        base.OnCursorClick(mouseButton, cursorTargets);

        if (mouseButton == SelectButton)
        {
            if ((cursorTargets == null) || (cursorTargets.Length == 0) || ((cursorTargets.Length == 1) && (cursorTargets[0] is GalaxyLinkCursorTarget)))
            {
                CursorService.ChangeCursor(typeof(GalaxyCursor), new object[] { this });
            }
        }
    }

    /// <summary>
    /// Movement is blocked only when the current view is a GalaxyView that forbids fleet orders. A
    /// missing view service or a different view lets the press through.
    /// </summary>
    protected override void OnCursorDown(MouseButton mouseButton, CursorTarget[] cursorTargets)
    {
        base.OnCursorDown(mouseButton, cursorTargets);

        IViewService viewService = Services.GetService<IViewService>();
        if (viewService != null)
        {
            GalaxyView galaxyView = (viewService.CurrentView as GalaxyView);
            if ((galaxyView != null) && !galaxyView.CanFleetMovementBeOrdered)
            {
                return;
            }
        }

        if (mouseButton == MoveButton)
        {
            // Set before the preview so RenderPath, which checks this flag, pushes the failure
            // infos to the GUI. It is then kept only if a fleet, or a selected hangar, was found.
            this.isPrevisualizingPath = true;

            bool pathFound = ChooseFleetAndPrevisualizePath(cursorTargets);
            this.isPrevisualizingPath = pathFound;
        }
    }

    /// <summary>
    /// Remembers the hovered targets for LateUpdate's Control toggle, and refreshes the preview
    /// when a drag is in progress.
    /// </summary>
    protected override void OnCursorEnter(CursorTarget[] cursorTargets)
    {
        base.OnCursorEnter(cursorTargets);

        if (isPrevisualizingPath)
        {
            ChooseFleetAndPrevisualizePath(cursorTargets);
        }
        hoveredCursorTargets = cursorTargets;
    }

    /// <summary>
    /// Clears the drawn preview and the failure infos but keeps isPrevisualizingPath, so entering a
    /// new target while still holding the button previews again.
    /// </summary>
    protected override void OnCursorExit(CursorTarget[] cursorTargets)
    {
        base.OnCursorExit(cursorTargets);

        if (isPrevisualizingPath)
        {
            IPathRendererService pathRendererService = Services.GetService<IPathRendererService>();
            Game.AssertNotNull(pathRendererService);
            pathRendererService.ClearPathData();

            // Also, clear failure infos list
            IGuiService guiService = Services.GetService<IGuiService>();
            Game.AssertNotNull(guiService);
            guiService.ClearFailureInfos();
        }
        hoveredCursorTargets = null;
    }

    /// <summary>
    /// Uses the same view guard as OnCursorDown. Each selected fleet then gets its own path from
    /// its own position to the released target. Only when no order was posted does the preview flag
    /// drop immediately.
    /// </summary>
    protected override void OnCursorUp(MouseButton mouseButton, CursorTarget[] cursorTargets)
    {
        base.OnCursorUp(mouseButton, cursorTargets);

        IViewService viewService = Services.GetService<IViewService>();
        if (viewService != null)
        {
            GalaxyView galaxyView = (viewService.CurrentView as GalaxyView);
            if ((galaxyView != null) && !galaxyView.CanFleetMovementBeOrdered)
            {
                return;
            }
        }

        if ((mouseButton == MoveButton) && this.isPrevisualizingPath)
        {
            List<Fleet> fleets = this.GetFleetsToMove();
            bool wasDirectMovement = false;
            // The list is sorted with the highest maximum movement first, so walking it backwards
            // posts orders starting from the slowest fleet.
            for (int i = fleets.Count - 1; i >= 0; i--)
            {
                GalaxyPath galaxyPath = this.TryToMoveFleet(fleets[i], cursorTargets);
                if (galaxyPath != null)
                {
                    wasDirectMovement = true;
                }
            }
            // If any order was posted, the flag stays true until the order's completion callback,
            // which keeps UpdatePath from redrawing an outdated path meanwhile.
            this.isPrevisualizingPath = wasDirectMovement;

            IGuiService guiService = Services.GetService<IGuiService>();
            Game.AssertNotNull(guiService);
            guiService.ClearFailureInfos();
            movementPreviewFailureInfos.Clear();
        }
    }

    /// <summary>
    /// Returns the path when a go-to order was posted, and null at the first failed check: foreign
    /// fleet without debug full control, no path, no context, or an action that cannot execute. No
    /// failure list is passed, so pathfinding does a single attempt without diagnostic retries.
    /// </summary>
    protected virtual GalaxyPath TryToMoveFleet(Fleet fleet, CursorTarget[] cursorTargets)
    {
        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();

        if (fleet.Empire != playerControllerRepositoryService.ActivePlayerController.Empire && !Gui.GuiService.DebugFullControlEnabled)
        {
            return null;
        }

        EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(GoToFleetActionDefinition.ActionDefinitionReference);
        Game.AssertNotNull(entityActionDefinition);

        IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
        View.AssertNotNull(pathfindingService);

        GalaxyPath galaxyPath = this.GetGalaxyPathToTargets(fleet, cursorTargets);
        if (galaxyPath == null)
        {
            return null;
        }

        EntityActionContext entityActionContext = entityActionDefinition.BuildEntityActionContext(fleet, new object[] { galaxyPath });
        if (entityActionContext == null)
        {
            return null;
        }

        if (!entityActionDefinition.CanBeExecuted(fleet, entityActionContext))
        {
            return null;
        }

        Ticket ticket;
        Order order = new OrderEntityAction(fleet.Empire.Index, entityActionDefinition, fleet, entityActionContext);
        // The completion callback ends the preview state once the order's ticket is raised.
        playerControllerRepositoryService.ActivePlayerController.PostOrder(order, out ticket, this.OnGoToFleetEntityActionOrderComplete);

        return galaxyPath;
    }

    /// <summary>
    /// Ticket callback for each posted go-to order; it clears the preview flag so LateUpdate
    /// resumes drawing current paths.
    /// </summary>
    protected virtual void OnGoToFleetEntityActionOrderComplete(object sender, TicketRaisedEventArgs e)
    {
        this.isPrevisualizingPath = false;
    }

    /// <summary>
    /// Sorts in descending order of maximum movement. For example, with fleet1 at 4 and fleet2 at
    /// 6, the result is 6 - 4 = 2, which is positive, so fleet2 comes first. Values are truncated
    /// to int before subtracting.
    /// </summary>
    private static int CompareFleetByMaxMovementPoints(Fleet fleet1, Fleet fleet2)
    {
        return ((int)fleet2.GetPropertyValue(SimulationProperties.Fleet.MaximumMovement)) - ((int)fleet1.GetPropertyValue(SimulationProperties.Fleet.MaximumMovement));
    }

    /// <summary>
    /// Takes the head of the sorted list, which is the fleet with the most maximum movement, or
    /// null when the list is empty.
    /// </summary>
    private Fleet ChooseFleet(bool force = false)
    {
        Fleet fleet = null;
        List<Fleet> fleetsToMove = GetFleetsToMove(force);
        if (fleetsToMove.Count > 0)
        {
            fleet = fleetsToMove[0];
        }

        return fleet;
    }

    /// <summary>
    /// Tries the sorted fleets in order and previews the first one that has a path. If no fleet has
    /// a path, only the last fleet's failure reasons are shown. Returns true whenever at least one
    /// fleet is selected, even without a path, or when the selection is a single hangar; otherwise
    /// returns false, which ends the preview.
    /// </summary>
    private bool ChooseFleetAndPrevisualizePath(CursorTarget[] cursorTargets)
    {
        List<Fleet> fleetsToMove = GetFleetsToMove();
        if (fleetsToMove.Count > 0)
        {
            Fleet fleetChoosen = null;
            GalaxyPath chosenPath = null;
            for (int i = 0; i < fleetsToMove.Count; i++)
            {
                Fleet fleet = fleetsToMove[i];
                // Cleared per fleet so reasons from earlier fleets do not accumulate.
                movementPreviewFailureInfos.Clear();
                GalaxyPath candidatePath = this.GetGalaxyPathToTargets(fleet, cursorTargets, movementPreviewFailureInfos);
                if (candidatePath != null)
                {
                    EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(GoToFleetActionDefinition.ActionDefinitionReference);
                    Game.AssertNotNull(entityActionDefinition);

                    EntityActionContext entityActionContext = entityActionDefinition.BuildEntityActionContext(fleet, new object[] { candidatePath });
                    if (entityActionContext != null)
                    {
                        // The result is ignored; the call is made only to collect execution
                        // failure reasons into the list that RenderPath then displays.
                        entityActionDefinition.CanBeExecuted(fleet, entityActionContext, movementPreviewFailureInfos);
                    }

                    fleetChoosen = fleet;
                    chosenPath = candidatePath;
                    break;
                }
            }

            if (fleetChoosen != null)
            {
                // The fleet shown only for preview purposes
                IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
                View.AssertNotNull(playerControllerRepositoryService);

                // A path is drawn only for a fleet owned by the active player, even if foreign
                // fleets are in the selection.
                if (fleetChoosen.Empire == playerControllerRepositoryService.ActivePlayerController.Empire)
                {
                    this.ClearPath();
                    this.RenderPath(fleetChoosen, chosenPath);
                }
            }
            else if (movementPreviewFailureInfos.Count > 0)
            {
                // No selected fleet reached the target, so the reasons recorded for the last fleet
                // tried are displayed.
                IGuiService guiService = Services.GetService<IGuiService>();
                Game.AssertNotNull(guiService);
                guiService.SetFailureInfos(movementPreviewFailureInfos);
            }

            return true;
        }
        else
        {
            // No live fleet is selected. A single selected hangar gets a dedicated failure
            // message, and true is returned so the drag state is kept.
            IGuiSelectedGarrisonsRepositoryService guiGarrisonsRepo = Services.GetService<IGuiSelectedGarrisonsRepositoryService>();

            if (guiGarrisonsRepo.Garrisons.Count == 1)
            {
                Hangar garrisonHangar = guiGarrisonsRepo.Garrisons[0] as Hangar;
                if (garrisonHangar != null)
                {
                    movementPreviewFailureInfos.Clear();
                    FailureInfo.Add(FailureFlags.HangarIsSelectedInsteadOfFleet, movementPreviewFailureInfos);
                    IGuiService guiService = Services.GetService<IGuiService>();
                    Game.AssertNotNull(guiService);
                    guiService.SetFailureInfos(movementPreviewFailureInfos);

                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Keeps only selected garrisons that are fleets and not destroyed. If the selection is empty
    /// and force is set, it falls back to GetFirstFleet. List.Sort is unstable, so fleets with
    /// equal maximum movement may come out in any order.
    /// </summary>
    private List<Fleet> GetFleetsToMove(bool force = false)
    {
        List<Fleet> fleetsToMove = new List<Fleet>();
        IGuiSelectedGarrisonsRepositoryService gsrs = Services.GetService<IGuiSelectedGarrisonsRepositoryService>();
        System.Collections.ObjectModel.ReadOnlyCollection<Garrison> selectedGarrisons = gsrs.Garrisons;

        if (selectedGarrisons.Count > 0)
        {
            for (int i = 0; i < selectedGarrisons.Count; i++)
            {
                Fleet fleet = (selectedGarrisons[i] as Fleet);
                if ((fleet == null) || fleet.IsDestroyed)
                {
                    continue;
                }

                fleetsToMove.Add(fleet);
            }
        }
        else if (force)
        {
            Fleet fleet = this.GetFirstFleet();
            if (fleet != null)
            {
                fleetsToMove.Add(fleet);
            }
        }

        // Try to prioritize the fleet that has the most movement points
        fleetsToMove.Sort(GalaxyGarrisonCursor.CompareFleetByMaxMovementPoints);

        return fleetsToMove;
    }

    /// <summary>
    /// Returns the first non-null activation garrison whose Garrison is a Fleet owned by the active
    /// player's empire, or null when GalaxyGarrisons is unset or nothing matches.
    /// </summary>
    private Fleet GetFirstFleet()
    {
        if (this.GalaxyGarrisons == null)
        {
            return null;
        }

        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        Game.AssertNotNull(playerControllerRepositoryService);

        Empire empire = (playerControllerRepositoryService.ActivePlayerController.Empire as Empire);

        for (int i = 0; i < this.GalaxyGarrisons.Count; i++)
        {
            if (this.GalaxyGarrisons[i] != null)
            {
                Fleet fleet = (this.GalaxyGarrisons[i].Garrison as Fleet);
                if ((fleet != null) && (fleet.Empire == empire))
                {
                    return fleet;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// A hovered node takes precedence over a hovered link; with neither, the result is null. A
    /// null failure list disables all diagnostic retries below.
    /// </summary>
    private GalaxyPath GetGalaxyPathToTargets(Fleet fleet, CursorTarget[] cursorTargets, List<FailureInfo> failureInfos = null)
    {
        GalaxyNode galaxyNode = this.GetFirstHoveredGalaxyNode(cursorTargets);
        if (galaxyNode != null)
        {
            return this.GetGalaxyPathToNode(fleet, galaxyNode.Node, failureInfos);
        }

        GalaxyLinkCursorTarget galaxyLinkCursorTarget = this.GetFirstHoveredCursorTarget<GalaxyLinkCursorTarget>(cursorTargets);
        if ((galaxyLinkCursorTarget != null) && (galaxyLinkCursorTarget.Entity != null))
        {
            return this.GetGalaxyPathToLink(fleet, galaxyLinkCursorTarget.Entity.Link, failureInfos);
        }

        return null;
    }

    private GalaxyPath GetGalaxyPathToNode(Fleet fleet, GameNode gameNode, List<FailureInfo> failureInfos)
    {
        NodePosition pathGoalPosition = gameNode.NodePosition;
        return this.GetGalaxyPathToPosition(fleet, pathGoalPosition, failureInfos);
    }

    /// <summary>
    /// A path to a link target ends at the far extremity, so the fleet travels along the link. It
    /// is built as a path to the near extremity plus one extra movement across the link. Unrevealed
    /// links, as seen by the fleet's empire, are rejected at once.
    /// </summary>
    private GalaxyPath GetGalaxyPathToLink(Fleet fleet, Link link, List<FailureInfo> failureInfos)
    {
        if (link.Exploration[fleet.Empire] == EntityExploration.State.Unrevealed)
        {
            return null;
        }

        IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        Game.AssertNotNull(playerControllerRepositoryService);

        Empire empire = (playerControllerRepositoryService.ActivePlayerController.Empire as Empire);

        // The check covers both directions of travel. A fleet already on this link is sent to its
        // next valid node instead of being rerouted.
        bool isMovingAlongLink = (fleet.Position.IsInMovement && ((fleet.Position.Movement.Start == link.ExtremityNode1.NodePosition && fleet.Position.Movement.Goal == link.ExtremityNode2.NodePosition)
                                                                    || (fleet.Position.Movement.Start == link.ExtremityNode2.NodePosition && fleet.Position.Movement.Goal == link.ExtremityNode1.NodePosition)));
        if (isMovingAlongLink)
        {
            return this.GetGalaxyPathToPosition(fleet, fleet.Position.NextValidNodePosition, failureInfos);
        }

        NodePosition pathStartPosition = NodePosition.Invalid;
        NodePosition pathGoalPosition = NodePosition.Invalid;

        // When in orbit, the fleet's node must be an extremity. When in transit, the node it is
        // heading to must be one.
        bool canReachByComingFromLink = ((fleet.Position.IsInOrbit && (link.ExtremityNode1.NodePosition == fleet.NodePosition || link.ExtremityNode2.NodePosition == fleet.NodePosition))
                                        || (!fleet.Position.IsInOrbit && ((link.ExtremityNode1.NodePosition == fleet.Position.NextValidNodePosition) || (link.ExtremityNode2.NodePosition == fleet.Position.NextValidNodePosition))));
        // Uses the active player's exploration state, not the fleet empire's, and treats any state
        // up to Identified as discovered.
        bool linkIsDiscovered = (link.Exploration.GetState(empire) <= EntityExploration.State.Identified);

        if (canReachByComingFromLink)
        {
            // If the fleet's next node is extremity 1, it crosses from 1 to 2; in every other case
            // the crossing starts at extremity 2.
            if (link.ExtremityNode1.NodePosition == fleet.Position.NextValidNodePosition)
            {
                pathStartPosition = link.ExtremityNode1.NodePosition;
                pathGoalPosition = link.ExtremityNode2.NodePosition;
            }
            else
            {
                pathStartPosition = link.ExtremityNode2.NodePosition;
                pathGoalPosition = link.ExtremityNode1.NodePosition;
            }
        }
        else if (linkIsDiscovered)
        {
            // For a link the fleet does not touch, the crossing heads toward an unrevealed
            // extremity 2 when there is one; otherwise it runs from 2 to 1.
            if (link.ExtremityNode2.Exploration[fleet.Empire] == EntityExploration.State.Unrevealed)
            {
                pathStartPosition = link.ExtremityNode1.NodePosition;
                pathGoalPosition = link.ExtremityNode2.NodePosition;
            }
            else
            {
                pathStartPosition = link.ExtremityNode2.NodePosition;
                pathGoalPosition = link.ExtremityNode1.NodePosition;
            }
        }

        // Both positions stay Invalid when the fleet neither touches the link nor has it
        // discovered, which yields null.
        if (pathStartPosition != NodePosition.Invalid && pathGoalPosition != NodePosition.Invalid)
        {
            GalaxyPath gacStartPath = this.GetGalaxyPathToPosition(fleet, pathStartPosition, failureInfos);
            if (gacStartPath == null)
            {
                return null;
            }

            IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
            View.AssertNotNull(pathfindingService);

            PathfindingRequestSettings pathfindingRequestSettings = new PathfindingRequestSettings(fleet, PathfindingFlags.Default);
            PathfindingTransitionCost pathfindingTransitionCost = pathfindingService.GetTransitionCost(fleet.GeneratePathfindingData(), pathStartPosition, pathGoalPosition, pathfindingRequestSettings);
            float pathfindingCost = pathfindingTransitionCost.Cost;
            // An infinite transition cost means the link cannot be crossed under default rules.
            if (!float.IsInfinity(pathfindingCost))
            {
                // A failed append is only logged; the path to the near extremity is still
                // returned.
                if (!gacStartPath.AddMovement(pathGoalPosition, pathfindingService))
                {
                    View.LogError("Could not add new movement to path");
                }

                return gacStartPath;
            }

            if (failureInfos != null)
            {
                // Retries the crossing ignoring closed borders. If that succeeds, diplomacy is the
                // blocker, and invisible fleets get a separate reason because crossing would
                // reveal them.
                if ((pathfindingRequestSettings.Flags & PathfindingFlags.IgnoreCloseBorder) != PathfindingFlags.IgnoreCloseBorder)
                {
                    pathfindingTransitionCost = pathfindingService.GetTransitionCost(fleet.GeneratePathfindingData(), pathStartPosition, pathGoalPosition, new PathfindingRequestSettings(PathfindingFlags.IgnoreCloseBorder));
                    pathfindingCost = pathfindingTransitionCost.Cost;
                    if (!float.IsInfinity(pathfindingCost))
                    {
                        if (fleet.IsInvisible)
                        {
                            FailureInfo.Add(FailureFlags.DiplomacyPreventsPassingBecauseRevealed, failureInfos);
                        }
                        else
                        {
                            FailureInfo.Add(FailureFlags.DiplomacyPreventsPassing, failureInfos);
                        }
                        return null;
                    }
                }

                // Any other blocked crossing is reported as needing free movement.
                FailureInfo.Add(FailureFlags.NeedFreeMovement, Movement.FreeMovementDescriptorName, failureInfos);
                return null;
            }
        }

        return null;
    }

    /// <summary>
    /// Paths from the fleet's next valid node, not its exact position. Holding Control ignores
    /// closed borders. Without a failure list, the raw result, possibly null, is returned. With a
    /// list, a found path is checked for a citadel detour, and a missing path is diagnosed by
    /// successively relaxed retries, each of which records one reason and returns null.
    /// </summary>
    private GalaxyPath GetGalaxyPathToPosition(Fleet fleet, NodePosition pathGoalPosition, List<FailureInfo> failureInfos)
    {
        IPositioningService positioningService = Services.GetService<IPositioningService>();
        View.AssertNotNull(positioningService);

        GameNode gameNode = positioningService.GetGameNode(fleet.Position.NextValidNodePosition);
        View.AssertNotNull(gameNode);

        GameNode targetNode = positioningService.GetGameNode(pathGoalPosition);

        // Check for frozen systems
        if (gameNode.IsLocked || targetNode.IsLocked)
        {
            FailureInfo.Add(FailureFlags.SystemIsBeingFrozen, failureInfos);
            return null;
        }

        NodePosition pathStartPosition = fleet.Position.NextValidNodePosition;

        IPathfindingService pathfindingService = Services.GetService<IPathfindingService>();
        View.AssertNotNull(pathfindingService);

        PathfindingFlags pathfindingFlags = Input.IsControlKeyDown() ? PathfindingFlags.IgnoreCloseBorder : PathfindingFlags.Default;

        PathfindingRequestSettings pathfindingRequestSettings = new PathfindingRequestSettings(fleet, pathfindingFlags);
        GalaxyPath path = pathfindingService.FindPath(fleet, pathStartPosition, pathGoalPosition, pathfindingRequestSettings);
        if (failureInfos == null)
        {
            return path;
        }

        if (path != null)
        {
            // Example: a path cost of 12 against 8 when citadels are ignored adds the detour
            // reason, but the path is still returned and usable.
            float costWithoutCitadels = pathfindingService.FindPathCost(fleet.GeneratePathfindingData(), pathStartPosition, pathGoalPosition, new PathfindingRequestSettings(pathfindingRequestSettings.Flags | PathfindingFlags.IgnoreCitadels));
            if (costWithoutCitadels < path.PathCost)
            {
                FailureInfo.Add(FailureFlags.AtLeastOneCitadelCausesOtherPath, failureInfos);
            }

            return path;
        }

        // Applies when the fleet is between nodes, heading somewhere other than its next node, and
        // that next node is not yet at least PartiallyRevealed.
        if ((pathGoalPosition != fleet.Position.NextValidNodePosition) && fleet.Position.NodePosition == NodePosition.Invalid && (gameNode.Exploration[fleet.Empire] < EntityExploration.State.PartiallyRevealed))
        {
            FailureInfo.Add(FailureFlags.NextNodeUnknown, failureInfos);
            return null;
        }

        if (path == null)
        {
            // If ignoring citadels yields a path, citadels are what prevent the move.
            GalaxyPath pathWithoutCitadels = pathfindingService.FindPath(fleet, pathStartPosition, pathGoalPosition, new PathfindingRequestSettings(pathfindingRequestSettings.Flags | PathfindingFlags.IgnoreCitadels));
            if (pathWithoutCitadels != null)
            {
                FailureInfo.Add(FailureFlags.AtLeastOneCitadelPreventsFreeMove, failureInfos);
                return null;
            }
        }

        // Skipped when Control already set IgnoreCloseBorder, since this retry would add nothing.
        if ((pathfindingRequestSettings.Flags & PathfindingFlags.IgnoreCloseBorder) != PathfindingFlags.IgnoreCloseBorder)
        {
            path = pathfindingService.FindPath(fleet, pathStartPosition, pathGoalPosition, new PathfindingRequestSettings(pathfindingRequestSettings.Flags | PathfindingFlags.IgnoreCloseBorder));
            if (path != null)
            {
                if (fleet.IsInvisible)
                {
                    FailureInfo.Add(FailureFlags.DiplomacyPreventsPassingBecauseRevealed, failureInfos);
                }
                else
                {
                    FailureInfo.Add(FailureFlags.DiplomacyPreventsPassing, failureInfos);
                }
                return null;
            }
        }


        // The last retry lifts all restrictions. Success means a route exists that the fleet
        // cannot currently take; failure means free movement is needed.
        path = pathfindingService.FindPath(fleet, pathStartPosition, pathGoalPosition, new PathfindingRequestSettings(pathfindingRequestSettings.Flags | PathfindingFlags.IgnoreAll));
        if (path != null)
        {
            FailureInfo.Add(FailureFlags.CannotSeeValidPath, Movement.FreeMovementDescriptorName, failureInfos);
            return null;
        }
        else
        {
            FailureInfo.Add(FailureFlags.NeedFreeMovement, Movement.FreeMovementDescriptorName, failureInfos);
            return null;
        }
    }

    /// <summary>
    /// Called each frame while not previewing. Clearing first also removes failure infos, so a
    /// fleet without a path leaves nothing drawn.
    /// </summary>
    private void UpdatePath()
    {
        this.ClearPath();

        Fleet fleetChoosen = this.ChooseFleet();
        if ((fleetChoosen != null) && (fleetChoosen.Path != null))
        {
            this.RenderPath(fleetChoosen, fleetChoosen.Path);
        }
    }

    /// <summary>
    /// Draws a path for the fleet only if it belongs to the observer, or the observer sees enemy
    /// pathfinding and the fleet's empire is at war with it, or is pirate and may attack its
    /// fleets. During a preview, failure infos are also pushed, with the portal notice when the
    /// path uses portals. Nothing is drawn unless the fleet has a spawned object with a GalaxyFleet
    /// component.
    /// </summary>
    private void RenderPath(Fleet fleet, GalaxyPath path)
    {
        IPlayerControllerRepositoryService pcs = Services.GetService<IPlayerControllerRepositoryService>();
        View.AssertNotNull(pcs);

        Empire observerEmpire = (Empire)pcs.ActivePlayerController.Empire;
        View.AssertNotNull(observerEmpire);

        //If it's my empire, or pirates or another empire (if the FOW option to show enemy's plots is enabled)
        if (fleet.Empire == observerEmpire || (observerEmpire.SeesEnemyPathfinding && (DepartmentOfForeignAffairs.HasDiplomaticAbility(fleet.Empire, observerEmpire, DiplomaticAbilityDefinition.Names.War) || 
            (fleet.Empire is PirateEmpire && DepartmentOfForeignAffairs.HasDiplomaticAbility(fleet.Empire, observerEmpire, DiplomaticAbilityDefinition.Names.AttackOwnedFleets)))))
        {

            IGuiService guiService = Services.GetService<IGuiService>();
            View.AssertNotNull(guiService);

            if (this.isPrevisualizingPath)
            {
                if (path.UsesPortals)
                {
                    guiService.SetFailureInfos(PathUsesPortalsLocalizationKey, this.movementPreviewFailureInfos);
                }
                else
                {
                    guiService.SetFailureInfos(this.movementPreviewFailureInfos);
                }
            }

            IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
            View.AssertNotNull(galaxyEntityFactoryService);

            GameObject fleetGameObject = null;
            if (galaxyEntityFactoryService.TryGetValue(fleet.GUID, out fleetGameObject))
            {
                GalaxyFleet galaxyFleet = fleetGameObject.GetComponent<GalaxyFleet>();
                if (galaxyFleet != null)
                {
                    IPathRendererService pathRendererService = Services.GetService<IPathRendererService>();
                    View.AssertNotNull(pathRendererService);

                    // The empire argument is null for the observer's own fleets and the fleet's
                    // empire otherwise.
                    pathRendererService.RenderPath(fleet.Position.Movement, path, galaxyFleet.GeneratePathfindingRendererData(), fleet.Empire != observerEmpire ? fleet.Empire : null);
                }
            }
        }
    }

    /// <summary>
    /// Removes both the drawn path and the displayed failure reasons, so callers reset the whole
    /// preview in one call.
    /// </summary>
    private void ClearPath()
    {
        IPathRendererService pathRendererService = Services.GetService<IPathRendererService>();
        Game.AssertNotNull(pathRendererService);
        pathRendererService.ClearPathData();

        IGuiService guiService = Services.GetService<IGuiService>();
        Game.AssertNotNull(guiService);
        guiService.ClearFailureInfos();
    }

    private static readonly StaticString PathUsesPortalsLocalizationKey = new StaticString("%ThisPathUsesPortalsDescription");
    /// <summary>
    /// Left click returns to GalaxyCursor; right button drives the move preview and the order.
    /// </summary>
    private static readonly MouseButton SelectButton = MouseButton.Left;
    private static readonly MouseButton MoveButton = MouseButton.Right;
}
