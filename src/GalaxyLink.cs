/*
 * Draws a link between two galaxy nodes through a shared line renderer and GPU colour slots, and
 * decides whether cursor picks on that line count. Ignite creates one cursor target per direction
 * and places the object at the midpoint. It subscribes to player, colonization and exploration
 * events, fetches the renderer and colour services and reserves two colour slots; Release undoes
 * each of these. Refresh packs the slot indices of the link and of both node views into the line's
 * colours, and eases the extremity slot toward a colour from the player's exploration state.
 * Highlight and the blink coroutine drive the internal slot, and a line must be given through
 * SetLineToRender before Refresh runs.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.View;
using System.Collections;
using UnityEngine;

public class GalaxyLink : GalaxyEntity, ILineToRenderPickUtility
{
    [SerializeField]
    private float highLightAnimationSpeed = 0.5f;

    /// <summary>
    /// -1 means no slot is held. Release tests this index alone before freeing both slots.
    /// </summary>
    private int extremityColorSlotIndex = -1;

    private int internalColorSlotIndex = -1;

    /// <summary>
    /// A pick closer than this to a pickable end of the line, measured along the line, is rejected.
    /// </summary>
    [SerializeField]
    private float minDistancePickable = 1.5f;

    /// <summary>
    /// Passed as the margin to IsExplored when testing the picked point.
    /// </summary>
    [SerializeField]
    private float marginInFowForPick = 1f;

    [SerializeField]
    private float unHighLightAnimationSpeed = 0.1f;

    private IGPUColorEvolutionService colorEvolutionService;

    private GalaxyLinkCursorTarget cursorTargetStart;

    private GalaxyLinkCursorTarget cursorTargetEnd;

    private GalaxyNode galaxyNodeStart;

    private GalaxyNode galaxyNodeEnd;

    private ILineRendererService lineRendererService;

    private LineToRender lineToRender;

    /// <summary>
    /// Held weakly; Release unsubscribes only while the service is still alive.
    /// </summary>
    private WeakReference<IPlayerControllerRepositoryService> playerControllerRepository;

    private WeakReference<IVisibilityService> visibilityService;

    [SerializeField]
    private float blinkHalfPeriod = 1f;

    [SerializeField]
    private float blinkAnimationSpeed = 0.05f;

    /// <summary>
    /// isBlinking is true while a blink runs. blinkCoroutine keeps the running enumerator so it can
    /// be stopped. canBlink is false while either end is highlighted.
    /// </summary>
    private bool isBlinking;

    private IEnumerator blinkCoroutine;

    private bool canBlink = true;

    public Galaxy Galaxy { get; private set; }

    public Link Link { get; private set; }

    public LineToRender Line
    {
        get { return this.lineToRender; }
    }

    protected ILineRendererService LineRendererService
    {
        get { return this.lineRendererService; }
    }

    #region ILineToRenderPickUtility implementation
    /// <summary>
    /// A lerp factor of 0.5 or less resolves to the start target, anything above to the end target.
    /// For example, 0.3 gives the start and 0.7 the end.
    /// </summary>
    public CursorTarget GetCursorTarget(float lastHighlightLerpFactor)
    {
        if (lastHighlightLerpFactor <= 0.5f)
        {
            return this.cursorTargetStart;
        }

        return this.cursorTargetEnd;
    }
    #endregion

    public override IEnumerator Ignite(IGameEntity gameEntity)
    {
        yield return base.Ignite(gameEntity);

        this.Link = gameEntity as Link;
        if (this.Link == null)
        {
            throw new System.InvalidOperationException("The game entity is not a Link.");
        }

        // Both targets live on this object with start and destination swapped, and both feed the
        // same highlight handler.
        this.cursorTargetStart = gameObject.AddComponent<GalaxyLinkCursorTarget>();
        this.cursorTargetStart.StartPosition = Link.ExtremityNode1.NodePosition;
        this.cursorTargetStart.DestinationPosition = Link.ExtremityNode2.NodePosition;
        this.cursorTargetStart.HighlightChanged += CursorTarget_HighlightChanged;

        this.cursorTargetEnd = gameObject.AddComponent<GalaxyLinkCursorTarget>();
        this.cursorTargetEnd.StartPosition = Link.ExtremityNode2.NodePosition;
        this.cursorTargetEnd.DestinationPosition = Link.ExtremityNode1.NodePosition;
        this.cursorTargetEnd.HighlightChanged += CursorTarget_HighlightChanged;

        this.playerControllerRepository = Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
        Game.Assert(this.playerControllerRepository != null && this.playerControllerRepository.IsAlive);

        this.playerControllerRepository.Target.ActivePlayerControllerChange += IPlayerControllerRepositoryService_ActivePlayerControllerChange;
        // Places the link object halfway between its two nodes.
        this.transform.position = (Vector3)((Link.ExtremityNode1.GalaxyPosition + Link.ExtremityNode2.GalaxyPosition) * 0.5f);

        IGameService gameService = Services.GetService<IGameService>();
        this.Galaxy = (gameService.Game as Game).Galaxy;
        this.Galaxy.OnPlanetColonization += Galaxy_OnPlanetColonization;

        this.Link.ExplorationStateChanged += Link_ExplorationStateChanged;

        IGalaxyEntityFactoryService galaxyEntityFactory = Services.GetService<IGalaxyEntityFactoryService>();
        // Must run before the slots are registered, since it assigns colorEvolutionService.
        this.ExtractRendererService();

        // Both slots start black; Refresh and SetHighlight later ease them to their colours.
        this.extremityColorSlotIndex = colorEvolutionService.RegisterColorSlot(Color.black);

        this.internalColorSlotIndex = colorEvolutionService.RegisterColorSlot(Color.black);
    }

    public void OnDisable()
    {
        // Hides the line only if it is currently shown; OnEnable mirrors this by showing it only
        // if hidden.
        if ((this.lineToRender != null) && this.lineToRender.Visible && this.LineRendererService != null)
        {
            this.LineRendererService.HideLine(this.lineToRender);
        }
    }

    public void OnEnable()
    {
        if ((this.lineToRender != null) && (this.lineToRender.Visible == false) && (this.LineRendererService != null))
        {
            this.LineRendererService.ShowLine(this.lineToRender);
        }
    }

    public override void Release(UnbindType unbindType)
    {
        base.Release(unbindType);

        IGameService gameService = Services.GetService<IGameService>();
        if (this.Galaxy != null)
        {
            this.Galaxy.OnPlanetColonization -= Galaxy_OnPlanetColonization;
            this.Galaxy = null;
        }

        // The weak reference is cleared only when the unsubscribe ran.
        if (this.playerControllerRepository != null && this.playerControllerRepository.Target != null && this.playerControllerRepository.IsAlive)
        {
            this.playerControllerRepository.Target.ActivePlayerControllerChange -= IPlayerControllerRepositoryService_ActivePlayerControllerChange;
            this.playerControllerRepository = null;
        }

        if (this.Link != null)
        {
            this.Link.ExplorationStateChanged -= Link_ExplorationStateChanged;
            this.Link = null;
        }

        if (this.cursorTargetStart != null)
        {
            this.cursorTargetStart.HighlightChanged -= CursorTarget_HighlightChanged;
            this.cursorTargetStart = null;
        }

        if (this.cursorTargetEnd != null)
        {
            this.cursorTargetEnd.HighlightChanged -= CursorTarget_HighlightChanged;
            this.cursorTargetEnd = null;
        }
        
        if (lineToRender != null && LineRendererService != null)
        {
            (LineRendererService as ILineRendererService).ReleaseLine(this.lineToRender);
            this.lineToRender = null;    
        }
        lineRendererService = null;

        // Both slots are registered together in Ignite, so they are freed together and reset to
        // -1.
        if (this.colorEvolutionService != null && extremityColorSlotIndex != -1)
        {
            this.colorEvolutionService.FreeColorSlot(extremityColorSlotIndex);
            this.colorEvolutionService.FreeColorSlot(internalColorSlotIndex);
            extremityColorSlotIndex = -1;
            internalColorSlotIndex = -1;
            colorEvolutionService = null;
        }
    }

    #region ILineToRenderPickUtility implementation
    /// <summary>
    /// Rejects picks that belong to a different link's geometry, then allows picks by how explored
    /// each end is for the active player. When both ends are pickable, the pick must keep
    /// minDistancePickable from both: with length 10 and 1.5, distances 1.5 to 8.5 pass. With one
    /// pickable end, the picked point must satisfy IsExplored and keep the distance from that end
    /// only.
    /// </summary>
    public bool ValidatePick(LineToRender lineToRender, float distanceOfPick, float lineLength, NodePosition originPosition, NodePosition destinationPosition)
    {
        if (originPosition.IsValid || destinationPosition.IsValid)
        {
            // Unified mode means both positions match this link's ends, in either direction.
            bool pickFromUnifiedMode = (this.Link.ExtremityNode1.NodePosition == destinationPosition && this.Link.ExtremityNode2.NodePosition == originPosition)
                                        || (this.Link.ExtremityNode2.NodePosition == destinationPosition && this.Link.ExtremityNode1.NodePosition == originPosition);

            // Split-node mode matches one end: the origin when there is no valid destination, or
            // the valid destination otherwise.
            bool pickFromSplitedNodeMode = false == destinationPosition.IsValid && (this.Link.ExtremityNode1.NodePosition == originPosition || this.Link.ExtremityNode2.NodePosition == originPosition);
            pickFromSplitedNodeMode |= destinationPosition.IsValid && (this.Link.ExtremityNode1.NodePosition == destinationPosition || this.Link.ExtremityNode2.NodePosition == destinationPosition);

            // A pick matching neither mode is refused once the player has at least partially
            // revealed this link; otherwise the node checks below decide.
            if (false == pickFromUnifiedMode && false == pickFromSplitedNodeMode)
            {
                var linkSideExploration = this.Link.Exploration.GetState(playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire);
                if (linkSideExploration >= EntityExploration.State.PartiallyRevealed)
                {
                    return false;
                }
            }
        }

        var nodeSideExploration1 = this.Link.ExtremityNode1.Exploration.GetState(playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire);
        var nodeSideExploration2 = this.Link.ExtremityNode2.Exploration.GetState(playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire);

        bool pick1 = this.Pickable(nodeSideExploration1);
        bool pick2 = this.Pickable(nodeSideExploration2);

        if (pick1 && pick2)
        {
            return distanceOfPick >= minDistancePickable && lineLength - distanceOfPick >= minDistancePickable;
        }

        if (false == pick1 && false == pick2) // state Unrevealed on the two sides
        {
            return false;
        }

        bool isInFow = false;
        if (this.playerControllerRepository != null)
        {
            Empire playerEmpire = playerControllerRepository.Target.ActivePlayerController.Empire as Empire;
            if (playerEmpire != null)
            {
                // Re-fetches the service when the weak reference is unset or its target is gone.
                if ((object)visibilityService == null || visibilityService.Target == null)
                    visibilityService = Services.GetServiceWeakRef<IVisibilityService>();
                // These node views are the ones Refresh looks up and keeps.
                Vector3 startNodePosition = galaxyNodeStart.Position;
                Vector3 endNodePosition = galaxyNodeEnd.Position;
                // Maps the pick onto the segment between the node views; distance 3 on length 12
                // gives ratio 0.25, a quarter of the way from the start.
                float distanceRatio = distanceOfPick / lineLength;

                Vector3 pickPosition = Vector3.Lerp(startNodePosition, endNodePosition, distanceRatio);
                isInFow = visibilityService.Target.IsExplored(playerEmpire, (GalaxyPosition)pickPosition, marginInFowForPick);
            }
        }

        // Only the distance from the pickable end is checked here; the other end's margin does not
        // apply.
        if (pick1 && isInFow && distanceOfPick >= minDistancePickable)
        {
            return true;
        }

        if (pick2 && isInFow && lineLength - distanceOfPick >= minDistancePickable)
        {
            return true;
        }

        return false;
    }

    public bool CanLaunchBlink()
    {
        // A blink may start only when no end is highlighted and no blink is running.
        return this.canBlink && false == this.isBlinking;
    }

    public void RequestBlink()
    {
        if (this.CanLaunchBlink())
        {
            // The enumerator is kept so StopBlink can stop this exact coroutine.
            this.blinkCoroutine = this.Blink_Coroutine();
            this.StartCoroutine(this.blinkCoroutine);
        }
    }

    public void StopBlink()
    {
        // Highlight calls this and then sets its own highlight colour, so a blink stopped midway
        // does not leave its colour in place.
        if (this.blinkCoroutine != null)
        {
            this.StopCoroutine(this.blinkCoroutine);
            this.blinkCoroutine = null;
            this.isBlinking = false;
        }
    }
    #endregion

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected virtual void Refresh()
    {
        // Always true here, so the status colour's blue channel is always 1.
        bool layerVisibility = true;
        // The link's single state is passed for both ends, so red and green always match.
        var finalExplorationState = Link.Exploration.GetState(playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire);
        Color statusColor = GetColorFromState(finalExplorationState, finalExplorationState, layerVisibility);

        // Each slot index is split into a low and a high byte. Index 300 gives 300 & 255 = 44 and
        // (300 & 65280) >> 8 = 1, so one channel pair carries indices 0 to 65535.
        int mask256 = 255;
        int mask65536 = 255 * 256; // 255 * (256 * 256 / 256)
        Color32 color = new Color32((byte)(this.extremityColorSlotIndex & mask256), (byte)((this.extremityColorSlotIndex & mask65536) >> 8), (byte)(this.internalColorSlotIndex & mask256), (byte)((this.internalColorSlotIndex & mask65536) >> 8));

        // Node views are looked up while either view is missing, and then kept.
        if (galaxyNodeStart == null || galaxyNodeEnd == null)
        {
            // Lookups that fail leave that node view null, and the next Refresh retries.
            IGalaxyEntityFactoryService galaxyEntityFactory = Services.GetService<IGalaxyEntityFactoryService>();
            GameObject skinObject = null;
            if (galaxyEntityFactory.TryGetValue(Link.ExtremityNode1.GUID, out skinObject))
                this.galaxyNodeStart = skinObject.GetComponent<GalaxyNode>();

            if (galaxyEntityFactory.TryGetValue(Link.ExtremityNode2.GUID, out skinObject))
                this.galaxyNodeEnd = skinObject.GetComponent<GalaxyNode>();
        }

        Color32 frameColor = new Color32(0, 0, 0, 0);

        int predefinedIndexUnexploredNode = colorEvolutionService.GetPredefinedColorSlotIndex(PredefinedGPUColor.WhiteOpaque);
        // A missing node view falls back to the predefined opaque white slot.
        int galaxyNodeStartIndex = galaxyNodeStart != null ? galaxyNodeStart.StatusColorIndex : predefinedIndexUnexploredNode;
        int galaxyNodeEndIndex = galaxyNodeEnd != null ? galaxyNodeEnd.StatusColorIndex : predefinedIndexUnexploredNode;
        frameColor = new Color32((byte)(galaxyNodeStartIndex & mask256), (byte)((galaxyNodeStartIndex & mask65536) >> 8), (byte)(galaxyNodeEndIndex & mask256), (byte)((galaxyNodeEndIndex & mask65536) >> 8));
        // Only the extremity slot is eased here, at rate 0.05; the internal slot belongs to the
        // highlight code.
        this.colorEvolutionService.ChangeColorSlot(this.extremityColorSlotIndex, statusColor, 0.05f);

        // First colour: this link's extremity and internal slots. Second colour: the start and end
        // nodes' status slots.
        this.lineToRender.SetColors(color, frameColor);
    }

    protected void SetLineToRender(LineToRender lineToRender)
    {
        // Registers this link as the pick utility, so picks on the line call ValidatePick and
        // GetCursorTarget here.
        lineToRender.LineToRenderPickUtility = this;
        this.lineToRender = lineToRender;
        this.LineRendererService.ShowLine(this.lineToRender);
    }

    protected override void OnDrawGizmosSelected()
    {
        Camera camera = Camera.current;
        if (camera.name == "Default Camera")
        {
            // Draws the link's ends, raised by 0.5, as a green gizmo line.
            Vector3 startPosition = (Vector3)(Link.ExtremityNode1.GalaxyPosition) + Vector3.up * 0.5f;
            Vector3 endPosition = (Vector3)(Link.ExtremityNode2.GalaxyPosition) + Vector3.up * 0.5f;
            Gizmos.color = Color.green;
            Gizmos.DrawLine(startPosition, endPosition);
        }
    }

    private IEnumerator Blink_Coroutine()
    {
        // Highlights both ends for one half period, releases them for another, then clears the
        // flags so a new blink can start. Both phases use blinkAnimationSpeed.
        this.isBlinking = true;
        this.Blink(true);
        yield return new WaitForSeconds(this.blinkHalfPeriod);

        this.Blink(false);
        yield return new WaitForSeconds(this.blinkHalfPeriod);

        this.isBlinking = false;
        this.blinkCoroutine = null;
    }

    private void Blink(bool highlight)
    {
        this.SetHighlight(highlight, highlight, this.blinkAnimationSpeed, this.blinkAnimationSpeed);
    }

    /// <summary>
    /// Called when the cursor enter/leave the link or the node
    /// </summary>
    public void Highlight(bool highlightedStart, bool highlightedEnd)
    {
        // Any highlighted end blocks blinking and stops a running blink, so blink and cursor
        // highlight never fight over the internal slot.
        this.canBlink = false == highlightedStart && false == highlightedEnd;
        if (this.canBlink == false)
        {
            this.StopBlink();
        }

        this.SetHighlight(highlightedStart, highlightedEnd, this.highLightAnimationSpeed, this.unHighLightAnimationSpeed);
    }

    private void SetHighlight(bool highlightedStart, bool highlightedEnd, float hightlightSpeed, float unhighlightSpeed)
    {
        // The highlight speed applies if either end is highlighted, else the unhighlight speed.
        // Red marks the start end and green the end end.
        float speed = (highlightedStart || highlightedEnd) ? hightlightSpeed : unhighlightSpeed;
        Color color = new Color(highlightedStart ? 1f : 0f, highlightedEnd ? 1f : 0f, 0f, 0f);
        this.colorEvolutionService.ChangeColorSlot(this.internalColorSlotIndex, color, speed);
    }

    private void CursorTarget_HighlightChanged(object sender, CursorTargetEventArgs args)
    {
        this.Highlight(this.cursorTargetStart.Highlighted, this.cursorTargetEnd.Highlighted);
    }

    private void Link_ExplorationStateChanged(object sender, EntityExplorationStateChangedEventArgs e)
    {
        // Only changes for the active player's major empire matter; the rest are ignored.
        MajorEmpire majorEmpire = this.playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire;
        if (e.Empire != majorEmpire)
            return;

        this.Refresh();
    }

    private void ExtractRendererService()
    {
        IViewService viewService = Services.GetService<IViewService>();
        GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
        GalaxyViewTechnique gvt = galaxyView.CurrentGalaxyViewTechnique;
        this.lineRendererService = gvt.GetService<ILineRendererService>();
        // Colour slots come from the graphics service registry, while the line renderer comes from
        // the current galaxy view technique.
        colorEvolutionService = Cyrotor.Unity.Graphics.Services.GetService<IGPUColorEvolutionService>(5);
    }

    private void Galaxy_OnPlanetColonization(object sender, PlanetColonizationEventArgs e)
    {
        Refresh();
    }

    private Color GetColorFromState(EntityExploration.State explorationState1, EntityExploration.State explorationState2, bool layerVisibility)
    {
        // Example: Localized gives intensity 0 on both ends, so the colour is (0, 0, 1, 0).
        float intensity1 = GetIntensityFromState(explorationState1);
        float intensity2 = GetIntensityFromState(explorationState2);
        return new Color(intensity1, intensity2, layerVisibility ? 1 : 0, 0);
    }

    private float GetIntensityFromState(EntityExploration.State explorationState)
    {
        // States up to Identified give 0, PartiallyRevealed and above give 1, and any unlisted
        // state gives 1.
        switch (explorationState)
        {
            case EntityExploration.State.Unrevealed:
                return 0.0f;
            case EntityExploration.State.Localized:
                return 0.0f;
            case EntityExploration.State.Identified:
                return 0.0f;
            case EntityExploration.State.PartiallyRevealed:
                return 1.0f;
            case EntityExploration.State.Revealed:
                return 1.0f;
            case EntityExploration.State.Owned:
                return 1.0f;
            default:
                return 1.0f;
        }
    }

    private void IPlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
    {
        Refresh();
    }

    private bool Pickable(EntityExploration.State explorationState)
    {
        // Only Unrevealed and unlisted states are not pickable. Localized and Identified are
        // pickable even though they draw at zero intensity.
        switch (explorationState)
        {
            case EntityExploration.State.Unrevealed:
                return false;
            case EntityExploration.State.Revealed:
                return true;
            case EntityExploration.State.PartiallyRevealed:
                return true;
            case EntityExploration.State.Localized:
                return true;
            case EntityExploration.State.Identified:
                return true;
            case EntityExploration.State.Owned:
                return true;
            default:
                return false;
        }
    }
}
