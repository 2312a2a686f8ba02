/*
 * Lets the player build a hacking route on the galaxy map with the mouse, then posts it as a game
 * order. The first left click on a star system sets the start, and later left clicks add
 * waypoints. Each waypoint is joined to the previous one by a pathfinding search that uses this
 * class's own validation and node-cost predicates. Each LateUpdate finds the visible node closest
 * to the mouse, computes a preview path to it, and sends that path to the renderer, while hover
 * events fill the GUI with failure information from CheckTarget. When activated with an existing
 * operation and a reroute program, the cursor enters edition mode: the route already travelled is
 * locked in, and confirming posts a reroute program order instead of a new operation.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Has two modes, chosen in OnCursorActivate. When currentEditedOperationGUID is valid it reroutes
/// an existing operation; otherwise it creates a new one. Most checks branch on IsInEditionMode.
/// </summary>
public class HackingOperationCursor : GalaxyCursor
{
    /// <summary>
    /// The name of the confirmation prompt this cursor opens. The code compares it with the shown
    /// prompt's name so that it only closes its own prompt, never another one.
    /// </summary>
    static readonly StaticString HackingOperationValidateTargetPromptName = new StaticString("HackingOperationValidateTarget");

    /// <summary>
    /// Shared between CheckTarget, which fills it, and the GUI failure-info display, which reads
    /// it. ValidateHighlight also reads it right after calling CheckTarget.
    /// </summary>
    List<FailureInfo> failureInfos = new List<FailureInfo>();

    /// <summary>
    /// Its flags start as Hacking on activation and gain IgnoreMovementSpeed while Control is held.
    /// Its predicates point at the two methods in the pathfinding constraint region.
    /// </summary>
    PathfindingRequestSettings pathfindingEditionRequestSettings;

    ICameraService cameraService;

    IHackingService hackingService;

    IGuiService guiService;

    IHackingOperationRendererService rendererService;

    IPathfindingService pathFindingService;

    IPlayerControllerRepositoryService playerControllerRepositoryService;

    IColonizedStarSystemRepositoryService systemRepositoryService;

    IPositioningService positioningService;

    IHackingOperationStart start;

    IHackingOperationTarget target;

    /// <summary>
    /// Valid only in edition mode. It is reset to GameEntityGUID.Zero on deactivation, and
    /// IsInEditionMode depends on it.
    /// </summary>
    GameEntityGUID currentEditedOperationGUID;
    /// <summary>
    /// The route of the operation being edited. HasChangedThePath compares it with pathToCursor to
    /// reject reroutes that would not change the route.
    /// </summary>
    NodePosition[] currentEditedOperationNodePositions;
    RerouteOffenseHackingProgramDefinition rerouteProgramDefinition;

    /// <summary>
    /// The nearest visible node to the mouse in the last LateUpdate. Setting it to
    /// NodePosition.Invalid forces the cursor path to be searched again on the next frame.
    /// </summary>
    NodePosition lastClosestPosition;

    /// <summary>
    /// Whether the last search to the cursor node succeeded. CheckTarget turns false into a
    /// HackingPathInvalid failure.
    /// </summary>
    bool isLastClosestPositionReachable;

    /// <summary>
    /// selectedPath plus the searched segment from lastClickedPosition to the node under the mouse.
    /// Duration estimates and the renderer preview use it.
    /// </summary>
    NodePosition[] pathToCursor;

    /// <summary>
    /// The committed route. It starts with the start node and ends at lastClickedPosition, and it
    /// grows by one searched segment per accepted waypoint click.
    /// </summary>
    NodePosition[] selectedPath;

    /// <summary>
    /// The end of selectedPath and the origin of every new search. It stays NodePosition.Invalid
    /// until a start is picked, which turns off the preview in LateUpdate.
    /// </summary>
    NodePosition lastClickedPosition;

    /// <summary>
    /// True between activation and deactivation. While false, highlighting is refused and hover
    /// events do not evaluate targets.
    /// </summary>
    bool isSelectingPath;

    /// <summary>
    /// Tracks the Control key so that LateUpdate reacts only to changes. The cost predicate also
    /// reads it to make every node free.
    /// </summary>
    bool controlKeyPressed;

    /// <summary>
    /// One entry per clicked waypoint. In edition mode it also holds every locked node of the
    /// existing route. Their positions mark where selectedPath is cut when the last waypoint is
    /// removed.
    /// </summary>
    List<Waypoint> waypoints = new List<Waypoint>();

    /// <summary>
    /// The targets currently under the mouse, kept so that LateUpdate can evaluate them again when
    /// the Control key changes.
    /// </summary>
    CursorTarget[] hoveredCursorTargets;

    /// <summary>
    /// A single-slot array reused to pass one CursorTarget to methods that take an array, so no new
    /// array is allocated on each hover.
    /// </summary>
    CursorTarget[] cursorTargetArrayCache = new CursorTarget[1];

    /// <summary>
    /// Caches node costs for one pathfinding search. It is cleared before every FindPath call.
    /// </summary>
    Dictionary<NodePosition, float> nodesCostCache = new Dictionary<NodePosition, float>();

    /// <summary>
    /// One step object reused for every cost evaluation. It is created and loaded on first use and
    /// rebound to each node after that.
    /// </summary>
    NodeHackingOperationStep cachedNodeStep;

    /// <summary>
    /// Read from the player empire when the cursor is activated, and set back to 0 on deactivation.
    /// </summary>
    int maximumOperationsCount;

    /// <summary>
    /// Starts with no clicked position, so LateUpdate draws no preview until a start is chosen.
    /// </summary>
    public HackingOperationCursor()
    {
        this.lastClickedPosition = NodePosition.Invalid;
    }

    /// <summary>
    /// Raised whenever selectedPath is set, extended, shortened or cleared, so listeners can
    /// refresh.
    /// </summary>
    public event EventHandler SelectedPathChanged;

    public override bool HasUserInstructions
    {
        get { return true; }
    }

    /// <summary>
    /// The cap message takes priority over the step prompts. Once both a start and a target are
    /// set, no instruction is shown.
    /// </summary>
    public override string UserInstructions
    {
        get
        {
            if (this.OperationCountCapped)
            {
                return Gui.Localize("%FailureHackingOperationCountCappedDescription", this.maximumOperationsCount.ToString());
            }

            if (this.start == null)
            {
                return Gui.Localize("%HackingOperationCursorPickStartingPointInstruction");
            }
            else if (this.start != null && this.target == null)
            {
                return Gui.Localize("%HackingOperationCursorPickTargetInstruction");
            }

            return string.Empty;
        }
    }

    public bool StartingPointSelected
    {
        get { return this.start != null; }
    }

    public bool IsInEditionMode
    {
        get { return this.currentEditedOperationGUID.IsValid; }
    }

    /// <summary>
    /// Never capped in edition mode, because a reroute does not add a new operation. Example: with
    /// a maximum of 3 and 3 regular operations, the count is capped.
    /// </summary>
    bool OperationCountCapped
    {
        get
        {
            if (this.IsInEditionMode)
            {
                return false;
            }

            int count = this.hackingService.GetEmpireRegularHackingOperationsCount(Gui.PlayerEmpire);
            return count >= this.maximumOperationsCount;
        }
    }

    public IHackingOperationStart OperationStart
    {
        get { return this.start; }
    }

    public NodePosition[] OperationPathToCursor
    {
        get { return this.pathToCursor; }
    }

    /// <summary>
    /// Used when drawing nodes. The start node is never reported as a waypoint, even in edition
    /// mode where waypoints include it.
    /// </summary>
    public bool CheckIfNodeIsWaypoint(GameNode gameNode)
    {
        if (this.selectedPath == null || this.selectedPath.Length == 0)
            return false;

        if (this.start != null && gameNode.NodePosition == this.start.NodePosition)
            return false;

        for (int i = 0; i < this.waypoints.Count; i++)
        {
            Waypoint waypoint = this.waypoints[i];
            if (gameNode.NodePosition == waypoint.Position)
            {
                return true;
            }
        }

        return false;
    }

    public bool CheckIfNodeIsStartingPoint(GameNode gameNode)
    {
        if (this.start != null && gameNode.NodePosition == this.start.NodePosition)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs every frame. It first handles Control-key changes, then updates the preview path toward
    /// the node nearest the mouse, and finally re-evaluates hovered targets if the pathfinding
    /// flags changed.
    /// </summary>
    public override void LateUpdate()
    {
        base.LateUpdate();

        bool refreshInfos = false;

        if (this.isSelectingPath)
        {
            // The Control state is compared with the stored value, so the flags change only on a
            // press or release and not on every frame.
            bool controlKeyDown = Input.IsControlKeyDown();
            if (this.controlKeyPressed != controlKeyDown)
            {
                this.controlKeyPressed = controlKeyDown;

                if (controlKeyDown)
                {
                    this.pathfindingEditionRequestSettings.Flags |= PathfindingFlags.IgnoreMovementSpeed;
                }
                else
                {
                    // XOR clears the IgnoreMovementSpeed flag that the press branch set, because
                    // presses and releases alternate.
                    this.pathfindingEditionRequestSettings.Flags ^= PathfindingFlags.IgnoreMovementSpeed;
                }

                // Invalidating the cached closest node makes the code below search again in this
                // same frame with the new flags.
                this.lastClosestPosition = NodePosition.Invalid;
                refreshInfos = true;
            }
        }

        if (this.lastClickedPosition.IsValid)
        {
            // Outside path selection the committed path is drawn as it is, and the method returns
            // early, so the hover refresh below is skipped.
            if (this.isSelectingPath == false)
            {
                this.rendererService.RenderPreview(this.selectedPath, new GalaxyPosition(), false);
                return;
            }

            Empire empire = this.start.Empire;
            // Projects the mouse onto the galaxy plane. The result is used both for finding the
            // nearest node and for the free-range distance check.
            Vector3 mouseWorldPosition = (this.cameraService.CameraController as GalaxyViewCameraController).InterpolateMousePositionOnWorldPlane(UnityEngine.Input.mousePosition);
            GalaxyPosition worldPosition = new GalaxyPosition(mouseWorldPosition);

            GameNode gameNode = this.GetClosestNodeToWorldPosition((GalaxyPosition)mouseWorldPosition, this.start.Empire);
            View.AssertNotNull(gameNode);

            // The offset from the mouse to its nearest node. Example: if the node is 3 units away
            // and the empire's free move range is 5, the preview is drawn in free-range mode, but
            // only when that node is also reachable.
            GalaxyPosition galaxyPosition = gameNode.GalaxyPosition - worldPosition;

            float mouseMagnitude = galaxyPosition.Magnitude;
            float maximumHackingFreeMoveRange = empire.GetPropertyValue(SimulationProperties.Empire.MaximumHackingFreeMoveRange);
            bool useFreeRange = mouseMagnitude < maximumHackingFreeMoveRange;

            // A path search runs only when the nearest node changes, not on every frame.
            if (this.lastClosestPosition != gameNode.NodePosition)
            {
                this.lastClosestPosition = gameNode.NodePosition;

                if (gameNode.NodePosition == this.lastClickedPosition)
                {
                    // Hovering the last clicked node needs no search, because the committed path
                    // already ends there.
                    this.pathToCursor = this.selectedPath;
                    this.isLastClosestPositionReachable = true;
                }
                else
                {
                    // Cleared so that this search computes node costs anew instead of reusing
                    // costs from an earlier search.
                    this.nodesCostCache.Clear();

                    GalaxyPath path = this.pathFindingService.FindPath(this.GetPathfindingData(), this.lastClickedPosition, gameNode.NodePosition, this.pathfindingEditionRequestSettings);
                    if (path != null)
                    {
                        // The new segment starts at lastClickedPosition and is appended to the
                        // committed path. pathToCursor therefore always begins at the start node.
                        this.pathToCursor = HackingOperation.CombinePaths(this.selectedPath, path.PathPositions);
                        this.isLastClosestPositionReachable = true;
                    }
                    else
                    {
                        // pathToCursor keeps its previous value, and the false flag makes the
                        // preview show the node as unreachable.
                        this.isLastClosestPositionReachable = false;
                    }
                }
            }

            this.rendererService.RenderPreview(this.pathToCursor, worldPosition, useFreeRange && this.isLastClosestPositionReachable);
        }

        // Needed because a Control toggle changes reachability and durations without any new hover
        // event.
        if (refreshInfos && this.hoveredCursorTargets != null)
        {
            this.failureInfos.Clear();
            this.guiService.ClearFailureInfos();
            this.EvaluateTargets(this.hoveredCursorTargets);
        }
    }

    /// <summary>
    /// Only star system targets can be highlighted, and only while selecting a path. Before a start
    /// is chosen, a system highlights if it can be a start. After that, it highlights if it passes
    /// CheckTarget or is a waypoint whose path is valid.
    /// </summary>
    public override bool ValidateHighlight(CursorTarget cursorTarget)
    {
        if (base.ValidateHighlight(cursorTarget) == false)
        {
            return false;
        }

        if (this.isSelectingPath == false)
        {
            return false;
        }

        GalaxyStarSystemCursorTarget starSystemCursorTarget = cursorTarget as GalaxyStarSystemCursorTarget;
        if (starSystemCursorTarget != null)
        {
            this.cursorTargetArrayCache[0] = cursorTarget;

            if (this.start == null)
            {
                return GetHackingOperationStart(this.cursorTargetArrayCache) != null;
            }
            else
            {
                IGameEntityWithPosition target = this.GetPotentialWaypoint(this.cursorTargetArrayCache);

                // CheckTarget runs first and fills failureInfos. The second operand then reads
                // that list, so the order of the two operands matters.
                return this.CheckTarget(this.cursorTargetArrayCache)
                    || (target != null && FailureInfo.ContainsFlag(FailureFlags.HackingPathInvalid, this.failureInfos) == false);
            }
        }

        return false;
    }

    public bool CheckIfCursorTargetIsValidStart(CursorTarget cursorTarget)
    {
        this.cursorTargetArrayCache[0] = cursorTarget;
        IHackingOperationStart target = this.GetHackingOperationStart(this.cursorTargetArrayCache);
        return target != null;
    }

    /// <summary>
    /// Runs the full CheckTarget, so it is true only when failureInfos is empty, and it leaves that
    /// list filled as a side effect.
    /// </summary>
    public bool CheckIfCursorTargetIsValidTarget(CursorTarget cursorTarget)
    {
        this.cursorTargetArrayCache[0] = cursorTarget;
        if (this.CheckTarget(this.cursorTargetArrayCache))
            return true;
        return false;
    }

    /// <summary>
    /// Always refuses selection; clicks are handled in OnCursorClick instead.
    /// </summary>
    public override bool ValidateSelection(CursorTarget cursorTarget)
    {
        return false;
    }

    /// <summary>
    /// Does nothing unless a start and a target are set and the start can still hack the target.
    /// The order carries selectedPath, not the cursor preview, and the path is cleared after
    /// posting.
    /// </summary>
    public void StartHackingOperation()
    {
        if (this.start != null && this.target != null)
        {
            if (this.start.CanHack(this.target, false, false, this.currentEditedOperationGUID, null))
            {
                if (this.IsInEditionMode)
                {
                    // Edition mode posts the reroute program against the edited operation's GUID,
                    // with the new node list and target as its context.
                    HackingProgramContext_NodePositionsAndTarget programContext = new HackingProgramContext_NodePositionsAndTarget(this.selectedPath, target);
                    OrderStartHackingProgram order = new OrderStartHackingProgram(this.start.Empire.GUID, this.rerouteProgramDefinition.Name, this.currentEditedOperationGUID, programContext);
                    this.start.Empire.PlayerControllers.Client.PostOrder(order, OnOrderProcessed);
                    this.ClearPath();
                }
                else
                {
                    OrderStartHackingOperation order = new OrderStartHackingOperation(this.start.GUID, this.target.GUID, this.selectedPath);
                    this.start.Empire.PlayerControllers.Client.PostOrder(order, OnOrderProcessed);
                    this.ClearPath();
                }
            }
        }
    }

    public void OnPromptClosed()
    {
    }

    /// <summary>
    /// On activation it sets up pathfinding, fetches services and reads the operation cap, and it
    /// enters edition mode when given a HackingOperation followed by a
    /// RerouteOffenseHackingProgramDefinition. On deactivation it clears all path state and closes
    /// its own prompt.
    /// </summary>
    protected override void OnCursorActivate(bool activate, params object[] parameters)
    {
        base.OnCursorActivate(activate, parameters);

        if (activate)
        {
            // Setting the flags replaces them, which also drops any IgnoreMovementSpeed left from
            // an earlier activation.
            this.pathfindingEditionRequestSettings.Flags = PathfindingFlags.Hacking;
            // The predicates are bound to instance methods so that the searches can read
            // selectedPath, the Control state and the cost cache.
            this.pathfindingEditionRequestSettings.ValidatePredicate = new PathfindingAStar.ValidatePredicate(this.PathfindingValidationPredicateForEdition);
            this.pathfindingEditionRequestSettings.NodeCostPredicate = new PathfindingAStar.NodeCostPredicate(this.PathfindingNodeCostPredicateForEdition);

            this.cameraService = Services.GetService<ICameraService>();
            View.AssertNotNull(this.cameraService);
            this.hackingService = Services.GetService<IHackingService>();
            View.AssertNotNull(this.hackingService);
            this.pathFindingService = Services.GetService<IPathfindingService>();
            View.AssertNotNull(this.pathFindingService);
            this.playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
            View.AssertNotNull(this.playerControllerRepositoryService);
            this.systemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
            View.AssertNotNull(this.systemRepositoryService);
            this.positioningService = Services.GetService<IPositioningService>();
            View.AssertNotNull(this.positioningService);
            this.guiService = Services.GetService<IGuiService>();
            View.AssertNotNull(this.guiService);
            this.rendererService = Services.GetService<IHackingOperationRendererService>();
            View.AssertNotNull(this.rendererService);

            this.maximumOperationsCount = (int)Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.MaximumHackingOperationsCount);
            this.isSelectingPath = true;

            // Both the type and the order of the parameters are checked. Any other parameters
            // start a normal new operation.
            if (parameters.Length >= 2 && parameters[0] is HackingOperation && parameters[1] is RerouteOffenseHackingProgramDefinition)
            {
                HackingOperation hackingOperation = parameters[0] as HackingOperation;
                this.currentEditedOperationGUID = hackingOperation.GUID;
                this.currentEditedOperationNodePositions = hackingOperation.NodePositions;
                this.rerouteProgramDefinition = parameters[1] as RerouteOffenseHackingProgramDefinition;
                this.SetupEditionForOperation(hackingOperation);
            }
        }
        else
        {
            // Runs before the services are set to null, so the failure infos and the preview are
            // still cleared through them.
            this.ClearPath();

            this.cameraService = null;
            this.hackingService = null;
            this.pathFindingService = null;
            this.playerControllerRepositoryService = null;
            this.systemRepositoryService = null;
            this.positioningService = null;
            this.guiService = null;
            this.rendererService = null;
            this.currentEditedOperationGUID = GameEntityGUID.Zero;
            this.currentEditedOperationNodePositions = null;
            this.hoveredCursorTargets = null;

            this.isSelectingPath = false;
            this.maximumOperationsCount = 0;

            // Closes the validation prompt only when it is this cursor's own prompt.
            ContextualPromptWindow promptWindow = Gui.GuiService.GetWindow<ContextualPromptWindow>();
            if (promptWindow.Shown && promptWindow.PromptGuiElement.Name == HackingOperationValidateTargetPromptName)
            {
                promptWindow.OnCloseCb();
            }
        }
    }

    /// <summary>
    /// A right click first closes an open validation prompt. Only if no prompt was open does it
    /// remove the last waypoint, and never in edition mode. A left click picks the start, or else
    /// tries to add the clicked system as a waypoint and opens the validation prompt when that
    /// system is a valid target.
    /// </summary>
    protected override void OnCursorClick(MouseButton mouseButton, params CursorTarget[] cursorTargets)
    {
        if (mouseButton == MouseButton.Right)
        {
            if (this.ClosePromptWindow() == false)
            {
                if (this.StartingPointSelected && this.IsInEditionMode == false)
                {
                    this.RemoveLastWaypoint();
                    Gui.PlaySound(121292021u);
                }
            }

            return;
        }

        if (mouseButton != MouseButton.Left)
        {
            return;
        }

        if (this.start == null)
        {
            IHackingOperationStart hackingOperationStart = this.GetHackingOperationStart(cursorTargets);
            if (hackingOperationStart != null)
            {
                this.start = hackingOperationStart;
                this.lastClickedPosition = hackingOperationStart.NodePosition;
                // The committed path starts as just the start node, which is also the origin of
                // the next search.
                this.selectedPath = new NodePosition[] { this.lastClickedPosition };
                this.isLastClosestPositionReachable = true;

                Gui.PlaySound(304699995u);
                if (this.SelectedPathChanged != null)
                {
                    this.SelectedPathChanged(this, new EventArgs());
                }

                Gui.GuiService.GetWindow<UserInstructionsWindow>().Dirty = true;
            }
        }
        else
        {
            // Every star system counts as a potential waypoint. It is accepted only if a path from
            // lastClickedPosition to it is found.
            IGameEntityWithPosition gameEntityWithPosition = this.GetPotentialWaypoint(cursorTargets);
            if (gameEntityWithPosition != null)
            {
                this.nodesCostCache.Clear();

                // The validation predicate rejects nodes already in selectedPath, so the new
                // segment cannot pass back through the committed route.
                GalaxyPath path = this.pathFindingService.FindPath(this.GetPathfindingData(), this.lastClickedPosition, gameEntityWithPosition.NodePosition, this.pathfindingEditionRequestSettings);
                if (path != null)
                {
                    this.ClosePromptWindow();

                    // This moves even when the node is already a waypoint. In that case the path
                    // is not extended.
                    this.lastClickedPosition = gameEntityWithPosition.NodePosition;
                    bool duplicatedWaypoint = false;
                    for (int i = 0; i < this.waypoints.Count; i++)
                    {
                        if (this.waypoints[i].Position == gameEntityWithPosition.NodePosition)
                        {
                            duplicatedWaypoint = true;
                            break;
                        }
                    }

                    if (duplicatedWaypoint == false)
                    {
                        this.waypoints.Add(new Waypoint(gameEntityWithPosition.NodePosition, true));
                        this.selectedPath = HackingOperation.CombinePaths(this.selectedPath, path.PathPositions);

                        Gui.PlaySound(4105605724u);
                    }

                    // The target is set again on every accepted click. It becomes null when the
                    // clicked system cannot be a hacking target.
                    this.target = GetHackingOperationTarget(cursorTargets);
                    if (this.target != null)
                    {
                        if (this.start.CanHack(this.target, false, false, this.currentEditedOperationGUID, null))
                        {
                            if (this.hackingService.HackingOperationTargetHasAvailableOutcomes(this.start.Empire, this.target))
                            {
                                // In edition mode the prompt opens only if the route differs from
                                // the existing one, matching the RerouteUsingSamePath rule in
                                // CheckTarget.
                                if (this.IsInEditionMode == false || this.HasChangedThePath())
                                {
                                    ContextualPromptWindow promptWindow = Gui.GuiService.GetWindow<ContextualPromptWindow>();
                                    // The prompt is anchored to the scan overlay and tagged with
                                    // the clicked node's GUID.
                                    promptWindow.Bind(Gui.GuiService.GetWindow<ScanOverlayWindow>().gameObject, Gui.GetGuiElement<ContextualPromptGuiElement>(HackingOperationValidateTargetPromptName), gameEntityWithPosition.GUID, AgeTooltipAnchorMode.CenterRightAndBottom, true);
                                    Gui.GuiService.ShowWindow<ContextualPromptWindow>(false);
                                }
                            }
                        }
                    }

                    this.isLastClosestPositionReachable = true;

                    if (this.SelectedPathChanged != null)
                    {
                        this.SelectedPathChanged(this, new EventArgs());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Remembers the hovered targets even when not selecting, so that later refreshes in LateUpdate
    /// can use them.
    /// </summary>
    protected override void OnCursorEnter(params CursorTarget[] cursorTargets)
    {
        base.OnCursorEnter(cursorTargets);

        this.hoveredCursorTargets = cursorTargets;

        if (this.isSelectingPath == false)
        {
            return;
        }

        this.EvaluateTargets(cursorTargets);

        return;
    }

    protected override void OnCursorExit(params CursorTarget[] cursorTargets)
    {
        base.OnCursorExit(cursorTargets);

        // Leaving a target clears both the local failure list and the displayed one, so stale
        // failures do not remain.
        this.failureInfos.Clear();
        this.guiService.ClearFailureInfos();

        this.hoveredCursorTargets = null;
    }

    /// <summary>
    /// Runs CheckTarget to fill failureInfos, then shows them with a message that depends on what
    /// is hovered: a start prompt before the start is chosen, a target message with the estimated
    /// duration and a line for each target type, or a waypoint message.
    /// </summary>
    void EvaluateTargets(CursorTarget[] cursorTargets)
    {
        this.guiService.ClearFailureInfos();

        CheckTarget(cursorTargets);

        if (this.start == null)
        {
            IHackingOperationStart hackingOperationStart = GetHackingOperationStart(cursorTargets);
            if (hackingOperationStart != null)
            {
                this.guiService.SetFailureInfos("%HackingOperationPathCreationSelectStartDescription", this.failureInfos);
            }
        }
        else
        {
            IHackingOperationTarget hackingOperationTarget = GetHackingOperationTarget(cursorTargets);
            if (hackingOperationTarget != null)
            {
                int estimatedDuration = this.hackingService.EstimateHackingOperationDuration(this.start, this.pathToCursor);
                // A duration above 999 is shown as "[infinite]". Example: 12 is shown as "12", and
                // 1000 is shown as "[infinite]".
                string userInstructions = Gui.Localize("%HackingOperationPathCreationSelectTargetDescription", ((estimatedDuration > 999) ? "[infinite]" : estimatedDuration.ToString()));
                // The types are tested in this order, and only the first match adds its line. A
                // colonized system owned by a major empire can get two lines: best or regular
                // system, plus mothership if it is exploited.
                if (hackingOperationTarget is PirateLair)
                {
                    userInstructions = userInstructions + "\n" + Gui.Localize("%HackingOperationPathCreationTargetPirateLairDescription");
                }
                else if (hackingOperationTarget is ColonizedStarSystem)
                {
                    ColonizedStarSystem colonizedStarSystem = hackingOperationTarget as ColonizedStarSystem;
                    if (colonizedStarSystem.Empire is MinorEmpire)
                    {
                        userInstructions = userInstructions + "\n" + Gui.Localize("%HackingOperationPathCreationTargetMinorSystemDescription");
                    }
                    else
                    {
                        DepartmentOfTheInterior department = colonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
                        Game.AssertNotNull(department);
                        if (colonizedStarSystem == department.BestSystem)
                        {
                            userInstructions = userInstructions + "\n" + Gui.Localize("%HackingOperationPathCreationTargetBestSystemDescription");
                        }
                        else
                        {
                            userInstructions = userInstructions + "\n" + Gui.Localize("%HackingOperationPathCreationTargetSystemDescription");
                        }

                        if (colonizedStarSystem is ExploitedStarSystem)
                        {
                            userInstructions = userInstructions + "\n" + Gui.Localize("%HackingOperationPathCreationTargetMothershipDescription");
                        }
                    }
                }
                else if (hackingOperationTarget is SpecialNode)
                {
                    userInstructions = userInstructions + "\n" + Gui.Localize("%HackingOperationPathCreationTargetSpecialNodeDescription");
                }
                else if (hackingOperationTarget is StarSystemNode)
                {
                    userInstructions = userInstructions + "\n" + Gui.Localize("%HackingOperationPathCreationTargetStarSystemNodeDescription");
                }

                this.guiService.SetFailureInfos(userInstructions, this.failureInfos);
            }
            else
            {
                // A system that is not a valid target but is still a star system is described as a
                // waypoint, with the duration to reach it.
                IGameEntityWithPosition gameEntityWithPosition = GetPotentialWaypoint(cursorTargets);
                if (gameEntityWithPosition != null)
                {
                    int estimatedDuration = this.hackingService.EstimateHackingOperationDuration(this.start, this.pathToCursor);
                    string userInstructions = Gui.Localize("%HackingOperationPathCreationSelectWaypointDescription", ((estimatedDuration > 999) ? "[infinite]" : estimatedDuration.ToString()));
                    this.guiService.SetFailureInfos(userInstructions, this.failureInfos);
                }
            }
        }
    }

    /// <summary>
    /// Resets the cursor to the state before a start was picked. The null checks on services let it
    /// run after deactivation has cleared them.
    /// </summary>
    void ClearPath()
    {
        if (this.guiService != null)
        {
            this.guiService.ClearFailureInfos();
        }

        if (this.rendererService != null)
        {
            this.rendererService.ClearPreview();
        }

        // Clearing the start makes UserInstructions ask for a starting point again.
        this.start = null;
        this.target = null;
        this.selectedPath = null;
        this.lastClickedPosition = NodePosition.Invalid;
        this.lastClosestPosition = NodePosition.Invalid;
        this.pathToCursor = null;
        this.waypoints.Clear();

        if (this.SelectedPathChanged != null)
        {
            this.SelectedPathChanged(this, new EventArgs());
        }

        // Marking the instructions window dirty makes it read UserInstructions again.
        Gui.GuiService.GetWindow<UserInstructionsWindow>().Dirty = true;
    }

    /// <summary>
    /// Returns true only when this cursor's own validation prompt was shown and has now been
    /// closed. OnCursorClick uses the result to decide whether a right click should also remove a
    /// waypoint.
    /// </summary>
    bool ClosePromptWindow()
    {
        ContextualPromptWindow promptWindow = Gui.GuiService.GetWindow<ContextualPromptWindow>();

        if (promptWindow != null)
        {
            if (promptWindow.Shown)
            {
                if (promptWindow.PromptGuiElement.Name == HackingOperationValidateTargetPromptName)
                {
                    promptWindow.OnCloseCb();
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Rebuilds the committed path from the operation's start and its node steps up to the last
    /// reached one. Every node is stored as a non-cancellable waypoint, so the travelled route is
    /// locked and new waypoints extend from where the operation has reached.
    /// </summary>
    void SetupEditionForOperation(HackingOperation operation)
    {
        if (this.guiService != null)
        {
            this.guiService.ClearFailureInfos();
        }

        if (this.rendererService != null)
        {
            this.rendererService.ClearPreview();
        }

        List<NodePosition> currentPath = new List<NodePosition>();

        this.target = null;
        this.start = operation.Start;
        currentPath.Add(operation.Start.NodePosition);
        int lastReachedStep = operation.GetLastReachedNodeStepIndex();
        // The index is inclusive. If it is below zero, the loop adds nothing and the path is only
        // the start node.
        for (int i = 0; i <= lastReachedStep; i++)
        {
            NodeHackingOperationStep nodeHackingOperationStep = operation.Steps[i] as NodeHackingOperationStep;
            if (nodeHackingOperationStep != null)
            {
                currentPath.Add(nodeHackingOperationStep.GameNode.NodePosition);
            }
        }

        this.selectedPath = currentPath.ToArray();
        // The preview starts equal to the committed path, which HasChangedThePath needs when it
        // compares against the existing route.
        this.pathToCursor = this.selectedPath;

        for (int i = 0; i < this.selectedPath.Length; i++)
        {
            this.waypoints.Add(new Waypoint(this.selectedPath[i], false));
        }

        this.lastClickedPosition = selectedPath[selectedPath.Length - 1];
        this.lastClosestPosition = NodePosition.Invalid;

        if (this.SelectedPathChanged != null)
        {
            this.SelectedPathChanged(this, new EventArgs());
        }

        Gui.GuiService.GetWindow<UserInstructionsWindow>().Dirty = true;
    }

    #region Check conditions

    /// <summary>
    /// Builds failureInfos for the hovered targets and returns true only if no failure was added.
    /// Before a start is chosen, a non-start system returns false without any failure. After that,
    /// a system that is not a target only fails when the cursor path is unreachable.
    /// </summary>
    bool CheckTarget(CursorTarget[] cursorTargets)
    {
        this.failureInfos.Clear();

        if (this.start != null)
        {
            if (this.isLastClosestPositionReachable == false)
            {
                this.failureInfos.Add(new FailureInfo(FailureFlags.HackingPathInvalid));
            }
        }

        if (this.start == null)
        {
            IHackingOperationStart hackingOperationStart = GetHackingOperationStart(cursorTargets);
            if (hackingOperationStart == null)
            {
                return false;
            }

            if (this.OperationCountCapped)
            {
                this.failureInfos.Add(new FailureInfo(FailureFlags.HackingOperationCountCapped, this.maximumOperationsCount));
            }
        }
        else
        {
            IHackingOperationTarget target = GetHackingOperationTarget(cursorTargets);
            if (target != null)
            {
                // CanHack is called with its report flag set and the shared list, so it adds its
                // own failure reasons there.
                if (this.start.CanHack(target, true, false, this.currentEditedOperationGUID, this.failureInfos))
                {
                    bool hasOutcome = this.hackingService.HackingOperationTargetHasAvailableOutcomes(this.start.Empire, target);
                    if (hasOutcome == false)
                    {
                        FailureInfo.Add(FailureFlags.NoOutcomeAvailableOnTarget, this.failureInfos);   
                    }
                }
            }
        }

        // A reroute whose path matches the existing route always fails, whatever was hovered.
        if (this.IsInEditionMode)
        {
            if (this.HasChangedThePath() == false)
            {
                FailureInfo.Add(FailureFlags.RerouteUsingSamePath, this.failureInfos);
            }
        }

        return this.failureInfos.Count == 0;
    }

    #endregion

    /// <summary>
    /// Looks only at the first hovered star system and asks the hacking service whether the active
    /// player's empire can start an operation from that node. Returns null otherwise.
    /// </summary>
    IHackingOperationStart GetHackingOperationStart(CursorTarget[] cursorTargets)
    {
        Empire empire = this.playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        View.AssertNotNull(empire);

        GalaxyStarSystemCursorTarget target = this.GetFirstHoveredCursorTarget<GalaxyStarSystemCursorTarget>(cursorTargets);
        if (target != null)
        {
            StarSystemNode starSystemNode = target.GalaxyStarSystem.StarSystemNode;
            View.AssertNotNull(starSystemNode);
            return this.hackingService.GetHackingOperationStart(empire, starSystemNode);
        }

        return null;
    }

    /// <summary>
    /// Same lookup as for the start, but asks the hacking service for a target. Returns null when
    /// the system cannot be targeted.
    /// </summary>
    IHackingOperationTarget GetHackingOperationTarget(CursorTarget[] cursorTargets)
    {
        Empire empire = this.playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        View.AssertNotNull(empire);

        GalaxyStarSystemCursorTarget target = this.GetFirstHoveredCursorTarget<GalaxyStarSystemCursorTarget>(cursorTargets);
        if (target != null)
        {
            StarSystemNode starSystemNode = target.GalaxyStarSystem.StarSystemNode;
            View.AssertNotNull(starSystemNode);
            return this.hackingService.GetHackingOperationTarget(empire, starSystemNode);
        }

        return null;
    }

    /// <summary>
    /// Returns the node of the first hovered star system, with no further checks. Reachability is
    /// only decided later by pathfinding.
    /// </summary>
    IGameEntityWithPosition GetPotentialWaypoint(CursorTarget[] cursorTargets)
    {
        Empire empire = this.playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        View.AssertNotNull(empire);

        GalaxyStarSystemCursorTarget target = this.GetFirstHoveredCursorTarget<GalaxyStarSystemCursorTarget>(cursorTargets);
        if (target != null)
        {
            return target.GalaxyStarSystem.StarSystemNode;
        }
        return null;
    }

    /// <summary>
    /// Scans every galaxy node linearly, skipping nodes the empire cannot see or has not
    /// discovered. It returns null only if no node is visible. Because the comparison is strict,
    /// the first of several equally distant nodes wins.
    /// </summary>
    GameNode GetClosestNodeToWorldPosition(GalaxyPosition worldPosition, Empire empire)
    {
        Game game = Game.GetGame();
        View.AssertNotNull(game);
        Galaxy galaxy = game.Galaxy;
        View.AssertNotNull(galaxy);
        GameNode closestNode = null;
        float closestNodeMagnitude = float.MaxValue;
        for (int i = 0; i < galaxy.GameNodes.Length; i++)
        {
            GameNode gameNode = galaxy.GameNodes[i];

            // Avoid invisible or undiscovered Nodes
            if (gameNode.Visibility.IsInvisible(empire) || gameNode.Visibility[empire] == 0)
            {
                continue;
            }

            // Uses plain straight-line distance on the galaxy plane.
            float nodeDistanceFromCursor = (gameNode.GalaxyPosition - worldPosition).Magnitude;
            if (nodeDistanceFromCursor < closestNodeMagnitude)
            {
                closestNode = gameNode;
                closestNodeMagnitude = nodeDistanceFromCursor;
            }
        }

        return closestNode;
    }

    /// <summary>
    /// Removes the last waypoint only if it can be cancelled, then cuts selectedPath back to the
    /// new last waypoint, or back to the start node if none remain. With no waypoints at all, it
    /// clears the whole path, start included.
    /// </summary>
    void RemoveLastWaypoint()
    {
        int waypointCount = this.waypoints.Count;
        if (waypointCount > 0)
        {
            if (this.waypoints[waypointCount - 1].CanBeCancelled)
            {
                this.waypoints.RemoveAt(waypointCount - 1);

                if (this.guiService != null)
                {
                    this.guiService.ClearFailureInfos();
                }

                if (this.rendererService != null)
                {
                    this.rendererService.ClearPreview();
                }

                List<NodePosition> currentPath = new List<NodePosition>();

                if (this.waypoints.Count > 0)
                {
                    Waypoint waypoint = this.waypoints[this.waypoints.Count - 1];
                    // Keeps every node up to and including the first one at the waypoint's
                    // position. Example: path S,a,W1,b,W2 with waypoints W1 and W2 becomes S,a,W1
                    // after W2 is removed.
                    for (int i = 0; i < this.selectedPath.Length; i++)
                    {
                        currentPath.Add(this.selectedPath[i]);
                        if (this.selectedPath[i] == waypoint.Position)
                        {
                            break;
                        }
                    }

                    this.selectedPath = currentPath.ToArray();
                    this.lastClickedPosition = selectedPath[selectedPath.Length - 1];
                }
                else
                {
                    // Without waypoints only the start remains, which is also where the next
                    // search begins.
                    Game.AssertNotNull(this.start);
                    this.selectedPath = new NodePosition[] { this.start.NodePosition };
                    this.lastClickedPosition = this.start.NodePosition;
                }

                // The target is dropped because the shortened path no longer reaches it.
                this.target = null;
                this.pathToCursor = this.selectedPath;
                // Forces LateUpdate to search again from the new lastClickedPosition.
                this.lastClosestPosition = NodePosition.Invalid;

                if (this.SelectedPathChanged != null)
                {
                    this.SelectedPathChanged(this, new EventArgs());
                }

                Gui.GuiService.GetWindow<UserInstructionsWindow>().Dirty = true;
            }
        }
        else
        {
            // With no waypoints left, the start node itself is removed.
            this.ClearPath();
        }
    }

    /// <summary>
    /// Builds the speed and range data for hacking searches from the active player's empire
    /// properties.
    /// </summary>
    PathfindingData GetPathfindingData()
    {
        Empire empire = this.playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        View.AssertNotNull(empire);
        float warpSpeed = empire.GetPropertyValue(SimulationProperties.Empire.HackingWarpSpeed);
        float normalSpeed = empire.GetPropertyValue(SimulationProperties.Empire.HackingNonWarpSpeed);
        // Wormhole travel is allowed, at normal hacking speed, only when the empire's base
        // wormhole speed is positive. Otherwise it is 0.
        float wormHoleSpeed = 0f;
        if (empire.BaseWormholeSpeed > 0f)
        {
            wormHoleSpeed = normalSpeed;
        }
        float matFreeRange = empire.GetPropertyValue(SimulationProperties.Empire.MaximumHackingFreeMoveRange);

        return new PathfindingData(warpSpeed, normalSpeed, wormHoleSpeed, 0, matFreeRange, empire.Index);
    }

    /// <summary>
    /// Called when a posted order is processed. It leaves hacking mode on the dashboard whatever
    /// the event arguments hold.
    /// </summary>
    void OnOrderProcessed(object sender, TicketRaisedEventArgs e)
    {
        ScanOverlayWindow overlayWindow = Gui.GuiService.GetWindow<ScanOverlayWindow>();
        overlayWindow.HackingDashboard.OnToggleMode(ScanViewWindowHackingDashboard.HackingMode.None);
    }

    #region Pathfinding Constraint

    // To avoid the use of closures
    bool PathfindingValidationPredicateForEdition(NodePosition start, PathfindingData pathfindingContext, NodePosition evaluatedPosition, PathfindingRequestSettings flags)
    {
        // Rejects any node already in the committed path, so a new segment cannot reuse or cross
        // back over it.
        if (this.selectedPath != null)
        {
            for (int i = 0; i < this.selectedPath.Length; i++)
            {
                if (this.selectedPath[i] == evaluatedPosition)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Gives the cost of entering a node as the progress the hacking step requires, divided by the
    /// node's speed multiplier for the player empire. Costs are cached per position until the next
    /// search clears the cache.
    /// </summary>
    float PathfindingNodeCostPredicateForEdition(NodePosition start, PathfindingData pathfindingContext, NodePosition evaluatedPosition, PathfindingRequestSettings flags)
    {
        // This bypass the warp speed limitation
        if (this.controlKeyPressed)
        {
            return 0f;
        }

        GameNode gameNode;
        float cost;
        // Only a cache miss builds the step. Cached costs are returned directly.
        if(nodesCostCache.TryGetValue(evaluatedPosition, out cost) == false)
        { 
            gameNode = this.positioningService.GetGameNode(evaluatedPosition);

            // The first call creates and loads the shared step at this position. Later calls
            // rebind it to the new node instead of allocating a new one.
            if (this.cachedNodeStep == null)
            {
                Game game = Game.GetGame();
                View.AssertNotNull(game);
                this.cachedNodeStep = new NodeHackingOperationStep(evaluatedPosition);
                this.cachedNodeStep.LoadGame(game);
            }
            else
            {
                this.cachedNodeStep.Bind(gameNode);
            }

            Empire playerEmpire = this.playerControllerRepositoryService.ActivePlayerController.Empire as Empire;

            float gateMultiplier = cachedNodeStep.GetSpeedMultiplier(playerEmpire);
            // A multiplier of zero or less would divide by zero, so int.MaxValue is returned as
            // the cost. It is not cached, so it is computed again on each query.
            if (gateMultiplier <= 0f)
            {
                return 2147483647f;
            }

            float progress = cachedNodeStep.GetRequiredProgress(playerEmpire);

            // Example: a required progress of 10 with a multiplier of 2 gives a cost of 5.
            cost = progress / gateMultiplier;
            nodesCostCache[evaluatedPosition] = cost;
        }

        return cost;
    }

    /// <summary>
    /// Compares the preview path with the edited operation's route, first by length and then node
    /// by node. It expects both arrays to be set, which holds in edition mode after
    /// SetupEditionForOperation.
    /// </summary>
    bool HasChangedThePath()
    {
        View.AssertNotNull(this.currentEditedOperationNodePositions);
        View.AssertNotNull(this.pathToCursor);

        if (this.currentEditedOperationNodePositions.Length != this.pathToCursor.Length)
        {
            return true;
        }

        for (int i = 0; i < this.pathToCursor.Length; i++)
        {
            if (this.pathToCursor[i] != this.currentEditedOperationNodePositions[i])
            {
                return true;
            }
        }

        return false;
    }

    #endregion

    #region Waypoints

    /// <summary>
    /// Pairs a path node with whether a right click may remove it. Clicked waypoints can be
    /// removed; nodes loaded from an edited operation cannot.
    /// </summary>
    struct Waypoint
    {
        public NodePosition Position;
        /// <summary>
        /// When false, RemoveLastWaypoint does nothing, which keeps the travelled route of an
        /// edited operation in place.
        /// </summary>
        public bool CanBeCancelled;

        public Waypoint(NodePosition position, bool canBeCancelled)
        {
            this.Position = position;
            this.CanBeCancelled = canBeCancelled;
        }
    }

    #endregion
}
