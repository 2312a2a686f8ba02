/*
 * Draws hacking operations on the galaxy scan view as pooled straight lines, curved lines and node
 * gauge circles, and draws a separate path preview. Hacking, end-turn, view and player-controller
 * events call RefreshLines. It marks the pooled elements for killing and rebuilds lines and gauges
 * from the hacking service's rendering infos, reusing live elements with the same key. It groups
 * lines by node pair to add overlay lines where operations overlap, then fades out whatever was
 * not re-added. While scan view is active, the camera pre-render hook advances opacities and
 * applies hover highlighting. BindServices must finish before Load, which reads the bound
 * services.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

#endregion

/// <summary>
/// Render the codebreaker operations GUI.
/// </summary>
public class HackingOperationRenderer : GalaxyViewTechniqueAncillary, IHackingOperationRendererService
{
    /// <summary>
    /// Hover picking radius in screen pixels. It is the starting best distance in
    /// GetHoveredHackingOperation, so only a shown straight line closer than this to the mouse can
    /// become the highlighted operation.
    /// </summary>
    [SerializeField]
    float pickRadiusInPixel = 20.0f;

    #region Line materials

    /// <summary>
    /// The materials below are turned into indices in RenderElements.Init. The completed, pending,
    /// incoming and multiple operation materials and the two enemy trace materials must be
    /// registered in the ILineRendererService; the asserts there check each lookup.
    /// </summary>
    [SerializeField]
    Material completedHackingOperationMaterial;

    [SerializeField]
    Material pendingHackingOperationMaterial;

    [SerializeField]
    Material incomingHackingOperationMaterial;

    [SerializeField]
    Material multipleHackingOperationMaterial;

    /// <summary>
    /// Like the two enemy operation materials, the player trace materials are looked up in the
    /// ICurvedLineRendererService, because player traces and enemy operations go to the curved line
    /// pool.
    /// </summary>
    [SerializeField]
    Material completedTraceMaterial;

    [SerializeField]
    Material multipleTraceMaterial;

    [SerializeField]
    Material enemyCompletedHackingOperationMaterial;

    [SerializeField]
    Material multipleEnemyCompletedHackingOperationMaterial;

    [SerializeField]
    Material enemyCompletedTraceMaterial;

    [SerializeField]
    Material multipleEnemyCompletedTraceMaterial;

    /// <summary>
    /// The two preview materials are resolved in BindServices rather than Load. RenderPreview uses
    /// the invalid one only for the free end segment when the free move is not valid.
    /// </summary>
    [SerializeField]
    Material previewHackingOperationMaterial;

    [SerializeField]
    Material invalidPreviewHackingOperationMaterial;

    /// <summary>
    /// Gauge material for node hacking circles. It is passed to the ICircleRendererService through
    /// GetOrAddMaterialType instead of a plain lookup.
    /// </summary>
    [SerializeField]
    Material gaugeHackingOperationMaterial;

    #endregion

    #region Circle rendering

    /// <summary>
    /// Primitive layer given to each gauge circle primitive when HackingCircle.InitCircleToRender
    /// creates it.
    /// </summary>
    [SerializeField]
    PrimitiveLayer.Index gaugeLayerIndex = PrimitiveLayer.Index.Debug;

    #endregion

    #region Preview rendering

    /// <summary>
    /// If the free preview end point moved less than this world distance since the previous
    /// RenderPreview call, the preview fades in; a larger jump starts a fade out.
    /// </summary>
    [SerializeField]
    private float previewLineFadeDistance = 1.0f;

    /// <summary>
    /// Seconds for the preview fade. Each RenderPreview call restarts the fade from its current
    /// value, so the end time moves forward with every call.
    /// </summary>
    [SerializeField]
    private float previewLineFadeDuration = 0.3f;

    /// <summary>
    /// Pool of preview line primitives, one per drawn segment. It grows when a longer path is
    /// previewed, and surplus entries are hidden rather than released.
    /// </summary>
    List<LineToRender> previewLineToRenders = new List<LineToRender>();
    /// <summary>
    /// Indices of the preview materials in the line renderer. They stay -1 until BindServices
    /// resolves them, and the asserts there fire if a material is not registered.
    /// </summary>
    int previewHackingOperationMaterialIndex = -1;
    int invalidPreviewHackingOperationMaterialIndex = -1;
    /// <summary>
    /// World position of the free end point from the last RenderPreview call that had one. It is
    /// compared with the next call's position to choose fade in or fade out.
    /// </summary>
    Vector3 lastFreePositionPreview = Vector3.zero;
    /// <summary>
    /// Preview fade packed as x = start time, y = start value, z = end time, w = target value. The
    /// value is one minus alpha, so 0 is opaque and 1 is transparent.
    /// </summary>
    Vector4 previewLineAnimation = Vector4.zero;

    #endregion

    #region Animation

    /// <summary>
    /// Seconds for each opacity fade of hacking lines and circles: show, hide, highlight,
    /// superposition switch and kill.
    /// </summary>
    [SerializeField]
    float opacityAnimationDuration = 0.25f;

    /// <summary>
    /// Target opacity for lines of the hovered or highlighted operation, on the same 0..MaxOpacity
    /// scale that SetOpacity targets use.
    /// </summary>
    [SerializeField]
    [Range(0.0f, MaxOpacity)]
    float highlightedOpacity = MaxOpacity * 0.8f;

    /// <summary>
    /// Opacity targets are halved when RenderElementEvolver stores them. MaxOpacity 2 therefore
    /// maps to alpha 255, a normal target of 1 maps to alpha 127, and the default highlight of 1.6
    /// gives 0.8, about alpha 204.
    /// </summary>
    const float MaxOpacity = 2.0f;

    #endregion

    /// <summary>
    /// Source of the per-camera pre-render callback that drives OnPreRenderHook. BindServices finds
    /// it by polling, and Load subscribes to it.
    /// </summary>
    CameraPreRenderHookHandler cameraPreRenderHookHandler;

    GPUGlobalTimeManager gpuGlobalTimeManager;
    ILineRendererService lineRendererService;
    ICurvedLineRendererService curvedLineRendererService;
    ICircleRendererService circleRendererService;
    IGPUColorEvolutionService gpuColorEvolutionService;
    IPositioningService positioningService;
    IViewService viewService;
    IPlayerControllerRepositoryService playerControllerRepositoryService;
    IHackingService hackingService;
    IEndTurnService endTurnService;

    /// <summary>
    /// Nodes of the player's node steps that got a gauge in the last RefreshLines. Only the first
    /// nodeHackingInProgressCount entries belong to that refresh, and the array grows by doubling.
    /// </summary>
    NodePosition[] nodeHackingInProgress = null;
    int nodeHackingInProgressCount = 0;

    Empire playerEmpire;
    /// <summary>
    /// Follows the scan view switch. OnPreRenderHook returns at once while it is false, so opacity
    /// fades and hover highlighting only advance in scan view.
    /// </summary>
    bool EvolveRenderElements;

    /// <summary>
    /// GUIDs the user has hidden. RefreshLines also draws an operation hidden when the operation it
    /// traces is in this list. Lookups scan the list linearly.
    /// </summary>
    List<GameEntityGUID> hiddenOperationGUIDs = new List<GameEntityGUID>();

    /// <summary>
    /// Pools of lines, curved lines and circles, plus the route segments. It is a struct held in
    /// this field and changed through it, so copying it into a local would lose the updates.
    /// </summary>
    RenderElements renderElements = RenderElements.DefaultValue;

    /// <summary>
    /// Occurs when one operation's visibility changes.
    /// </summary>
    public event EventHandler OperationVisibilityChanged;

    #region IService

    /// <summary>
    /// Binds dependencies one after another, yielding between them. It registers this object as
    /// IHackingOperationRendererService last, so no consumer can obtain it before every dependency
    /// has been set.
    /// </summary>
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);

        // Positioning service.
        yield return base.BindService<IPositioningService>(service => this.positioningService = service);
        View.AssertNotNull(this.positioningService);

        // Hacking service
        yield return base.BindService<IHackingService>(service => this.hackingService = service);
        View.AssertNotNull(this.hackingService);
        // These three events trigger refreshes. Their handlers only refresh when the operation or
        // viewer belongs to the player's empire.
        this.hackingService.HackingOperationsCollectionChanged += this.HackingService_HackingOperationsCollectionChanged;
        this.hackingService.HackingOperationRerouted += this.HackingService_HackingOperationRerouted;
        this.hackingService.HackingViewersCollectionChanged += this.HackingService_HackingViewersCollectionChanged;

        // EndTurn service.
        yield return base.BindService<IEndTurnService>(service => this.endTurnService = service);
        View.AssertNotNull(this.endTurnService);
        // A turn end triggers a refresh, but only while scan view is active.
        this.endTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;

        // Read from the same game object, not through the service container.
        this.gpuGlobalTimeManager = GetComponent<GPUGlobalTimeManager>();

        // LineRenderer service.
        yield return base.BindService<ILineRendererService>(service => this.lineRendererService = service);
        View.AssertNotNull(this.lineRendererService);

        // CurvedLineRenderer service.
        yield return base.BindService<ICurvedLineRendererService>(service => this.curvedLineRendererService = service);
        View.AssertNotNull(this.curvedLineRendererService);

        // Resolved right after the line renderer is bound. A result of -1 means the material was
        // not registered with that renderer.
        this.previewHackingOperationMaterialIndex = this.lineRendererService.GetMaterialIndex(this.previewHackingOperationMaterial);
        this.invalidPreviewHackingOperationMaterialIndex = this.lineRendererService.GetMaterialIndex(this.invalidPreviewHackingOperationMaterial);
        View.Assert(this.previewHackingOperationMaterialIndex != -1, "previewHackingOperationMaterial is not set in the ILineRendererService.");
        View.Assert(this.invalidPreviewHackingOperationMaterialIndex != -1, "invalidPreviewHackingOperationMaterial is not set in the ILineRendererService.");

        // View service.
        yield return base.BindService<IViewService>(service => this.viewService = service);
        View.AssertNotNull(this.viewService);
        this.viewService.ScanViewSwitched += this.ViewService_ScanViewSwitched;

        // Active player controller.
        yield return base.BindService<IPlayerControllerRepositoryService>(service => this.playerControllerRepositoryService = service);
        View.AssertNotNull(this.playerControllerRepositoryService);
        this.playerControllerRepositoryService.ActivePlayerControllerChange += this.PlayerControllerRepositoryService_ActivePlayerControllerChange;
        // The active player may not be known yet. playerEmpire then stays null until
        // ActivePlayerControllerChange fires, and RefreshLines kills everything while it is null.
        if (this.playerControllerRepositoryService.ActivePlayerController !=  null)
        {
            this.playerEmpire = this.playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        }

        // GPUColorEvolution service.
        int warnCount = 0;
        int warnMessage = 100;
        // Polls once per frame until the service exists. A warning fires when the attempt count
        // reaches the threshold, and the threshold then doubles, so warnings come at 100, 200,
        // 400, 800 attempts and so on.
        while (this.gpuColorEvolutionService == null)
        {
            this.gpuColorEvolutionService = Cyrotor.Unity.Graphics.Services.GetService<IGPUColorEvolutionService>(5);
            if (this.gpuColorEvolutionService == null)
            {
                warnCount++;
                if (warnCount % warnMessage == 0)
                {
                    View.LogWarning("{0} still waiting for {1}", this.GetType(), typeof(IGPUColorEvolutionService));
                    warnMessage *= 2;
                }
                yield return null;
            }
        }

        // CircleRenderer service.
	    {
	        int warnIndex = 0;
	        int warnLoopWarning = 100;
	        var serviceType = typeof (ICircleRendererService);
	        // Waits until the circle renderer both exists and reports Loaded, because Load adds
	        // the gauge material to it through RenderElements.Init. It uses the same doubling
	        // warning schedule.
	        while (this.circleRendererService == null || this.circleRendererService.Loaded == false)
	        {
	            this.circleRendererService = Cyrotor.Unity.Graphics.Services.GetService<ICircleRendererService>();
	            if (this.circleRendererService == null || this.circleRendererService.Loaded == false)
	            {
	                warnIndex++;
	                if (warnIndex % warnLoopWarning == 0)
	                {
	                    warnLoopWarning *= 2;
                        Diagnostics.LogWarning("Still waiting service {0} with context {1} by component {2} in {3} for {4} iterations.", serviceType.ToString(), RendererContext.ToString(RendererContext.None), this.GetType().ToString(), this.gameObject.name, warnIndex);
	                }

	                yield return null;
	            }
	        }
	    }

	    // Camera service.
	    {
	        int warnIndex = 0;
	        int warnLoopWarning = 100;
	        var serviceType = typeof (CameraPreRenderHookHandler);
	        // Polls once per frame for the pre-render hook handler that Load subscribes
	        // OnPreRenderHook to.
	        while (this.cameraPreRenderHookHandler == null)
	        {
	            this.cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>();
	            if (this.cameraPreRenderHookHandler == null || this.cameraPreRenderHookHandler.Loaded == false)
	            {
	                warnIndex++;
	                if (warnIndex % warnLoopWarning == 0)
	                {
	                    warnLoopWarning *= 2;
                        Diagnostics.LogWarning("Still waiting service {0} with context {1} by component {2} in {3} for {4} iterations.", serviceType.ToString(), RendererContext.ToString(RendererContext.None), this.GetType().ToString(), this.gameObject.name, warnIndex);
	                }

	                yield return null;
	            }
	        }
	    }

        // Added only after every wait above has finished.
        serviceContainer.AddService<IHackingOperationRendererService>(this);
    }

    /// <summary>
    /// Unsubscribes each event handler so no callback reaches this renderer after unbinding. It
    /// then removes the service before calling the base unbind.
    /// </summary>
    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        if (this.playerControllerRepositoryService != null)
        {
            this.playerControllerRepositoryService.ActivePlayerControllerChange -= this.PlayerControllerRepositoryService_ActivePlayerControllerChange;
            this.playerControllerRepositoryService = null;
        }

        if (this.viewService != null)
        {
            this.viewService.ScanViewSwitched -= this.ViewService_ScanViewSwitched;
            this.viewService = null;
        }
        if (this.hackingService != null)
        {
            this.hackingService.HackingOperationsCollectionChanged -= this.HackingService_HackingOperationsCollectionChanged;
            this.hackingService.HackingOperationRerouted -= this.HackingService_HackingOperationRerouted;
            this.hackingService.HackingViewersCollectionChanged -= this.HackingService_HackingViewersCollectionChanged;
            this.hackingService = null;
        }
        if (this.endTurnService != null)
        {
            this.endTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
            this.endTurnService = null;
        }

        this.gpuColorEvolutionService = null;
        this.positioningService = null;

        serviceContainer.RemoveService<IHackingOperationRendererService>();

        base.UnbindServices(serviceContainer);
    }

    #endregion

    #region IGraphicsService

    /// <summary>
    /// Creates 32 slots per element kind, resolves the remaining material indices and subscribes to
    /// the pre-render hook. It relies on the services bound in BindServices.
    /// </summary>
    public override IEnumerator Load()
    {
        yield return base.Load();

        int renderElementsCapacity = 32;
        // The material arguments follow the parameter order of RenderElements.Init, which differs
        // from the field declaration order. Swapping two of them would give lines the wrong
        // material.
        this.renderElements.Init(renderElementsCapacity,
                                 this.positioningService,
                                 this.lineRendererService,
                                 this.curvedLineRendererService,
                                 this.circleRendererService,
                                 this.completedHackingOperationMaterial,
                                 this.pendingHackingOperationMaterial,
                                 this.incomingHackingOperationMaterial,
                                 this.multipleHackingOperationMaterial,
                                 this.enemyCompletedTraceMaterial,
                                 this.multipleEnemyCompletedTraceMaterial,
                                 this.enemyCompletedHackingOperationMaterial,
                                 this.multipleEnemyCompletedHackingOperationMaterial,
                                 this.completedTraceMaterial,
                                 this.multipleTraceMaterial,
                                 this.gaugeHackingOperationMaterial,
                                 this.gaugeLayerIndex);

        this.previewLineToRenders = new List<LineToRender>();

        // From here on, each camera pre-render can evolve the elements once scan view enables it.
        this.cameraPreRenderHookHandler.OnPreRenderHook += OnPreRenderHook;
    }

    /// <summary>
    /// Releases primitives while the renderer services are still referenced, then drops the
    /// references and resets the pools to their default value, so Load can run again.
    /// </summary>
    public override void Unload()
    {
        // Must come before the service fields are cleared, because Release returns each primitive
        // to the service stored inside renderElements.
        this.renderElements.Release();

        if (this.cameraPreRenderHookHandler != null)
        {
            this.cameraPreRenderHookHandler.OnPreRenderHook -= OnPreRenderHook;
        }
        this.cameraPreRenderHookHandler = null;
        this.lineRendererService = null;
        this.gpuGlobalTimeManager = null;
        this.circleRendererService = null;
        this.curvedLineRendererService = null;

        // Clears the node list so a later Load starts without stale gauges.
        this.nodeHackingInProgress = null;
        this.nodeHackingInProgressCount = 0;
        this.lastFreePositionPreview = Vector3.zero;

        this.renderElements = RenderElements.DefaultValue;
        base.Unload();
    }

    #endregion

    #region IHackingOperationRendererService

    /// <summary>
    /// Draws a preview path as straight lines between consecutive path nodes and, when a world
    /// position is given, a free segment from the last path node to it. A default GalaxyPosition
    /// means no free segment. Lines come from previewLineToRenders, and pooled lines beyond those
    /// used are hidden.
    /// </summary>
    public void RenderPreview(NodePosition[] pathPositions, GalaxyPosition worldPosition = default(GalaxyPosition), bool freeMoveValid = false)
    {
        // The WhiteOpaque color slot index is split into bytes: the low byte goes into r and b,
        // the high byte into g and a. Slot 300 (0x12C) gives r = 44, g = 1, b = 44, a = 1;
        // Color0.a is then overwritten with the fade alpha below.
        int lowByteMask = (1 << 8) - 1;
        int highByteMask = lowByteMask << 8;
        int colorSlot = this.gpuColorEvolutionService.GetPredefinedColorSlotIndex(PredefinedGPUColor.WhiteOpaque);
        var color = new UnityEngine.Color32((byte)(colorSlot & lowByteMask), (byte)((colorSlot & highByteMask) >> 8), (byte)(colorSlot & lowByteMask), (byte)((colorSlot & highByteMask) >> 8));
        var worldPositionV = new Vector3(worldPosition.X, 0f, worldPosition.Y);

        // Picks this call's fade direction: fade in when the free end point barely moved since the
        // previous call.
        bool isSamePosition = Vector3.Distance(this.lastFreePositionPreview, worldPositionV) < this.previewLineFadeDistance;
        this.FadeInOutPreview(isSamePosition);

        var i = 0;
        // n path positions give n - 1 segments. When the loop ends, i is the index of the last
        // path node, where the free segment starts.
        for (; i < pathPositions.Length - 1; i++)
        {
            LineToRender lineToRender;
            if (i < this.previewLineToRenders.Count)
            {
                lineToRender = this.previewLineToRenders[i];
            }
            else
            {
                lineToRender = this.lineRendererService.CreateLine(Vector3.zero, Vector3.zero, 1f, color, color, this.previewHackingOperationMaterialIndex);
                this.previewLineToRenders.Add(lineToRender);
            }

            // GalaxyPosition X and Y are placed on world x and z, on the y = 0 plane.
            GalaxyPosition start = this.positioningService.Get3DPosition(pathPositions[i]);
            GalaxyPosition end = this.positioningService.Get3DPosition(pathPositions[i + 1]);

            lineToRender.Position0 = new Vector3(start.X, 0f, start.Y);
            lineToRender.Position1 = new Vector3(end.X, 0f, end.Y);
            lineToRender.Width = 1f;
            lineToRender.Color0 = color;
            // Alpha comes from the fade state. One minus alpha of 0.5 gives 255 * 0.5 = 127.5,
            // cast down to 127.
            lineToRender.Color0.a = (byte)(255 * (1 - this.PreviewCurrentOneMinusAlpha()));
            lineToRender.Color1 = color;
            lineToRender.MaterialType = this.previewHackingOperationMaterialIndex;
            // Data.x and Data.y are the start and end ratios along the line, here the full segment
            // from 0 to 1, the same layout the hacking lines use.
            lineToRender.Data.x = 0.0f;
            lineToRender.Data.y = 1.0f;
            if (!lineToRender.Visible)
            {
                this.lineRendererService.ShowLine(lineToRender);
            }
        }

        // The free segment takes the next pooled slot and then advances i, so the hiding loop
        // below skips it.
        if (worldPosition != default(GalaxyPosition))
        {
            LineToRender lineToRender;
            if (i < this.previewLineToRenders.Count)
            {
                lineToRender = this.previewLineToRenders[i];
            }
            else
            {
                lineToRender = this.lineRendererService.CreateLine(Vector3.zero, Vector3.zero, 1f, color, color, this.previewHackingOperationMaterialIndex);
                this.previewLineToRenders.Add(lineToRender);
            }

            GalaxyPosition start = this.positioningService.Get3DPosition(pathPositions[i]);

            lineToRender.Position0 = new Vector3(start.X, 0f, start.Y);
            lineToRender.Position1 = worldPositionV;
            lineToRender.Width = 1f;
            lineToRender.Color0 = color;
            lineToRender.Color0.a = (byte)(255 * (1 - this.PreviewCurrentOneMinusAlpha()));
            lineToRender.Color1 = color;
            // Only the free segment changes material with validity; path segments keep the normal
            // preview material.
            lineToRender.MaterialType = freeMoveValid ? this.previewHackingOperationMaterialIndex : this.invalidPreviewHackingOperationMaterialIndex;
            lineToRender.Data.x = 0.0f;
            lineToRender.Data.y = 1.0f;
            if (!lineToRender.Visible)
            {
                this.lineRendererService.ShowLine(lineToRender);
            }

            i++;

            this.lastFreePositionPreview = worldPositionV;
        }

        // Hides pooled lines from index i onward. A 5-node path after a 7-node one, with no free
        // segment, uses slots 0 to 3 and hides slots 4 and 5.
        for (int j = i; j < this.previewLineToRenders.Count; j++)
        {
            if (this.previewLineToRenders[j].Visible)
            {
                this.lineRendererService.HideLine(this.previewLineToRenders[j]);
            }
        }
    }

    /// <summary>
    /// Hides the preview lines but keeps them in the pool for the next RenderPreview call.
    /// </summary>
    public void ClearPreview()
    {
        for (var i = 0; i < this.previewLineToRenders.Count; i++)
        {
            if (this.previewLineToRenders[i].Visible)
            {
                this.lineRendererService.HideLine(this.previewLineToRenders[i]);
            }
        }
    }

    #endregion

    #region Mono

    /// <summary>
    /// Evolve the render elements. This is only done when the <see cref="HackingOperationRenderer"/> is rendering.
    /// </summary>
    void OnPreRenderHook(Camera camera)
    {
        if (!this.EvolveRenderElements)
        {
            return;
        }

        // Evolve picks the hovered operation, applies its highlight and advances the opacity of
        // every pooled element for this frame's time.
        float currentTime = Time.time;
        this.renderElements.Evolve(camera,
                                   Input.mousePosition,
                                   this.pickRadiusInPixel,
                                   this.opacityAnimationDuration,
                                   this.highlightedOpacity,
                                   currentTime);
    }

    #endregion

    /// <summary>
    /// Current one minus alpha of the preview fade. Past the end time it returns the target; before
    /// that it lerps, and Mathf.Lerp clamps its factor. For example, 0.15 s into a 0.3 s fade from
    /// 1 to 0 gives 0.5.
    /// </summary>
    float PreviewCurrentOneMinusAlpha()
    {
        float currentTime = Time.time;

        return (currentTime >= previewLineAnimation.z) ? previewLineAnimation.w : Mathf.Lerp(previewLineAnimation.y, previewLineAnimation.w, (currentTime - previewLineAnimation.x) / (previewLineAnimation.z - previewLineAnimation.x));
    }

    /// <summary>
    /// Restarts the preview fade from its current value toward 0 (fade in) or 1 (fade out) over
    /// previewLineFadeDuration, so reversing mid-fade causes no jump.
    /// </summary>
    void FadeInOutPreview(bool fadeIn)
    {
        float newTargetOneMinusAlpha = fadeIn ? 0.0f : 1.0f;
        float currentTime = Time.time;

        // The current value must be read before x and z are overwritten, because
        // PreviewCurrentOneMinusAlpha reads them.
        this.previewLineAnimation.y = this.PreviewCurrentOneMinusAlpha();
        this.previewLineAnimation.w = newTargetOneMinusAlpha;
        this.previewLineAnimation.x = currentTime;
        this.previewLineAnimation.z = currentTime + this.previewLineFadeDuration;
    }

    #region Control

    /// <summary>
    /// Returns early when the operation is already in the requested state. Contains being true
    /// means hidden, so hidden with visible false, or shown with visible true, changes nothing and
    /// raises no event.
    /// </summary>
    public void SetOperationVisible(GameEntityGUID operationGUID, bool visible)
    {
        if (this.hiddenOperationGUIDs.Contains(operationGUID) != visible)
        {
            return;
        }

        if (visible)
        {
            this.hiddenOperationGUIDs.Remove(operationGUID);
        }
        else
        {
            this.hiddenOperationGUIDs.Add(operationGUID);
        }
        // Applies the change to existing elements without a RefreshLines. The list also makes
        // later refreshes create this operation's elements hidden.
        this.SetOperationVisibility(operationGUID, visible);
        if (OperationVisibilityChanged != null)
        {
            OperationVisibilityChanged(this, new EventArgs());
        }
    }

    /// <summary>
    /// Flips the hidden state. Unlike SetOperationVisible, it raises OperationVisibilityChanged on
    /// every call.
    /// </summary>
    public void ToggleOperationVisibility(GameEntityGUID operationGUID)
    {
        if (this.hiddenOperationGUIDs.Contains(operationGUID))
        {
            this.hiddenOperationGUIDs.Remove(operationGUID);
            this.SetOperationVisibility(operationGUID, true);
        }
        else
        {
            this.hiddenOperationGUIDs.Add(operationGUID);
            this.SetOperationVisibility(operationGUID, false);
        }

        if (OperationVisibilityChanged != null)
        {
            OperationVisibilityChanged(this, new EventArgs());
        }
    }

    /// <summary>
    /// True unless the user hid this operation itself; being hidden through a traced operation is
    /// not checked here.
    /// </summary>
    public bool CheckOperationVisibility(GameEntityGUID operationGUID)
    {
        return (!this.hiddenOperationGUIDs.Contains(operationGUID));
    }

    /// <summary>
    /// Ignored for hidden operations. While the pre-render hook is evolving elements, the next
    /// frame's hover pick goes through the same highlight path and replaces this GUID when the two
    /// differ.
    /// </summary>
    public void SetOperationHighlighted(GameEntityGUID operationGUID)
    {
        if (this.hiddenOperationGUIDs.Contains(operationGUID) || this.hiddenOperationGUIDs.Contains(operationGUID))
        {
            return;
        }

        this.renderElements.SetOperationHighlight(operationGUID, this.opacityAnimationDuration, this.highlightedOpacity);
    }

    /// <summary>
    /// Lines change when either their own GUID or their traced GUID matches; circles change only on
    /// their own GUID.
    /// </summary>
    void SetOperationVisibility(GameEntityGUID operationGUID, bool show)
    {
        this.renderElements.SetOperationVisibility(operationGUID, show, this.opacityAnimationDuration);
    }

    #endregion

    /// <summary>
    /// Rebuilds every hacking element for the player's empire. All pooled elements are first marked
    /// for killing; each one re-added through Init loses the mark, and the rest fade out at the
    /// end. In between, each operation's steps receive the empire's next-turn progress in order,
    /// and each step becomes line parts and, for the current node step, a gauge.
    /// </summary>
    void RefreshLines()
    {
        float currentTime = Time.time;
        // Route segments and the node list are rebuilt from scratch, while the element pools are
        // kept for reuse.
        this.renderElements.ClearHackingRouteSegments();
        this.nodeHackingInProgressCount = 0;

        // With no player empire nothing is drawn, and every live element fades out.
        if (this.playerEmpire == null)
        {
            this.renderElements.KillAllElements(this.opacityAnimationDuration, currentTime);
            return;
        }

        // Must come before any Add call, because Init clears the mark on each element it touches.
        this.renderElements.MarkElementsAsPendingKill();

        int lowByteMask = (1 << 8) - 1;
        int highByteMask = lowByteMask << 8;
        int colorSlot = this.gpuColorEvolutionService.GetPredefinedColorSlotIndex(PredefinedGPUColor.WhiteOpaque);
        var colorSlotColor = new UnityEngine.Color32((byte)(colorSlot & lowByteMask),
                                                     (byte)((colorSlot & highByteMask) >> 8),
                                                     (byte)(colorSlot & lowByteMask),
                                                     (byte)((colorSlot & highByteMask) >> 8));

        // The hacking service fills the list. Each info's StartingStep sets the first step drawn
        // for that operation.
        var operationRenderingInfos = new List<HackingOperationRenderingInfo>();
        this.hackingService.FillHackingOperationRenderingInfos(this.playerEmpire, operationRenderingInfos);

        int renderingInfositemCount = operationRenderingInfos.Count;
        for (int renderingInfoIndex = 0; renderingInfoIndex < renderingInfositemCount; renderingInfoIndex++)
        {
            var hackingOperation = operationRenderingInfos[renderingInfoIndex].Operation;

            // Hidden when the user hid either the operation or the operation it traces.
            bool hackingOperationHidden = this.hiddenOperationGUIDs.Contains(hackingOperation.GUID) || this.hiddenOperationGUIDs.Contains(hackingOperation.TracedOperationGUID);
            bool isTrace = hackingOperation.IsTraceOperation;
            bool isEnemy = this.playerEmpire.Index != hackingOperation.EmpireIndex;
            // Next-turn and pending parts are drawn only for the player's own non-trace
            // operations.
            bool showPending = !isTrace && !isEnemy;

            // Progress the empire adds next turn. It is spent on the steps in order, and whatever
            // one step does not need flows to the next.
            float stockNextTurn = hackingOperation.Start.Empire.GetPropertyValue(hackingOperation.NetProgressProperty);

            var lastStartPosition = Vector3.zero;

            for (int stepIndex = operationRenderingInfos[renderingInfoIndex].StartingStep; stepIndex < hackingOperation.Steps.Length; stepIndex++)
            {
                // Trace steps past the trace's current step are not drawn.
                if (isTrace && stepIndex > hackingOperation.CurrentStepIndex)
                {
                    continue;
                }

                float stepCurrentStock = hackingOperation.Steps[stepIndex].Stock;
                float? stepRequiredProgress = null;
                // Simulates next turn: stock times speed is added to the step, capped at its
                // required progress, and the stock used equals the added progress divided by
                // speed. With 10 stock, a step at 4 of 10 and speed 2, 3 stock fill it to 10 and 7
                // remain. A next step at 0 of 20 with speed 1 then projects 7, and the stock drops
                // to 0.
                if (stockNextTurn > 0.0f && !hackingOperation.Steps[stepIndex].IsFinished)
                {
                    float speed = hackingOperation.Steps[stepIndex].GetSpeedMultiplier(hackingOperation.Start.Empire);
                    if (speed > 0.0f)
                    {
                        stepRequiredProgress = hackingOperation.Steps[stepIndex].GetRequiredProgress(hackingOperation.Start.Empire);
                        if (stepRequiredProgress.HasValue && (stepCurrentStock + (stockNextTurn * speed)) >= stepRequiredProgress.Value)
                        {
                            float progress = stepRequiredProgress.Value - stepCurrentStock;
                            stockNextTurn -= (progress / speed);
                            stepCurrentStock = stepRequiredProgress.Value;
                        }
                        else
                        {
                            stepCurrentStock += stockNextTurn * speed;
                            stockNextTurn = 0.0f;
                        }
                    }
                    else
                    {
                        // A step with no speed stops the flow, so later steps get no projected
                        // progress.
                        stockNextTurn = 0.0f;
                    }
                }

                // stepCurrentStock, the projected stock after next turn, is passed as the
                // stockNextTurn parameter. AddMoveStep updates lastStartPosition for move steps,
                // so a following node step's gauge can point toward where that line started; it
                // starts at zero for each operation.
                this.AddMoveStep(hackingOperation, stepIndex, hackingOperationHidden, showPending,
                                 isTrace, isEnemy, stepRequiredProgress, stepCurrentStock, ref lastStartPosition);
                this.AddNodeStep(hackingOperation, stepIndex, hackingOperationHidden, stepRequiredProgress, stepCurrentStock, lastStartPosition,
                                 isEnemy, isTrace);
            }
        }

        // Added after all operations, so each segment's index list is complete before overlaps are
        // counted.
        this.renderElements.AddSuperpositionLines(this.opacityAnimationDuration);
        this.renderElements.AddSuperpositionCurvedLines(this.opacityAnimationDuration);

        // Recomputed once the gauges exist, because the line flags depend on which circles are
        // shown.
        this.renderElements.SetNodeHasHackingInProgress();

        // Runs last, so only elements that were not re-added in this refresh fade out.
        this.renderElements.KillElementsMarkedAsPendingKill(this.opacityAnimationDuration, currentTime);
    }

    /// <summary>
    /// Splits a move step's line into up to three consecutive parts by ratio along the line:
    /// completed 0..c, next turn c..n and pending n..1. With stock 3, projected stock 6 and
    /// required 10, c = 0.3 and n = 0.6, giving three lines. A finished step gives one full
    /// completed line; enemy and trace steps with stock get only the completed part. Non-move steps
    /// add nothing.
    /// </summary>
    void AddMoveStep(HackingOperation hackingOperation, int stepIndex, bool hackingOperationHidden, bool showPending,
                     bool isTrace, bool isEnemy, float? stepRequiredProgress, float stockNextTurn, ref Vector3 lastStartPosition)
    {
        var moveHackingOperationStep = hackingOperation.Steps[stepIndex] as MoveHackingOperationStep;
        if (moveHackingOperationStep == null)
        {
            return;
        }

        // Recorded before any early decision about drawing, so the next node step's gauge can use
        // it.
        lastStartPosition = this.positioningService.Get3DPosition(moveHackingOperationStep.StartPosition);

        var completed = 0.0f;
        var nextTurn = 0.0f;
        var pending = 0.0f;

        if (moveHackingOperationStep.IsFinished)
        {
            // nextTurn and pending stay 0, so only the full completed part is added below.
            completed = 1.0f;
        }
        else if (moveHackingOperationStep.Stock > 0)
        {
            completed = completed
                        = moveHackingOperationStep.Stock
                          / (stepRequiredProgress.HasValue
                                 ? stepRequiredProgress.Value
                                 : moveHackingOperationStep.GetRequiredProgress(hackingOperation.Start.Empire));

            if (showPending == true)
            {
                nextTurn = stockNextTurn
                           / (stepRequiredProgress.HasValue
                                  ? stepRequiredProgress.Value
                                  : moveHackingOperationStep.GetRequiredProgress(hackingOperation.Start.Empire));
                pending = 1.0f;
            }
        }
        else if (showPending == true)
        {
            // An own step with no stock yet: a next-turn part from 0 when progress is projected,
            // then the pending part up to 1. With nothing projected, a single pending line from 0
            // to 1 is drawn.
            if (stockNextTurn > 0.0f)
            {
                completed = 0.0f;
                nextTurn
                    = stockNextTurn
                      / (stepRequiredProgress.HasValue
                             ? stepRequiredProgress.Value
                             : moveHackingOperationStep.GetRequiredProgress(hackingOperation.Start.Empire));
            }

            pending = 1.0f;
        }

        // Flags the step pair that holds the current step, using integer division. Steps 4 and 5
        // share pair 2, so with current step 4 both are flagged and step 3 is not. Only the
        // completed part passes this flag on.
        bool lastCompleted = (stepIndex / 2) == (hackingOperation.CurrentStepIndex / 2);

        // Curved exactly when enemy and trace differ: player traces and enemy operations are
        // curved, while player operations and enemy traces stay straight.
        bool needMaterial = (!isEnemy && isTrace) || (isEnemy && !isTrace);

        HackingLineType hackingLineType = (isTrace ? HackingLineType.Trace : HackingLineType.Default)
                                          | (isEnemy ? HackingLineType.Enemy : HackingLineType.Default)
                                          | (needMaterial ? HackingLineType.Curved : HackingLineType.Default);

        if (completed > 0.0f)
        {
            HackingLineType completedLineType = hackingLineType;
            this.AddLineToRender(hackingOperation.GUID,
                                 hackingOperation.TracedOperationGUID,
                                 stepIndex,
                                 hackingOperationHidden,
                                 moveHackingOperationStep.StartPosition,
                                 moveHackingOperationStep.Position,
                                 0.0f, completed, completedLineType, lastCompleted);
        }

        // Each part is added only when it has length. The next-turn part also carries Pending, but
        // GetMaterialType tests NextTurn first, so it gets the incoming material.
        if (nextTurn > completed)
        {
            HackingLineType completedLineType = hackingLineType | HackingLineType.NextTurn | HackingLineType.Pending;
            this.AddLineToRender(hackingOperation.GUID, hackingOperation.TracedOperationGUID, stepIndex, hackingOperationHidden,
                                 moveHackingOperationStep.StartPosition, moveHackingOperationStep.Position, completed, nextTurn, completedLineType,
                                 false);
        }

        if (pending > nextTurn)
        {
            HackingLineType completedLineType = hackingLineType | HackingLineType.Pending;
            this.AddLineToRender(hackingOperation.GUID, hackingOperation.TracedOperationGUID, stepIndex, hackingOperationHidden,
                                 moveHackingOperationStep.StartPosition, moveHackingOperationStep.Position, nextTurn, pending, completedLineType, false);
        }
    }

    /// <summary>
    /// Adds a gauge only for the player's own non-trace operation at its current step, when that
    /// step is an unfinished node step. Ratios are stock over required: 2 of 8 stocked and 5
    /// projected give 0.25 completed and 0.625 next turn.
    /// </summary>
    void AddNodeStep(HackingOperation hackingOperation, int stepIndex, bool hackingOperationHidden, float? stepRequiredProgress, float stockNextTurn,
                     Vector3 lastStartPosition, bool isEnemy, bool isTrace)
    {
        var nodeHackingOperationStep = hackingOperation.Steps[stepIndex] as NodeHackingOperationStep;
        if (nodeHackingOperationStep == null || isEnemy || isTrace || stepIndex != hackingOperation.CurrentStepIndex)
        {
            return;
        }

        // node progress
        var stepRequiredProgressvalue = stepRequiredProgress.HasValue
                                            ? stepRequiredProgress.Value
                                            : nodeHackingOperationStep.GetRequiredProgress(hackingOperation.Start.Empire);
        var completedNode = nodeHackingOperationStep.Stock / stepRequiredProgressvalue;
        var nextTurnNode = stockNextTurn / stepRequiredProgressvalue;

        // Progress below 0.1 % gets no gauge, so a node step that has barely started shows no
        // circle.
        if (nodeHackingOperationStep.IsFinished || completedNode < 0.001f)
        {
            return;
        }

        // lastStartPosition orients the gauge toward the start of the most recent move step of
        // this operation.
        this.renderElements.AddHackingCircle(this.opacityAnimationDuration, hackingOperation.GUID, stepIndex, hackingOperationHidden,
                                             nodeHackingOperationStep.GameNode.NodePosition, lastStartPosition, completedNode, nextTurnNode);

        // Grows the node array by doubling from 1: 1, 2, 4 entries and so on.
        int nodeHackingInProgressCountLength = this.nodeHackingInProgress != null ? this.nodeHackingInProgress.Length : 0;
        if (this.nodeHackingInProgressCount >= nodeHackingInProgressCountLength)
        {
            View.Log("[HackingOperationRenderer] Alloc node hacking");

            int newCapacity = Math.Max(1, nodeHackingInProgressCountLength * 2);
            Array.Resize(ref this.nodeHackingInProgress, newCapacity);
        }
        this.nodeHackingInProgress[this.nodeHackingInProgressCount] = nodeHackingOperationStep.GameNode.NodePosition;
        this.nodeHackingInProgressCount++;
    }

    /// <summary>
    /// Linear scan of the nodes recorded by the last refresh, comparing NodeIndex only.
    /// </summary>
    bool NodeHasHackingInProgress(NodePosition nodePosition)
    {
        int nodeHackingInProgressCountLength = this.nodeHackingInProgress != null ? this.nodeHackingInProgress.Length : 0;
        for (int i = 0; i < this.nodeHackingInProgressCount; i++)
        {
            if (this.nodeHackingInProgress[i].NodeIndex == nodePosition.NodeIndex)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Routes a line part to the straight or curved pool by its Curved flag; both pools take the
    /// same arguments.
    /// </summary>
    void AddLineToRender(GameEntityGUID hackingOperationGUID, GameEntityGUID tracedOperationGUID, int hackingOperationStep, bool hackingOperationHidden,
                         NodePosition startNodePosition, NodePosition endNodePosition, float startRatio, float endRatio, HackingLineType lineType, bool lastCompleted)
    {
        bool curved = (lineType & HackingLineType.Curved) != 0;
        if (curved)
        {
            this.renderElements.AddHackingCurvedLine(this.opacityAnimationDuration, hackingOperationGUID, tracedOperationGUID, hackingOperationStep, hackingOperationHidden,
                                                     startNodePosition, endNodePosition, startRatio, endRatio, lineType, lastCompleted);
        }
        else
        {
            this.renderElements.AddHackingLine(this.opacityAnimationDuration, hackingOperationGUID, tracedOperationGUID, hackingOperationStep, hackingOperationHidden,
                                               startNodePosition, endNodePosition, startRatio, endRatio, lineType, lastCompleted);
        }

    }

    #region Event handling

    /// <summary>
    /// Element evolution follows scan view. Entering scan view rebuilds the lines, because turn-end
    /// refreshes are skipped outside it.
    /// </summary>
    void ViewService_ScanViewSwitched(object sender, ScanViewSwitchedEventArgs e)
    {
        this.EvolveRenderElements = e.InScanViewMode;

        if (e.InScanViewMode)
        {
            this.RefreshLines();
        }
    }

    /// <summary>
    /// Refreshes at turn end only in scan view; ScanViewSwitched does the refresh when scan view is
    /// entered later.
    /// </summary>
    void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        if (e.GameClientStateType == typeof(GameClientState_Turn_Ended) && this.viewService.InScanViewMode)
        {
            this.RefreshLines();
        }
    }

    /// <summary>
    /// A null controller clears the empire, which makes RefreshLines fade everything out.
    /// </summary>
    void PlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs eventArgs)
    {
        if (eventArgs.ActivePlayerController != null)
        {
            this.playerEmpire = eventArgs.ActivePlayerController.Empire as Empire;
        }
        else
        {
            this.playerEmpire = null;
        }
        this.RefreshLines();
    }

    void HackingService_HackingOperationsCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        // only refresh the lines if the changes applies to the player
        var operation = e.Element as HackingOperation;
        // The changed element is asserted to be a HackingOperation before its EmpireIndex is read.
        View.AssertNotNull(operation);

        if (this.playerEmpire != null && operation.EmpireIndex == this.playerEmpire.Index)
        {
            this.RefreshLines();
        }
    }

    /// <summary>
    /// For a reroute, the operation arrives as the sender, not in the event args.
    /// </summary>
    void HackingService_HackingOperationRerouted(object sender, EventArgs e)
    {
        var operation = sender as HackingOperation;
        View.AssertNotNull(operation);

        // only refresh the lines if the changes applies to the player
        if (this.playerEmpire != null && operation.EmpireIndex == this.playerEmpire.Index)
        {
            this.RefreshLines();
        }
    }

    /// <summary>
    /// Viewers are filtered by their own EmpireIndex, in the same way as operations.
    /// </summary>
    void HackingService_HackingViewersCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        var viewer = e.Element as HackingViewer;
        View.AssertNotNull(viewer);

        // only refresh the lines if the changes applies to the player
        if (this.playerEmpire != null && viewer.EmpireIndex == this.playerEmpire.Index)
        {
            this.RefreshLines();
        }
    }

    #endregion

    #region Internal types

    /// <summary>
    /// Types of lines since we want to use different styles.
    /// </summary>
    [Flags]
    private enum HackingLineType
    {
        /// <summary>
        /// Default type of line, a hacking operation is being performed.
        /// </summary>
        Default = 0,

        /// <summary>
        /// A trace is performed on a hacking operation.
        /// </summary>
        Trace = 1,

        /// <summary>
        /// An enemy is performing a hacking operation.
        /// </summary>
        Enemy = 2,

        /// <summary>
        /// Several operations overlap on the same segment and are rendered with a special style.
        /// </summary>
        Multiple = 4,

        /// <summary>
        /// The progress still remaining on the step.
        /// </summary>
        Pending = 8,

        /// <summary>
        /// The progress expected at next turn.
        /// </summary>
        NextTurn = 16,

        /// <summary>
        /// Set when enemy and trace differ, that is for player traces and enemy operations. Lines
        /// with it go to the curved pool, and their material indices come from the curved renderer.
        /// </summary>
        Curved = 32,
    }


    /// <summary>
    /// Common lifecycle of pooled elements. The static array helpers use it as a generic
    /// constraint, so they call the struct methods on array slots in place rather than on boxed
    /// copies.
    /// </summary>
    private interface IRenderElement
    {
        GameEntityGUID GetHackingOperationGUID();
        bool IsShown();
        bool CanUse();

        void Evolve(float currentTime);
        void MarkAsPendingKill();
        void KillIfPendingKill(float animationDuration, float currentTime);
        void Kill(float animationDuration, float currentTime);
        void SetOpacity(float targetValue, float animationDuration);
        void SetVisibility(bool show, float animationDuration);
    }

    /// <summary>
    /// Extra queries that route segments and node progress flags need from line elements.
    /// </summary>
    private interface ILineRenderElement
    {
        HackingLineType GetLineType();
        GameEntityGUID GetTracedOperationGUID();
        void SetNodeHackInProgress(bool startNodeHackInProgress, bool endNodeHackInProgress);
        NodePosition GetStartNodePosition();
        NodePosition GetEndNodePosition();
    }

    /// <summary>
    /// Lifecycle: Init turns an Available slot into Shown or Hidden; Kill makes it Dying until its
    /// opacity reaches 0, and then it is Available again. SetVisibility is ignored on Dying and
    /// Available elements, and only Shown ones accept opacity changes.
    /// </summary>
    private enum RenderElementState
    {
        Shown,
        Hidden,
        Dying,
        Available,
    }

    /// <summary>
    /// State machine and opacity animation shared by every element kind.
    /// </summary>
    private struct RenderElementEvolver
    {
        /// <summary>
        /// Same layout as the preview fade: x start time, y start value, z end time, w target.
        /// Values are stored at half the requested opacity.
        /// </summary>
        public Vector4 OpacityAnimation;
        public RenderElementState RenderState;
        /// <summary>
        /// Set on every element at the start of RefreshLines and cleared by Init or Kill.
        /// </summary>
        public bool PendingKill;

        public static RenderElementEvolver DefaultValue
        {
            get
            {
                return new RenderElementEvolver
                    {
                        OpacityAnimation = Vector4.zero,
                        RenderState = RenderElementState.Available,
                        PendingKill = false,
                    };
            }
        }

        /// <summary>
        /// The state is set to Shown before SetVisibility, because SetVisibility does nothing on
        /// Dying or Available elements. For a hidden operation the element then goes to opacity 0
        /// and becomes Hidden.
        /// </summary>
        public void Init(bool show, float animationDuration)
        {
            this.PendingKill = false;
            this.RenderState = RenderElementState.Shown;
            this.SetVisibility(show, animationDuration);
        }

        /// <summary>
        /// Live elements, Shown or Hidden, may be updated in place by a matching new part. Dying
        /// ones cannot be reclaimed until their fade ends.
        /// </summary>
        public bool CanReuse()
        {
            return this.RenderState != RenderElementState.Dying && this.RenderState != RenderElementState.Available;
        }

        /// <summary>
        /// Only Available slots are free for a new element.
        /// </summary>
        public bool CanUse()
        {
            return this.RenderState == RenderElementState.Available;
        }

        public float GetOpacity(float currentTime)
        {
            return GetCurrentAnimationValue(this.OpacityAnimation, currentTime);
        }

        /// <summary>
        /// Frees a Dying element once its opacity reads exactly 0, which GetCurrentAnimationValue
        /// returns once the end time has passed.
        /// </summary>
        public void Evolve(float currentOpacity)
        {
            // Dying. We do not check the OpacityAnimation because the animation may have been tweened to 0
            if (this.RenderState == RenderElementState.Dying && currentOpacity == 0.0f)
            {
                this.MakeAvailable();
            }
        }

        /// <summary>
        /// When showing, the state becomes Shown before SetOpacity; when hiding, SetOpacity runs
        /// before the state becomes Hidden. Both orders are needed because SetOpacity only acts on
        /// Shown elements.
        /// </summary>
        public void SetVisibility(bool show, float animationDuration)
        {
            // Not available or dying
            if (this.RenderState != RenderElementState.Dying && this.RenderState != RenderElementState.Available)
            {
                if (show)
                {
                    this.RenderState = RenderElementState.Shown;
                    this.SetOpacity(1.0f, animationDuration);
                }
                else
                {
                    this.SetOpacity(0.0f, animationDuration);
                    this.RenderState = RenderElementState.Hidden;
                }
            }
        }

        /// <summary>
        /// Stores half the target, so 1 becomes 0.5 and alpha 127. Starting from the current value
        /// keeps fades continuous. Hidden, Dying and Available elements keep their animation
        /// unchanged.
        /// </summary>
        public void SetOpacity(float targetValue, float animationDuration)
        {
            if (this.RenderState == RenderElementState.Shown)
            {
                this.OpacityAnimation = SetAnimationTargetValue(this.OpacityAnimation, targetValue/2.0f, animationDuration);
            }
        }

        /// <summary>
        /// An element already at opacity 0 becomes Available at once; otherwise it fades to 0 as
        /// Dying, and Evolve frees it later. On a Hidden element the SetOpacity call has no effect,
        /// and its hide fade toward 0 simply continues.
        /// </summary>
        public void Kill(float animationDuration, float currentTime)
        {
            this.PendingKill = false;
            if (GetCurrentAnimationValue(this.OpacityAnimation, currentTime) == 0.0f)
            {
                this.RenderState = RenderElementState.Available;
            }
            else
            {
                this.SetOpacity(0.0f, animationDuration);
                this.RenderState = RenderElementState.Dying;
            }
        }

        public void MarkAsPendingKill()
        {
            this.PendingKill = true;
        }

        public void KillIfPendingKill(float animationDuration, float currentTime)
        {
            if (this.PendingKill)
            {
                this.Kill(animationDuration, currentTime);
            }
        }

        public bool IsShown()
        {
            return this.RenderState == RenderElementState.Shown;
        }

        /// <summary>
        /// Uses the target value, not the current one: the target w times 2 must exceed 0.99. An
        /// element fading in therefore counts as visible at once, and one fading out no longer
        /// does.
        /// </summary>
        public bool IsShownAndVisible()
        {
            float opacity = this.OpacityAnimation.w * MaxOpacity;
            return this.IsShown() && opacity > 0.99f;
        }

        /// <summary>
        /// Mathf.Lerp clamps its factor. With y 0, w 0.5, start 10 s and end 10.25 s, time 10.1 s
        /// is 0.4 of the way, giving 0.2.
        /// </summary>
        static float GetCurrentAnimationValue(Vector4 animation, float currentTime)
        {
            return (currentTime >= animation.z) ? animation.w : Mathf.Lerp(animation.y, animation.w, (currentTime - animation.x) / (animation.z - animation.x));
        }

        /// <summary>
        /// The new start time comes from Time.time, while reads use the time passed in.
        /// </summary>
        static Vector4 SetAnimationTargetValue(Vector4 animation, float targetValue, float animationDuration)
        {
            float currentTime = Time.time;

            animation.y = GetCurrentAnimationValue(animation, currentTime);
            animation.w = targetValue;
            animation.x = currentTime;
            animation.z = currentTime + animationDuration;

            return animation;
        }

        /// <summary>
        /// Zeroing the animation makes the value read 0 at any later time.
        /// </summary>
        void MakeAvailable()
        {
            this.RenderState = RenderElementState.Available;
            this.OpacityAnimation = Vector4.zero;
        }
    }

    // Container struct CAN be used when allocating elements

    private struct HackingCircle : IRenderElement
    {
        /// <summary>
        /// Circle primitive, created on the slot's first use and kept while the slot is reused;
        /// only Release gives it back.
        /// </summary>
        public CircleToRender CircleToRender;
        public GameEntityGUID HackingOperationGUID;
        public int HackingOperationStep;
        /// <summary>
        /// Node the gauge sits on. Lines compare their end nodes with it to flag node hacking in
        /// progress.
        /// </summary>
        public NodePosition Node;

        public RenderElementEvolver Evolver;

        public static HackingCircle DefaultValue
        {
            get
            {
                return new HackingCircle
                    {
                        CircleToRender = null,
                        HackingOperationGUID = GameEntityGUID.Zero,
                        HackingOperationStep = 0,
                        Node = NodePosition.Invalid,
                        Evolver = RenderElementEvolver.DefaultValue,
                    };
            }
        }

        /// <summary>
        /// Sets the identity, updates the primitive, then enters the Shown or Hidden state and
        /// writes the current alpha straight away through Evolve.
        /// </summary>
        public void Init(ICircleRendererService circleRendererService,
                         float animationDuration, GameEntityGUID hackingOperationGUID, int hackingOperationStep, bool hackingOperationHidden,
                         NodePosition nodePosition, Vector3 position, Vector3 lastLineStartPosition,
                         float completedRatio, float nextTurnRatio, int materialType, PrimitiveLayer.Index layerIndex)
        {
            this.HackingOperationGUID = hackingOperationGUID;
            this.HackingOperationStep = hackingOperationStep;
            this.Node = nodePosition;

            this.InitCircleToRender(circleRendererService, position, lastLineStartPosition, completedRatio, nextTurnRatio, materialType, layerIndex);

            this.Evolver.Init(!hackingOperationHidden, animationDuration);
            this.Evolve(Time.time);
        }

        /// <summary>
        /// Returns the primitive to the circle renderer when both exist, and resets the slot to its
        /// default state.
        /// </summary>
        public void Release(ICircleRendererService circleRenderer)
        {
            if (this.CircleToRender != null && circleRenderer != null)
            {
                circleRenderer.ReleaseCircle(this.CircleToRender);
            }
            this.CircleToRender = null;
            this.HackingOperationGUID = GameEntityGUID.Zero;
            this.Evolver = RenderElementEvolver.DefaultValue;
        }

        public GameEntityGUID GetHackingOperationGUID()
        {
            return this.HackingOperationGUID;
        }

        public bool CanUse()
        {
            return this.Evolver.CanUse();
        }

        public bool IsShown()
        {
            return this.Evolver.IsShown();
        }

        public bool IsShownAndVisible()
        {
            return this.Evolver.IsShownAndVisible();
        }

        /// <summary>
        /// A live circle of the same operation and step is updated in place instead of taking a new
        /// slot.
        /// </summary>
        public bool CanReuseCircle(GameEntityGUID hackingOperationGUID, int hackingOperationStep)
        {
            var canReuse = this.Evolver.CanReuse() &&
                           this.HackingOperationGUID == hackingOperationGUID &&
                           this.HackingOperationStep == hackingOperationStep;
            if (canReuse)
            {
                View.Log("[HackingOperationRenderer] Reuse circle");
            }
            return canReuse;
        }

        /// <summary>
        /// Writes the current opacity into the primitive's alpha byte, so a stored 0.5 gives 127,
        /// then lets the evolver free a Dying element whose fade has finished.
        /// </summary>
        public void Evolve(float currentTime)
        {
            float currentOpacity = this.Evolver.GetOpacity(currentTime);

            if (this.CircleToRender != null)
            {
                this.CircleToRender.Color.a = (byte)(255 * currentOpacity);
            }

            this.Evolver.Evolve(currentOpacity);
        }

        public void MarkAsPendingKill()
        {
            this.Evolver.MarkAsPendingKill();
        }

        public void KillIfPendingKill(float animationDuration, float currentTime)
        {
            this.Evolver.KillIfPendingKill(animationDuration, currentTime);
        }

        public void Kill(float animationDuration, float currentTime)
        {
            this.Evolver.Kill(animationDuration, currentTime);
        }

        public void SetOpacity(float targetValue, float animationDuration)
        {
            this.Evolver.SetOpacity(targetValue, animationDuration);
        }

        public void SetVisibility(bool show, float animationDuration)
        {
            this.Evolver.SetVisibility(show, animationDuration);
        }

        /// <summary>
        /// The circle's color carries data: r is the completed ratio, g the next-turn ratio, b the
        /// direction toward the last line start as a fraction of a turn, and alpha the opacity that
        /// Evolve writes.
        /// </summary>
        void InitCircleToRender(ICircleRendererService circleRendererService,
                                Vector3 position, Vector3 lastLineStartPosition,
                                float completedRatio, float nextTurnRatio, int materialType, PrimitiveLayer.Index layerIndex)
        {
            var axis = Vector3.right;
            var orthogonal = Vector3.forward;
            if (this.CircleToRender == null)
            {
                View.Log("[HackingOperationRenderer] Alloc Circle to render");
                this.CircleToRender = circleRendererService.CreateCircle(position, axis, orthogonal, 1.0f, 1.0f, Color.white, materialType, layerIndex);
            }

            var direction = lastLineStartPosition - position;
            // Atan2(x, z) divided by 2π and wrapped into 0..1. Direction +x gives 0.25, and -x
            // gives -0.25, wrapped to 0.75.
            var angleValue = Mathf.Atan2(direction.x, direction.z) / (2f * Mathf.PI);
            angleValue = angleValue < 0f ? angleValue + 1f : angleValue;

            this.CircleToRender.Position = position;
            this.CircleToRender.Radius = 1.0f;
            this.CircleToRender.Width = 1.0f;
            this.CircleToRender.Color = new Color(completedRatio, nextTurnRatio, angleValue, 1.0f);
            this.CircleToRender.Axis = axis;
            this.CircleToRender.OrthogonalAxis = orthogonal;
            this.CircleToRender.MaterialType = materialType;

            // Made visible once through the service; later fades change only the alpha.
            if (!this.CircleToRender.Visible)
            {
                circleRendererService.ShowCircle(this.CircleToRender);
            }
        }
    }

    // Container struct CAN be used when allocating elements

    private struct HackingCurvedLine : IRenderElement, ILineRenderElement
    {
        public CurvedLineToRender CurvedLineToRender;
        public float EndRatio;
        public GameEntityGUID HackingOperationGUID;
        /// <summary>
        /// GUID of the operation this trace follows, so highlighting or hiding that operation also
        /// reaches its traces.
        /// </summary>
        public GameEntityGUID TracedOperationGUID;
        public int HackingOperationStep;
        public NodePosition StartNodePosition;
        public NodePosition EndNodePosition;
        /// <summary>
        /// Part of the reuse key, together with the GUID, the step and both nodes.
        /// </summary>
        public HackingLineType LineType;

        public RenderElementEvolver Evolver;

        public static HackingCurvedLine DefaultValue
        {
            get
            {
                return new HackingCurvedLine
                    {
                        CurvedLineToRender = null,
                        EndRatio = 0f,
                        HackingOperationGUID = GameEntityGUID.Zero,
                        TracedOperationGUID = GameEntityGUID.Zero,
                        HackingOperationStep = 0,
                        StartNodePosition = NodePosition.Invalid,
                        EndNodePosition = NodePosition.Invalid,
                        LineType = HackingLineType.Default,

                        Evolver = RenderElementEvolver.DefaultValue,
                    };
            }
        }

        public GameEntityGUID GetHackingOperationGUID()
        {
            return this.HackingOperationGUID;
        }

        public GameEntityGUID GetTracedOperationGUID()
        {
            return this.TracedOperationGUID;
        }

        public NodePosition GetStartNodePosition()
        {
            return this.StartNodePosition;
        }

        public NodePosition GetEndNodePosition()
        {
            return this.EndNodePosition;
        }

        public HackingLineType GetLineType()
        {
            return this.LineType;
        }

        public bool IsShown()
        {
            return this.Evolver.IsShown();
        }

        /// <summary>
        /// Reuse key: live state, operation GUID, step, line type and the exact start and end
        /// nodes. The traced GUID is not compared.
        /// </summary>
        public bool CanReuseLine(GameEntityGUID hackingOperationGUID, int hackingOperationStep, HackingLineType lineType, NodePosition startNodePosition, NodePosition endNodePosition)
        {
            var canReuse = this.Evolver.CanReuse() &&
                           this.HackingOperationGUID == hackingOperationGUID &&
                           this.HackingOperationStep == hackingOperationStep &&
                           this.LineType == lineType &&
                           this.StartNodePosition == startNodePosition &&
                           this.EndNodePosition == endNodePosition;
            if (canReuse)
            {
                View.Log("[HackingOperationRenderer] Reuse line (type : {0})", lineType);
            }
            return canReuse;
        }

        public bool CanUse()
        {
            return this.Evolver.CanUse();
        }

        /// <summary>
        /// Same flow as HackingLine.Init, but with the curved primitive.
        /// </summary>
        public void Init(ICurvedLineRendererService curvedLineRendererService, float animationDuration,
                         GameEntityGUID hackingOperationGUID, GameEntityGUID tracedOperationGUID, int hackingOperationStep, bool hackingOperationHidden,
                         NodePosition startNodePosition, NodePosition endNodePosition, HackingLineType lineType,
                         Vector3 startPosition, Vector3 endPosition, float startRatio, float endRatio, bool lastCompleted, int materialType)
        {
            this.EndRatio = endRatio;
            this.HackingOperationGUID = hackingOperationGUID;
            this.TracedOperationGUID = tracedOperationGUID;
            this.HackingOperationStep = hackingOperationStep;
            this.StartNodePosition = startNodePosition;
            this.EndNodePosition = endNodePosition;
            this.LineType = lineType;

            this.InitCurvedLineToRender(curvedLineRendererService, startPosition, endPosition, startRatio, endRatio, materialType);

            this.Evolver.Init(!hackingOperationHidden, animationDuration);
            this.Evolve(Time.time);
        }

        public void Release(ICurvedLineRendererService curvedLineRendererService)
        {
            if (this.CurvedLineToRender != null && curvedLineRendererService != null)
            {
                curvedLineRendererService.ReleaseLine(this.CurvedLineToRender);
            }
            this.CurvedLineToRender = null;
            this.HackingOperationGUID = GameEntityGUID.Zero;
            this.LineType = HackingLineType.Default;
            this.Evolver = RenderElementEvolver.DefaultValue;
        }

        /// <summary>
        /// The alpha of Color0 carries the opacity, while Color1 keeps the ratios and flags.
        /// </summary>
        public void Evolve(float currentTime)
        {
            float currentOpacity = this.Evolver.GetOpacity(currentTime);

            if (this.CurvedLineToRender != null)
            {
                this.CurvedLineToRender.Color0.a = (byte)(255 * currentOpacity);
            }

            this.Evolver.Evolve(currentOpacity);
        }

        /// <summary>
        /// Node flags are bits of Color1.b: 1 for the start node and 2 for the end node, next to
        /// bit 4 from Init. They are only ORed in here, and InitCurvedLineToRender clears the
        /// channel. Nothing changes unless the line's target opacity is visible.
        /// </summary>
        public void SetNodeHackInProgress(bool startNodeHackInProgress, bool endNodeHackInProgress)
        {
            if (this.CurvedLineToRender != null && this.Evolver.IsShownAndVisible())
            {
                this.CurvedLineToRender.Color1.b |= (byte)(startNodeHackInProgress ? 1 : 0);
                this.CurvedLineToRender.Color1.b |= (byte)(endNodeHackInProgress ? 2 : 0);
            }
        }

        public void Kill(float animationDuration, float currentTime)
        {
            this.Evolver.Kill(animationDuration, currentTime);
        }

        public void MarkAsPendingKill()
        {
            this.Evolver.MarkAsPendingKill();
        }

        public void KillIfPendingKill(float animationDuration, float currentTime)
        {
            this.Evolver.KillIfPendingKill(animationDuration, currentTime);
        }

        public void SetVisibility(bool show, float animationDuration)
        {
            this.Evolver.SetVisibility(show, animationDuration);
        }

        public void SetOpacity(float targetValue, float animationDuration)
        {
            this.Evolver.SetOpacity(targetValue, animationDuration);
        }

        /// <summary>
        /// The handles equal the endpoints. Ratios are stored as bytes, so 0.3 becomes 76 after
        /// truncation. Color1.b is cleared, then gets 4 for steps 0, 1, 4, 5 and so on, and 0 for
        /// steps 2, 3, 6, 7.
        /// </summary>
        void InitCurvedLineToRender(ICurvedLineRendererService curvedLineRenderer, Vector3 startPosition, Vector3 endPosition, float startRatio, float endRatio, int materialType)
        {
            if (this.CurvedLineToRender == null)
            {
                View.Log("[HackingOperationRenderer] Alloc Curved Line to render");
                this.CurvedLineToRender = curvedLineRenderer.CreateLine(Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero,
                                                                        1f, Color.white, Color.white, materialType);
            }

            this.CurvedLineToRender.Position0 = startPosition;
            this.CurvedLineToRender.Handle0 = startPosition;
            this.CurvedLineToRender.Position1 = endPosition;
            this.CurvedLineToRender.Handle1 = endPosition;
            this.CurvedLineToRender.Width = 1f;
            // Color0 is reset to white here, and Evolve then writes the opacity into its alpha.
            this.CurvedLineToRender.Color0 = Color.white;
            this.CurvedLineToRender.Color1.r = (byte)(255 * startRatio);
            this.CurvedLineToRender.Color1.g = (byte)(255 * endRatio);
            this.CurvedLineToRender.Color1.b = (byte)0;
            this.CurvedLineToRender.Color1.b |= (byte)(this.HackingOperationStep % 4 < 2 ? 4 : 0);
            this.CurvedLineToRender.MaterialType = materialType;
            if (!this.CurvedLineToRender.Visible)
            {
                curvedLineRenderer.ShowLine(this.CurvedLineToRender);
            }
        }
    }

    // Container struct CAN be used when allocating elements

    private struct HackingLine : IRenderElement, ILineRenderElement
    {
        /// <summary>
        /// Straight-line counterpart of HackingCurvedLine. Its primitive is the one hover picking
        /// tests.
        /// </summary>
        public LineToRender LineToRender;
        public float EndRatio;
        public GameEntityGUID HackingOperationGUID;
        public GameEntityGUID TracedOperationGUID;
        public int HackingOperationStep;
        public NodePosition StartNodePosition;
        public NodePosition EndNodePosition;
        public HackingLineType LineType;

        public RenderElementEvolver Evolver;

        public static HackingLine DefaultValue
        {
            get
            {
                return new HackingLine
                    {
                        LineToRender = null,
                        EndRatio = 0f,
                        HackingOperationGUID = GameEntityGUID.Zero,
                        TracedOperationGUID = GameEntityGUID.Zero,
                        HackingOperationStep = 0,
                        StartNodePosition = NodePosition.Invalid,
                        EndNodePosition = NodePosition.Invalid,
                        LineType = HackingLineType.Default,

                        Evolver = RenderElementEvolver.DefaultValue,
                    };
            }
        }

        public GameEntityGUID GetHackingOperationGUID()
        {
            return this.HackingOperationGUID;
        }

        public GameEntityGUID GetTracedOperationGUID()
        {
            return this.TracedOperationGUID;
        }

        public NodePosition GetStartNodePosition()
        {
            return this.StartNodePosition;
        }

        public NodePosition GetEndNodePosition()
        {
            return this.EndNodePosition;
        }

        public HackingLineType GetLineType()
        {
            return this.LineType;
        }

        public bool IsShown()
        {
            return this.Evolver.IsShown();
        }

        public bool IsShownAndVisible()
        {
            return this.Evolver.IsShownAndVisible();
        }

        public bool CanReuseLine(GameEntityGUID hackingOperationGUID, int hackingOperationStep, HackingLineType lineType, NodePosition startNodePosition, NodePosition endNodePosition)
        {
            var canReuse = this.Evolver.CanReuse() &&
                           this.HackingOperationGUID == hackingOperationGUID &&
                           this.HackingOperationStep == hackingOperationStep &&
                           this.LineType == lineType &&
                           this.StartNodePosition == startNodePosition &&
                           this.EndNodePosition == endNodePosition;
            if (canReuse)
            {
                View.Log("[HackingOperationRenderer] Reuse line (type : {0})", lineType);
            }
            return canReuse;
        }

        public bool CanUse()
        {
            return this.Evolver.CanUse();
        }

        public void Init(ILineRendererService lineRendererService, float animationDuration,
                         GameEntityGUID hackingOperationGUID, GameEntityGUID tracedOperationGUID, int hackingOperationStep, bool hackingOperationHidden,
                         NodePosition startNodePosition, NodePosition endNodePosition, HackingLineType lineType,
                         Vector3 startPosition, Vector3 endPosition, float startRatio, float endRatio, bool lastCompleted, int materialType)
        {
            this.EndRatio = endRatio;
            this.HackingOperationGUID = hackingOperationGUID;
            this.TracedOperationGUID = tracedOperationGUID;
            this.HackingOperationStep = hackingOperationStep;
            this.StartNodePosition = startNodePosition;
            this.EndNodePosition = endNodePosition;
            this.LineType = lineType;

            this.InitLineToRender(lineRendererService, startPosition, endPosition, startRatio, endRatio, lastCompleted, materialType);

            this.Evolver.Init(!hackingOperationHidden, animationDuration);
            this.Evolve(Time.time);
        }

        public void Release(ILineRendererService lineRendererService)
        {
            if (this.LineToRender != null && lineRendererService != null)
            {
                lineRendererService.ReleaseLine(this.LineToRender);
            }
            this.LineToRender = null;
            this.HackingOperationGUID = GameEntityGUID.Zero;
            this.LineType = HackingLineType.Default;
            this.Evolver = RenderElementEvolver.DefaultValue;
        }

        public void Kill(float animationDuration, float currentTime)
        {
            this.Evolver.Kill(animationDuration, currentTime);
        }

        public void MarkAsPendingKill()
        {
            this.Evolver.MarkAsPendingKill();
        }

        public void KillIfPendingKill(float animationDuration, float currentTime)
        {
            this.Evolver.KillIfPendingKill(animationDuration, currentTime);
        }

        public void SetVisibility(bool show, float animationDuration)
        {
            this.Evolver.SetVisibility(show, animationDuration);
        }

        public void SetOpacity(float targetValue, float animationDuration)
        {
            this.Evolver.SetOpacity(targetValue, animationDuration);
        }

        public void Evolve(float currentTime)
        {
            float currentOpacity = this.Evolver.GetOpacity(currentTime);

            if (this.LineToRender != null)
            {
                this.LineToRender.Color0.a = (byte)(255 * currentOpacity);
            }

            this.Evolver.Evolve(currentOpacity);
        }

        /// <summary>
        /// Node flags go into Data.z and Data.w as 0 or 1, for the start and end node. Only lines
        /// whose target opacity is visible are updated.
        /// </summary>
        public void SetNodeHackInProgress(bool startNodeHackInProgress, bool endNodeHackInProgress)
        {
            if (this.LineToRender != null && this.Evolver.IsShownAndVisible())
            {
                this.LineToRender.Data.z = (startNodeHackInProgress ? 1 : 0);
                this.LineToRender.Data.w = (endNodeHackInProgress ? 1 : 0);
            }
        }

        /// <summary>
        /// Data packs the part: x is the start ratio, y the end ratio, and z and w are node flags
        /// cleared until SetNodeHasHackingInProgress. Color1.r is 255 for the completed part of the
        /// current step pair and 0 otherwise.
        /// </summary>
        void InitLineToRender(ILineRendererService lineRendererService, Vector3 startPosition, Vector3 endPosition, float startRatio, float endRatio, bool lastCompleted, int materialType)
        {
            if (this.LineToRender == null)
            {
                View.Log("[HackingOperationRenderer] Alloc Line to render");
                this.LineToRender = lineRendererService.CreateLine(Vector3.zero, Vector3.zero, 1f, Color.white, Color.white, materialType);
            }

            this.LineToRender.Position0 = startPosition;
            this.LineToRender.Position1 = endPosition;
            this.LineToRender.Width = 1f;
            this.LineToRender.Color0 = Color.white;
            this.LineToRender.Color1 = Color.white;
            this.LineToRender.Color1.r = (byte)(255 * (lastCompleted ? 1 : 0));
            this.LineToRender.Data.x = startRatio;
            this.LineToRender.Data.y = endRatio;
            this.LineToRender.Data.z = 0.0f;
            this.LineToRender.Data.w = 0.0f;
            this.LineToRender.MaterialType = materialType;

            if (!this.LineToRender.Visible)
            {
                lineRendererService.ShowLine(this.LineToRender);
            }
        }
    }

    /// <summary>
    /// Element pools by kind, plus route segments that group line indices by directed node pair.
    /// Pools only grow, by doubling, and route segments address slots by index, so entries are
    /// never removed or reordered.
    /// </summary>
    private struct RenderElements
    {
        public HackingLine[] HackingLines;
        public HackingCurvedLine[] HackingCurvedLines;
        public HackingCircle[] HackingCircles;
        /// <summary>
        /// Only the first HackingRouteSegmentsCountLine entries are in use; later entries keep
        /// their index arrays for reuse.
        /// </summary>
        public HackingRouteSegment<HackingLine>[] HackingRouteSegmentsLine;
        public int HackingRouteSegmentsCountLine;
        public HackingRouteSegment<HackingCurvedLine>[] HackingRouteSegmentsCurvedLine;
        public int HackingRouteSegmentsCountCurvedLine;

        IPositioningService positioningService;
        ILineRendererService lineRendererService;
        ICurvedLineRendererService curvedLineRendererService;
        ICircleRendererService circleRendererService;

        int completedHackingOperationMaterialIndex;
        int pendingHackingOperationMaterialIndex;
        int incomingHackingOperationMaterialIndex;
        int multipleHackingOperationMaterialIndex;

        int completedTraceMaterialIndex;
        int multipleTraceMaterialIndex;
        int enemyCompletedHackingOperationMaterialIndex;
        int multipleEnemyCompletedHackingOperationMaterialIndex;

        int enemyCompletedTraceMaterialIndex;
        int multipleEnemyCompletedTraceMaterialIndex;

        int gaugeMaterialIndex;
        PrimitiveLayer.Index gaugeLayerIndex;

        /// <summary>
        /// Last GUID passed to SetOperationHighlight, or Zero for none. It is used to skip repeated
        /// calls.
        /// </summary>
        GameEntityGUID highlightedHoveredOperation;

        public static RenderElements DefaultValue
        {
            get
            {
                return new RenderElements
                    {
                        HackingLines = null,
                        HackingCurvedLines = null,
                        HackingCircles = null,

                        HackingRouteSegmentsLine = null,
                        HackingRouteSegmentsCountLine = 0,
                        HackingRouteSegmentsCurvedLine = null,

                        positioningService = null,
                        lineRendererService = null,
                        curvedLineRendererService = null,
                        circleRendererService = null,

                        HackingRouteSegmentsCountCurvedLine = 0,
                        completedHackingOperationMaterialIndex = -1,
                        pendingHackingOperationMaterialIndex = -1,
                        incomingHackingOperationMaterialIndex = -1,
                        multipleHackingOperationMaterialIndex = -1,
                        completedTraceMaterialIndex = -1,
                        multipleTraceMaterialIndex = -1,
                        enemyCompletedHackingOperationMaterialIndex = -1,
                        multipleEnemyCompletedHackingOperationMaterialIndex = -1,
                        enemyCompletedTraceMaterialIndex = -1,
                        multipleEnemyCompletedTraceMaterialIndex = -1,
                        gaugeMaterialIndex = -1,
                        gaugeLayerIndex = PrimitiveLayer.Index.Default,
                        highlightedHoveredOperation = GameEntityGUID.Zero,
                    };
            }
        }

        /// <summary>
        /// Each material index comes from the renderer that draws that kind: straight-line
        /// materials from the line renderer, player trace and enemy operation materials from the
        /// curved renderer, and the gauge material is added to the circle renderer. Each lookup is
        /// asserted not to be -1.
        /// </summary>
        public void Init(int capacity,
                         IPositioningService positioningService, ILineRendererService lineRendererService,
                         ICurvedLineRendererService curvedLineRendererService, ICircleRendererService circleRendererService,
                         Material completedHackingOperationMaterial,
                         Material pendingHackingOperationMaterial, Material incomingHackingOperationMaterial, Material multipleHackingOperationMaterial,
                         Material enemyCompletedTraceMaterial, Material multipleEnemyCompletedTraceMaterial,
                         Material enemyCompletedHackingOperationMaterial, Material multipleEnemyCompletedHackingOperationMaterial,
                         Material completedTraceMaterial, Material multipleTraceMaterial,
                         Material gaugeMaterial, PrimitiveLayer.Index gaugeLayerIndex)
        {
            this.HackingLines = new HackingLine[capacity];
            for (int i = 0; i < capacity; i++)
            {
                this.HackingLines[i] = HackingLine.DefaultValue;
            }

            this.HackingCurvedLines = new HackingCurvedLine[capacity];
            for (int i = 0; i < capacity; i++)
            {
                this.HackingCurvedLines[i] = HackingCurvedLine.DefaultValue;
            }

            this.HackingCircles = new HackingCircle[capacity];
            for (int i = 0; i < capacity; i++)
            {
                this.HackingCircles[i] = HackingCircle.DefaultValue;
            }

            this.positioningService = positioningService;
            this.lineRendererService = lineRendererService;
            this.curvedLineRendererService = curvedLineRendererService;
            this.circleRendererService = circleRendererService;

            this.completedHackingOperationMaterialIndex = this.lineRendererService.GetMaterialIndex(completedHackingOperationMaterial);
            this.pendingHackingOperationMaterialIndex = this.lineRendererService.GetMaterialIndex(pendingHackingOperationMaterial);
            this.incomingHackingOperationMaterialIndex = this.lineRendererService.GetMaterialIndex(incomingHackingOperationMaterial);
            this.multipleHackingOperationMaterialIndex = this.lineRendererService.GetMaterialIndex(multipleHackingOperationMaterial);
            this.enemyCompletedTraceMaterialIndex = this.lineRendererService.GetMaterialIndex(enemyCompletedTraceMaterial);
            this.multipleEnemyCompletedTraceMaterialIndex = this.lineRendererService.GetMaterialIndex(multipleEnemyCompletedTraceMaterial);
            View.Assert(this.completedHackingOperationMaterialIndex != -1, "completedHackingOperationMaterial is not set in the ILineRendererService.");
            View.Assert(this.pendingHackingOperationMaterialIndex != -1, "pendingHackingOperationMaterial is not set in the ILineRendererService.");
            View.Assert(this.incomingHackingOperationMaterialIndex != -1, "incomingHackingOperationMaterial is not set in the ILineRendererService.");
            View.Assert(this.multipleHackingOperationMaterialIndex != -1, "multipleHackingOperationMaterial is not set in the ILineRendererService.");
            View.Assert(this.enemyCompletedTraceMaterialIndex != -1, "enemyCompletedTraceMaterial is not set in the ILineRendererService.");
            View.Assert(this.multipleEnemyCompletedTraceMaterialIndex != -1, "multipleEnemyCompletedTraceMaterial is not set in the ILineRendererService.");

            this.enemyCompletedHackingOperationMaterialIndex = this.curvedLineRendererService.GetMaterialIndex(enemyCompletedHackingOperationMaterial);
            this.multipleEnemyCompletedHackingOperationMaterialIndex = this.curvedLineRendererService.GetMaterialIndex(multipleEnemyCompletedHackingOperationMaterial);
            this.completedTraceMaterialIndex = this.curvedLineRendererService.GetMaterialIndex(completedTraceMaterial);
            this.multipleTraceMaterialIndex = this.curvedLineRendererService.GetMaterialIndex(multipleTraceMaterial);
            View.Assert(this.completedTraceMaterialIndex != -1, "completedTraceMaterial is not set in the ICurvedLineRendererService.");
            View.Assert(this.multipleTraceMaterialIndex != -1, "multipleTraceMaterial is not set in the ICurvedLineRendererService.");
            View.Assert(this.enemyCompletedHackingOperationMaterialIndex != -1, "enemyCompletedHackingOperationMaterial is not set in the ICurvedLineRendererService.");
            View.Assert(this.multipleEnemyCompletedHackingOperationMaterialIndex != -1, "multipleEnemyCompletedHackingOperationMaterial is not set in the ICurvedLineRendererService.");

            this.gaugeMaterialIndex = this.circleRendererService.GetOrAddMaterialType(gaugeMaterial);
            View.Assert(this.gaugeMaterialIndex != -1, "gaugeMaterial is not set in the ICircleRendererService.");
            this.gaugeLayerIndex = gaugeLayerIndex;
        }

        /// <summary>
        /// Returns every primitive, then clears the segments, services and indices. It has to run
        /// while the services are still set.
        /// </summary>
        public void Release()
        {
            int hackingLinesLength = this.HackingLines != null ? this.HackingLines.Length : 0;
            for (int i = 0; i < hackingLinesLength; i++)
            {
                this.HackingLines[i].Release(this.lineRendererService);
            }

            int hackingCurvedLinesLength = this.HackingCurvedLines != null ? this.HackingCurvedLines.Length : 0;
            for (int i = 0; i < hackingCurvedLinesLength; i++)
            {
                this.HackingCurvedLines[i].Release(this.curvedLineRendererService);
            }

            int hackingCirclesLength = this.HackingCircles != null ? this.HackingCircles.Length : 0;
            for (int i = 0; i < hackingCirclesLength; i++)
            {
                this.HackingCircles[i].Release(this.circleRendererService);
            }

            this.HackingRouteSegmentsLine = null;
            this.HackingRouteSegmentsCountLine = 0;
            this.HackingRouteSegmentsCurvedLine = null;
            this.HackingRouteSegmentsCountCurvedLine = 0;
            this.positioningService = null;
            this.lineRendererService = null;
            this.curvedLineRendererService = null;
            this.circleRendererService = null;
            this.completedHackingOperationMaterialIndex = -1;
            this.pendingHackingOperationMaterialIndex = -1;
            this.incomingHackingOperationMaterialIndex = -1;
            this.multipleHackingOperationMaterialIndex = -1;
            this.enemyCompletedTraceMaterialIndex = -1;
            this.multipleEnemyCompletedTraceMaterialIndex = -1;
            this.enemyCompletedHackingOperationMaterialIndex = -1;
            this.multipleEnemyCompletedHackingOperationMaterialIndex = -1;
            this.completedTraceMaterialIndex = -1;
            this.multipleTraceMaterialIndex = -1;
            this.gaugeMaterialIndex = -1;
            this.highlightedHoveredOperation = GameEntityGUID.Zero;
        }

        /// <summary>
        /// Repeated calls with the same GUID return at once. This matters because Evolve calls it
        /// every frame, and each SetOpacity restarts the fade timing. With a GUID, matching lines
        /// get highlightedOpacity and the rest 0; with Zero, each segment restores its
        /// superposition opacities.
        /// </summary>
        public void SetOperationHighlight(GameEntityGUID operationGUID, float animationDuration, float highlightedOpacity)
        {
            if (this.highlightedHoveredOperation == operationGUID)
            {
                return;
            }
            this.highlightedHoveredOperation = operationGUID;

            HackingRouteSegmentsSetOperationHighlight(ref this.HackingRouteSegmentsLine, this.HackingRouteSegmentsCountLine, this.HackingLines, operationGUID, animationDuration, highlightedOpacity);
            HackingRouteSegmentsSetOperationHighlight(ref this.HackingRouteSegmentsCurvedLine, this.HackingRouteSegmentsCountCurvedLine, this.HackingCurvedLines, operationGUID, animationDuration, highlightedOpacity);

            // Circles use 1 and 0, not highlightedOpacity. With a GUID, that operation's circles
            // go to 1 and the others to 0. With Zero, circles carrying an operation GUID go to 1
            // and unused slots, whose GUID is Zero, go to 0.
            float hackingCirclesIsHighlighted = (operationGUID != GameEntityGUID.Zero) ? 1.0f : 0.0f;
            int hackingCirclesLength = this.HackingCircles != null ? this.HackingCircles.Length : 0;
            for (int i = 0; i < hackingCirclesLength; i++)
            {
                float hackingCirclesTargetValue = (this.HackingCircles[i].GetHackingOperationGUID() == operationGUID) ? hackingCirclesIsHighlighted : 1 - hackingCirclesIsHighlighted;
                this.HackingCircles[i].SetOpacity(hackingCirclesTargetValue, animationDuration);
            }
            // Line flags depend on which circles are shown, so they are recomputed after the
            // circle targets change.
            this.SetNodeHasHackingInProgress();
        }

        public void SetOperationVisibility(GameEntityGUID operationGUID, bool show, float animationDuration)
        {
            HackingRouteSegmentsSetOperationVisibility(ref this.HackingRouteSegmentsLine, this.HackingRouteSegmentsCountLine, this.HackingLines, operationGUID, show, animationDuration);
            HackingRouteSegmentsSetOperationVisibility(ref this.HackingRouteSegmentsCurvedLine, this.HackingRouteSegmentsCountCurvedLine, this.HackingCurvedLines, operationGUID, show, animationDuration);

            int hackingCirclesLength = this.HackingCircles != null ? this.HackingCircles.Length : 0;
            for (int i = 0; i < hackingCirclesLength; i++)
            {
                if (this.HackingCircles[i].GetHackingOperationGUID() == operationGUID)
                {
                    this.HackingCircles[i].SetVisibility(show, animationDuration);
                }
            }
            this.SetNodeHasHackingInProgress();
        }

        /// <summary>
        /// For each straight segment, adds an overlay line of type Multiple, with GUID Zero and
        /// step 0, where two different own operations or two enemy traces overlap. It then sets
        /// opacities so overlays and individual lines exclude each other. Hidden lines count here,
        /// so an overlay exists even if one operation is hidden;
        /// DisplayAllOperationsWithSuperpositions then ignores hidden lines.
        /// </summary>
        public void AddSuperpositionLines(float animationDuration)
        {
            GameEntityGUID operationGUID = GameEntityGUID.Zero;
            for (int routeSegmentIndex = 0; routeSegmentIndex < this.HackingRouteSegmentsCountLine; ++routeSegmentIndex)
            {
                float segmentMultipleOperationsRatio;
                float segmentMultipleTracesRatio;
                float segmentMultipleEnemyOperationsRatio;
                float segmentMultipleEnemyTracesRatio;

                this.HackingRouteSegmentsLine[routeSegmentIndex].GetLineSuperpositionData(this.HackingLines, false,
                                                                                          out segmentMultipleOperationsRatio, out segmentMultipleTracesRatio,
                                                                                          out segmentMultipleEnemyOperationsRatio, out segmentMultipleEnemyTracesRatio);

                NodePosition startNodePosition = this.HackingRouteSegmentsLine[routeSegmentIndex].StartNodePosition;
                NodePosition endNodePosition = this.HackingRouteSegmentsLine[routeSegmentIndex].EndNodePosition;
                if (segmentMultipleOperationsRatio > 0.0f)
                {
                    // The overlay's index is appended to this same segment, since its node pair
                    // matches.
                    this.AddHackingLine(animationDuration, operationGUID, operationGUID, 0, false, startNodePosition, endNodePosition,
                                        0.0f, segmentMultipleOperationsRatio, HackingLineType.Multiple, false);
                }
                if (segmentMultipleEnemyTracesRatio > 0.0f)
                {
                    this.AddHackingLine(animationDuration, operationGUID, operationGUID, 0, false, startNodePosition, endNodePosition,
                                        0.0f, segmentMultipleEnemyTracesRatio,
                                        HackingLineType.Trace | HackingLineType.Enemy | HackingLineType.Multiple, false);
                }
                if (segmentMultipleTracesRatio > 0.0f)
                {
                    View.LogError("Player trace should be rendererd as curved lines : we should not find a superposition of traces in straight lines !");
                }
                if (segmentMultipleEnemyOperationsRatio > 0.0f)
                {
                    View.LogError("Enemy operation should be rendererd as curved lines : we should not find a superposition of enemy operations in straight lines !");
                }

                this.HackingRouteSegmentsLine[routeSegmentIndex].DisplayAllOperationsWithSuperpositions(this.HackingLines, animationDuration);
            }
        }

        /// <summary>
        /// Curved counterpart: overlays for player traces and enemy operations, the two curved
        /// categories.
        /// </summary>
        public void AddSuperpositionCurvedLines(float animationDuration)
        {
            GameEntityGUID operationGUID = GameEntityGUID.Zero;
            for (int routeSegmentIndex = 0; routeSegmentIndex < this.HackingRouteSegmentsCountCurvedLine; ++routeSegmentIndex)
            {
                float segmentMultipleOperationsRatio;
                float segmentMultipleTracesRatio;
                float segmentMultipleEnemyOperationsRatio;
                float segmentMultipleEnemyTracesRatio;

                this.HackingRouteSegmentsCurvedLine[routeSegmentIndex].GetLineSuperpositionData(this.HackingCurvedLines, false,
                                                                                                out segmentMultipleOperationsRatio, out segmentMultipleTracesRatio,
                                                                                                out segmentMultipleEnemyOperationsRatio, out segmentMultipleEnemyTracesRatio);

                NodePosition startNodePosition = this.HackingRouteSegmentsCurvedLine[routeSegmentIndex].StartNodePosition;
                NodePosition endNodePosition = this.HackingRouteSegmentsCurvedLine[routeSegmentIndex].EndNodePosition;
                if (segmentMultipleTracesRatio > 0.0f)
                {
                    this.AddHackingCurvedLine(animationDuration, operationGUID, operationGUID, 0, false, startNodePosition, endNodePosition,
                                              0.0f, segmentMultipleTracesRatio,
                                              HackingLineType.Trace | HackingLineType.Multiple | HackingLineType.Curved, false);
                }
                if (segmentMultipleEnemyOperationsRatio > 0.0f)
                {
                    this.AddHackingCurvedLine(animationDuration, operationGUID, operationGUID, 0, false, startNodePosition, endNodePosition,
                                              0.0f, segmentMultipleEnemyOperationsRatio,
                                              HackingLineType.Enemy | HackingLineType.Multiple | HackingLineType.Curved, false);
                }
                if (segmentMultipleOperationsRatio > 0.0f)
                {
                    View.LogError("Player operations should be rendererd as straight lines : we should not find a superposition of player operations in curved lines !");
                }
                if (segmentMultipleEnemyTracesRatio > 0.0f)
                {
                    View.LogError("Enemy traces should be rendererd as straight lines : we should not find a superposition of enemy traces in curved lines !");
                }

                this.HackingRouteSegmentsCurvedLine[routeSegmentIndex].DisplayAllOperationsWithSuperpositions(this.HackingCurvedLines, animationDuration);
            }
        }

        /// <summary>
        /// Keeps the arrays allocated and resets only the counts.
        /// </summary>
        public void ClearHackingRouteSegments()
        {
            HackingRouteSegmentsClear(ref this.HackingRouteSegmentsLine, ref this.HackingRouteSegmentsCountLine);
            HackingRouteSegmentsClear(ref this.HackingRouteSegmentsCurvedLine, ref this.HackingRouteSegmentsCountCurvedLine);
        }

        /// <summary>
        /// Per frame: hover pick, highlight, then opacity evolution of all three pools.
        /// </summary>
        public void Evolve(Camera camera, Vector2 mousePosition, float pickRadiusInPixel, float animationDuration, float highlightedOpacity, float currentTime)
        {
            GameEntityGUID hoveredHackingOperation = this.GetHoveredHackingOperation(camera, mousePosition, pickRadiusInPixel);

            this.SetOperationHighlight(hoveredHackingOperation, animationDuration, highlightedOpacity);

            RenderElementsArrayEvolve(ref this.HackingLines, currentTime);
            RenderElementsArrayEvolve(ref this.HackingCurvedLines, currentTime);
            RenderElementsArrayEvolve(ref this.HackingCircles, currentTime);
        }

        public void MarkElementsAsPendingKill()
        {
            RenderElementsArrayMarkAsPendingKill(ref this.HackingLines);
            RenderElementsArrayMarkAsPendingKill(ref this.HackingCurvedLines);
            RenderElementsArrayMarkAsPendingKill(ref this.HackingCircles);
        }

        public void KillElementsMarkedAsPendingKill(float animationDuration, float currentTime)
        {
            RenderElementsArrayKillIfPendingKill(ref this.HackingLines, animationDuration, currentTime);
            RenderElementsArrayKillIfPendingKill(ref this.HackingCurvedLines, animationDuration, currentTime);
            RenderElementsArrayKillIfPendingKill(ref this.HackingCircles, animationDuration, currentTime);
        }

        /// <summary>
        /// Used when there is no player empire; elements fade out instead of vanishing at once.
        /// </summary>
        public void KillAllElements(float animationDuration, float currentTime)
        {
            RenderElementsArrayKill(ref this.HackingLines, animationDuration, currentTime);
            RenderElementsArrayKill(ref this.HackingCurvedLines, animationDuration, currentTime);
            RenderElementsArrayKill(ref this.HackingCircles, animationDuration, currentTime);
        }
        /// <summary>
        /// Reuses a live line with the same key or takes a free slot, growing the pool when none is
        /// free. It initializes the line and records its index in the route segment for its node
        /// pair; the index stays valid because pools never shrink.
        /// </summary>
        public void AddHackingLine(float animationDuration, GameEntityGUID hackingOperationGUID, GameEntityGUID tracedOperationGUID,
            int hackingOperationStep, bool hackingOperationHidden,
            NodePosition startNodePosition, NodePosition endNodePosition,
            float startRatio, float endRatio,
            HackingLineType lineType, bool lastCompleted)
        {
            var materialType = this.GetMaterialType(lineType);

            var startPosition = (Vector3)this.positioningService.Get3DPosition(startNodePosition);
            var endPosition = (Vector3)this.positioningService.Get3DPosition(endNodePosition);

            // tracedOperationGUID is passed along but is not part of the match.
            int toReuseRenderElementIndex = this.GetLineToReuseIndex(hackingOperationGUID, tracedOperationGUID, hackingOperationStep, startNodePosition, endNodePosition, lineType);
            if (toReuseRenderElementIndex == -1)
            {
                toReuseRenderElementIndex = RenderElementsArrayGetAvailableRenderElement(ref this.HackingLines, HackingLine.DefaultValue);
            }
            this.HackingLines[toReuseRenderElementIndex].Init(this.lineRendererService, animationDuration, hackingOperationGUID, tracedOperationGUID, hackingOperationStep, hackingOperationHidden,
                                                              startNodePosition, endNodePosition, lineType,
                                                              startPosition, endPosition, startRatio, endRatio, lastCompleted, materialType);

            int hackingRouteSegmentIndex = HackingRouteSegmentsGetSegmentToUse(ref this.HackingRouteSegmentsLine, ref this.HackingRouteSegmentsCountLine,
                                                                               startNodePosition, endNodePosition);
            this.HackingRouteSegmentsLine[hackingRouteSegmentIndex].AddRenderElement(toReuseRenderElementIndex);
        }

        public void AddHackingCurvedLine(float animationDuration, GameEntityGUID hackingOperationGUID, GameEntityGUID tracedOperationGUID,
            int hackingOperationStep, bool hackingOperationHidden,
            NodePosition startNodePosition, NodePosition endNodePosition,
            float startRatio, float endRatio,
            HackingLineType lineType, bool lastCompleted)
        {
            var materialType = this.GetMaterialType(lineType);

            var startPosition = (Vector3)this.positioningService.Get3DPosition(startNodePosition);
            var endPosition = (Vector3)this.positioningService.Get3DPosition(endNodePosition);

            int toReuseRenderElementIndex = this.GetCurvedLineToReuseIndex(hackingOperationGUID, tracedOperationGUID, hackingOperationStep, startNodePosition, endNodePosition, lineType);
            if (toReuseRenderElementIndex == -1)
            {
                toReuseRenderElementIndex = RenderElementsArrayGetAvailableRenderElement(ref this.HackingCurvedLines, HackingCurvedLine.DefaultValue);
            }
            this.HackingCurvedLines[toReuseRenderElementIndex].Init(this.curvedLineRendererService, animationDuration, hackingOperationGUID, tracedOperationGUID, hackingOperationStep, hackingOperationHidden,
                                                                    startNodePosition, endNodePosition, lineType, startPosition, endPosition,
                                                                    startRatio, endRatio, lastCompleted, materialType);

            int hackingRouteSegmentIndex = HackingRouteSegmentsGetSegmentToUse(ref this.HackingRouteSegmentsCurvedLine, ref this.HackingRouteSegmentsCountCurvedLine,
                                                                               startNodePosition, endNodePosition);
            this.HackingRouteSegmentsCurvedLine[hackingRouteSegmentIndex].AddRenderElement(toReuseRenderElementIndex);
        }

        /// <summary>
        /// Circles belong to no route segment; a circle is found again by operation and step alone.
        /// </summary>
        public void AddHackingCircle(float animationDuration, GameEntityGUID hackingOperationGUID, int hackingOperationStep, bool hackingOperationHidden, NodePosition nodePosition, Vector3 lastLineStartPosition,
            float completedRatio, float nextTurnRatio)
        {
            var position = (Vector3)this.positioningService.Get3DPosition(nodePosition);

            int toReuseRenderElementIndex = this.GetCircleToReuseIndex(hackingOperationGUID, hackingOperationStep);
            if (toReuseRenderElementIndex == -1)
            {
                toReuseRenderElementIndex = RenderElementsArrayGetAvailableRenderElement(ref this.HackingCircles, HackingCircle.DefaultValue);
            }
            this.HackingCircles[toReuseRenderElementIndex].Init(this.circleRendererService, animationDuration, hackingOperationGUID, hackingOperationStep, hackingOperationHidden,
                                                                nodePosition, position, lastLineStartPosition, completedRatio, nextTurnRatio,
                                                                this.gaugeMaterialIndex, this.gaugeLayerIndex);
        }

        /// <summary>
        /// Sets each line's start and end node flags from the currently shown gauge circles.
        /// </summary>
        public void SetNodeHasHackingInProgress()
        {
            RenderElementsArraySetNodeHasHackingInProgress(ref this.HackingLines, this.HackingCircles);
            RenderElementsArraySetNodeHasHackingInProgress(ref this.HackingCurvedLines, this.HackingCircles);
        }

        /// <summary>
        /// Generic over the element structs with an interface constraint, so array[i].Evolve
        /// changes the slot itself and not a boxed copy. The same holds for the other array
        /// helpers.
        /// </summary>
        static void RenderElementsArrayEvolve<T>(ref T[] array, float currentTime) where T : IRenderElement
        {
            int length = array != null ? array.Length : 0;
            for (int i = 0; i < length; i++)
            {
                array[i].Evolve(currentTime);
            }
        }

        static void RenderElementsArrayMarkAsPendingKill<T>(ref T[] array) where T : IRenderElement
        {
            int length = array != null ? array.Length : 0;
            for (int i = 0; i < length; i++)
            {
                array[i].MarkAsPendingKill();
            }
        }

        static void RenderElementsArrayKillIfPendingKill<T>(ref T[] array, float animationDuration, float currentTime) where T : IRenderElement
        {
            int length = array != null ? array.Length : 0;
            for (int i = 0; i < length; i++)
            {
                array[i].KillIfPendingKill(animationDuration, currentTime);
            }
        }

        static void RenderElementsArrayKill<T>(ref T[] array, float animationDuration, float currentTime) where T : IRenderElement
        {
            int length = array != null ? array.Length : 0;
            for (int i = 0; i < length; i++)
            {
                array[i].Kill(animationDuration, currentTime);
            }
        }

        /// <summary>
        /// Returns the first Available slot. Otherwise it doubles the array, fills the new half
        /// with defaultValue and returns the first new index: 32 occupied slots grow to 64, and 32
        /// is returned.
        /// </summary>
        static int RenderElementsArrayGetAvailableRenderElement<T>(ref T[] array, T defaultValue) where T : IRenderElement
        {
            int arrayToUseForSearchLength = array != null ? array.Length : 0;
            int toReuseRenderElementIndex = -1;
            for (int i = 0; i < arrayToUseForSearchLength; i++)
            {
                if (array[i].CanUse())
                {
                    toReuseRenderElementIndex = i;
                    break;
                }
            }

            if (toReuseRenderElementIndex == -1)
            {
                View.Log("[HackingOperationRenderer] Alloc Render element [{0}]", typeof(T));
                int arrayLength = array != null ? array.Length : 0;
                int newCapacity = Math.Max(1, arrayLength * 2);
                Array.Resize(ref array, newCapacity);
                for (int j = arrayLength; j < newCapacity; j++)
                {
                    array[j] = defaultValue;
                }
                toReuseRenderElementIndex = arrayToUseForSearchLength;
            }

            return toReuseRenderElementIndex;
        }

        static void RenderElementsArraySetNodeHasHackingInProgress<T>(ref T[] array, HackingCircle[] hackingCircles) where T : IRenderElement, ILineRenderElement
        {
            int arrayLength = array != null ? array.Length : 0;
            for (int i = 0; i < arrayLength; i++)
            {
                var startNodePosition = array[i].GetStartNodePosition();
                var endNodePosition = array[i].GetEndNodePosition();
                var startNodeHasHackInProgress = NodeHasHackInProgress(hackingCircles, startNodePosition);
                var endNodeHasHackInProgress = NodeHasHackInProgress(hackingCircles, endNodePosition);
                array[i].SetNodeHackInProgress(startNodeHasHackInProgress, endNodeHasHackInProgress);
            }
        }

        /// <summary>
        /// Matches a shown circle on the exact node whose target opacity is visible. Circles that
        /// are hidden, or faded to 0 by highlighting, do not count.
        /// </summary>
        static bool NodeHasHackInProgress(HackingCircle[] hackingCircles, NodePosition nodePosition)
        {
            int hackingCirclesLength = hackingCircles != null ? hackingCircles.Length : 0;
            for (int i = 0; i < hackingCirclesLength; i++)
            {
                if (hackingCircles[i].IsShownAndVisible() &&hackingCircles[i].Node == nodePosition)
                {
                    return true;
                }
            }
            return false;
        }

        static void HackingRouteSegmentsSetOperationHighlight<T>(ref HackingRouteSegment<T>[] routeSegments, int routeSegmentCount, T[] renderElements,
                GameEntityGUID operationGUID, float animationDuration, float highlightedOpacity) where T : ILineRenderElement, IRenderElement
        {
            int routeSegmentsLength = routeSegments != null ? routeSegments.Length : 0;
            View.Assert(routeSegmentCount <= routeSegmentsLength);

            for (int routeSegmentIndex = 0; routeSegmentIndex < routeSegmentCount; routeSegmentIndex++)
            {
                routeSegments[routeSegmentIndex].SetHackingOperationHighlight(operationGUID, renderElements, animationDuration, highlightedOpacity);
            }
        }

        static void HackingRouteSegmentsSetOperationVisibility<T>(ref HackingRouteSegment<T>[] routeSegments, int routeSegmentCount, T[] renderElements, GameEntityGUID operationGUID, bool show, float animationDuration) where T : ILineRenderElement, IRenderElement
        {
            int routeSegmentsLength = routeSegments != null ? routeSegments.Length : 0;
            View.Assert(routeSegmentCount <= routeSegmentsLength);

            for (int routeSegmentIndex = 0; routeSegmentIndex < routeSegmentCount; routeSegmentIndex++)
            {
                routeSegments[routeSegmentIndex].SetHackingOperationVisibility(operationGUID, renderElements, show, animationDuration);
            }
        }

        /// <summary>
        /// Resets every segment's index count, not only the segments in use, and keeps their
        /// arrays.
        /// </summary>
        static void HackingRouteSegmentsClear<T>(ref HackingRouteSegment<T>[] routeSegments, ref int routeSegmentCount) where T : ILineRenderElement, IRenderElement
        {
            routeSegmentCount = 0;
            int routeSegmentsLength = routeSegments != null ? routeSegments.Length : 0;
            for (int i = 0; i < routeSegmentsLength; i++)
            {
                routeSegments[i].ClearLines();
            }
        }

        /// <summary>
        /// Linear search for the directed node pair, so A to B and B to A are separate segments. A
        /// missing pair takes the next slot, doubling the array first when it is full. Each new
        /// slot gets its own index array because DefaultValue builds a new one on every read.
        /// </summary>
        static int HackingRouteSegmentsGetSegmentToUse<T>(ref HackingRouteSegment<T>[] routeSegments, ref int routeSegmentCount, NodePosition startNodePosition, NodePosition endNodePosition) where T : ILineRenderElement, IRenderElement
        {
            int hackingRouteSegmentIndex = -1;
            int routeSegmentsLength = routeSegments != null ? routeSegments.Length : 0;
            View.Assert(routeSegmentCount <= routeSegmentsLength);
            for (int routeSegmentIndex = 0; routeSegmentIndex < routeSegmentCount; ++routeSegmentIndex)
            {
                NodePosition segmentStartNodePosition = routeSegments[routeSegmentIndex].StartNodePosition;
                NodePosition segmentEndNodePosition = routeSegments[routeSegmentIndex].EndNodePosition;
                if (startNodePosition == segmentStartNodePosition && endNodePosition == segmentEndNodePosition)
                {
                    hackingRouteSegmentIndex = routeSegmentIndex;
                    break;
                }
            }

            if (hackingRouteSegmentIndex == -1)
            {
                if (routeSegmentCount >= routeSegmentsLength)
                {
                    View.Log("[HackingOperationRenderer] Alloc Hacking segment");
                    int newCapacity = Math.Max(1, routeSegmentsLength * 2);
                    Array.Resize(ref routeSegments, newCapacity);
                    for (int j = routeSegmentsLength; j < newCapacity; j++)
                    {
                        routeSegments[j] = HackingRouteSegment<T>.DefaultValue;
                    }
                }
                hackingRouteSegmentIndex = routeSegmentCount;
                routeSegmentCount++;
                routeSegments[hackingRouteSegmentIndex].StartNodePosition = startNodePosition;
                routeSegments[hackingRouteSegmentIndex].EndNodePosition = endNodePosition;
            }

            return hackingRouteSegmentIndex;
        }

        /// <summary>
        /// Index of the first live line with the same GUID, step, type and nodes, or -1.
        /// </summary>
        int GetLineToReuseIndex(GameEntityGUID hackingOperationGUID, GameEntityGUID tracedOperationGUID,
            int hackingOperationStep, NodePosition startNodePosition, NodePosition endNodePosition, HackingLineType lineType)
        {
            int toReuseRenderElementIndex = -1;

            int hackingLinesLength = this.HackingLines != null ? this.HackingLines.Length : 0;
            for (int i = 0; i < hackingLinesLength; i++)
            {
                if (this.HackingLines[i].CanReuseLine(hackingOperationGUID, hackingOperationStep, lineType, startNodePosition, endNodePosition))
                {
                    toReuseRenderElementIndex = i;
                    break;
                }
            }

            return toReuseRenderElementIndex;
        }

        int GetCurvedLineToReuseIndex(GameEntityGUID hackingOperationGUID, GameEntityGUID tracedOperationGUID,
            int hackingOperationStep, NodePosition startNodePosition, NodePosition endNodePosition, HackingLineType lineType)
        {
            int toReuseRenderElementIndex = -1;

            int hackingCurvedLinesLength = this.HackingCurvedLines != null ? this.HackingCurvedLines.Length : 0;
            for (int i = 0; i < hackingCurvedLinesLength; i++)
            {
                if (this.HackingCurvedLines[i].CanReuseLine(hackingOperationGUID, hackingOperationStep, lineType, startNodePosition, endNodePosition))
                {
                    toReuseRenderElementIndex = i;
                    break;
                }
            }

            return toReuseRenderElementIndex;
        }

        int GetCircleToReuseIndex(GameEntityGUID hackingOperationGUID, int hackingOperationStep)
        {
            int toReuseRenderElementIndex = -1;

            int hackingCirclesLength = this.HackingCircles != null ? this.HackingCircles.Length : 0;
            for (int i = 0; i < hackingCirclesLength; i++)
            {
                if (this.HackingCircles[i].CanReuseCircle(hackingOperationGUID, hackingOperationStep))
                {
                    toReuseRenderElementIndex = i;
                    break;
                }
            }

            return toReuseRenderElementIndex;
        }

        /// <summary>
        /// Precedence: Multiple first, then NextTurn, then Pending, then enemy or own completed,
        /// each split by trace. A NextTurn|Pending part gets the incoming material. Traces are
        /// asserted never to be next-turn or pending, which matches AddMoveStep giving those parts
        /// to own operations only.
        /// </summary>
        int GetMaterialType(HackingLineType lineType)
        {
            bool multipleOperations = ((lineType & HackingLineType.Multiple) != 0);
            bool enemyOperation = ((lineType & HackingLineType.Enemy) != 0);
            bool trace = ((lineType & HackingLineType.Trace) != 0);
            bool nextTurn = ((lineType & HackingLineType.NextTurn) != 0);
            bool pending = ((lineType & HackingLineType.Pending) != 0);

            int materialType;
            if (multipleOperations)
            {
                if (enemyOperation)
                {
                    materialType = trace ? this.multipleEnemyCompletedTraceMaterialIndex : this.multipleEnemyCompletedHackingOperationMaterialIndex;
                }
                else
                {
                    materialType = trace ? this.multipleTraceMaterialIndex : this.multipleHackingOperationMaterialIndex;
                }
            }
            else if (nextTurn)
            {
                View.Assert(!trace);
                materialType = this.incomingHackingOperationMaterialIndex;
            }
            else if (pending)
            {
                View.Assert(!trace);
                materialType = this.pendingHackingOperationMaterialIndex;
            }
            else if (enemyOperation)
            {
                materialType = trace ? this.enemyCompletedTraceMaterialIndex : this.enemyCompletedHackingOperationMaterialIndex;
            }
            else
            {
                materialType = trace ? this.completedTraceMaterialIndex : this.completedHackingOperationMaterialIndex;
            }

            return materialType;
        }

        /// <summary>
        /// Tests only straight lines whose target opacity is visible; the nearest one within the
        /// pick radius wins. Overlay lines carry GUID Zero, so when an overlay is nearest the
        /// result is no highlighted operation.
        /// </summary>
        GameEntityGUID GetHoveredHackingOperation(Camera camera, Vector2 mousePosition, float pickRadiusInPixel)
        {
            var min = pickRadiusInPixel;
            var hackingOperationGUID = GameEntityGUID.Zero;

            int hackingLinesLength = this.HackingLines != null ? this.HackingLines.Length : 0;
            for (int i = 0; i < hackingLinesLength; i++)
            {
                if (!this.HackingLines[i].IsShownAndVisible())
                {
                    continue;
                }

                var lineToRender = this.HackingLines[i].LineToRender;
                if (lineToRender.Visible)
                {
                    // The distance is compared against the pixel radius, and a negative value is
                    // treated as no hit.
                    float distance = lineToRender.DistanceToPickPoint(camera, mousePosition);
                    if (distance < 0 || distance > min)
                    {
                        continue;
                    }

                    hackingOperationGUID = this.HackingLines[i].GetHackingOperationGUID();
                    min = distance;
                }
            }

            return hackingOperationGUID;
        }
    }

    /// <summary>
    /// A directed node pair and the indices of the pooled lines drawn on it during the current
    /// refresh. T is the line struct kind whose pool the indices point into.
    /// </summary>
    private struct HackingRouteSegment<T> where T : ILineRenderElement, IRenderElement
    {
        public NodePosition StartNodePosition;
        public NodePosition EndNodePosition;

        private int[] renderElementIndices;
        private int renderElementsCount;

        public static HackingRouteSegment<T> DefaultValue
        {
            get
            {
                // renderElementIndices is a new array on each read of DefaultValue, so separate
                // slots never share one.
                return new HackingRouteSegment<T>
                    {
                        StartNodePosition = NodePosition.Invalid,
                        EndNodePosition = NodePosition.Invalid,
                        renderElementIndices = new int[8],
                        renderElementsCount = 0,
                    };
            }
        }

        /// <summary>
        /// Appends an index, doubling the index array when it is full: 8, 16, 32 and so on.
        /// </summary>
        public void AddRenderElement(int renderElementIndex)
        {
            int renderElementIndicesLength = this.renderElementIndices != null ? this.renderElementIndices.Length : 0;
            if (this.renderElementsCount >= renderElementIndicesLength)
            {
                View.Log("[HackingOperationRenderer] Alloc render element indices");

                int newCapacity = Math.Max(1, renderElementIndicesLength * 2);
                Array.Resize(ref this.renderElementIndices, newCapacity);
            }

            this.renderElementIndices[this.renderElementsCount] = renderElementIndex;
            this.renderElementsCount++;
        }

        /// <summary>
        /// Per category (own operation, own trace, enemy operation, enemy trace), the ratio becomes
        /// 1 once a line's operation GUID differs from the previous line's in that category, and
        /// then it stays 1. Operations A, A give 0; A, A, B give 1. Overlay lines are skipped, and
        /// hidden lines are too when skipHiddenLines is set.
        /// </summary>
        public void GetLineSuperpositionData(T[] renderElements, bool skipHiddenLines,
                                             out float segmentMultipleOperationsRatio, out float segmentMultipleTracesRatio,
                                             out float segmentMultipleEnemyOperationsRatio, out float segmentMultipleEnemyTracesRatio)
        {
            int renderElementsLength = renderElements != null ? renderElements.Length : 0;

            segmentMultipleOperationsRatio = 0.0f;
            segmentMultipleTracesRatio = 0.0f;
            segmentMultipleEnemyOperationsRatio = 0.0f;
            segmentMultipleEnemyTracesRatio = 0.0f;
            GameEntityGUID lastGameEntityType = GameEntityGUID.Zero;
            GameEntityGUID lastTracedGameEntityType = GameEntityGUID.Zero;
            GameEntityGUID lastEnemyGameEntityType = GameEntityGUID.Zero;
            GameEntityGUID lastEnemyTracedGameEntityType = GameEntityGUID.Zero;

            for (int renderElementIndex = 0; renderElementIndex < this.renderElementsCount; ++renderElementIndex)
            {
                int hackingLineIndex = this.renderElementIndices[renderElementIndex];
                View.Assert(hackingLineIndex < renderElementsLength);
                HackingLineType hackingLineType = renderElements[hackingLineIndex].GetLineType();
                bool lineTypeEnemy = (hackingLineType & HackingLineType.Enemy) != 0;
                bool lineTypeTrace = (hackingLineType & HackingLineType.Trace) != 0;
                bool lineTypeMultiple = (hackingLineType & HackingLineType.Multiple) != 0;
                bool isShown = renderElements[hackingLineIndex].IsShown();

                // Fixed at 1, so each ratio is 0 or 1 and overlays span the whole segment.
                float oneMinusElementOpacity = 1.0f;
                if ((!isShown && skipHiddenLines) || lineTypeMultiple)
                {
                    continue;
                }

                var hackingOperationGUID = renderElements[hackingLineIndex].GetHackingOperationGUID();


                if (!lineTypeEnemy && !lineTypeTrace)
                {
                    bool previousGameEntityTypesMultiple = segmentMultipleOperationsRatio > 0.0f || lastGameEntityType != hackingOperationGUID && lastGameEntityType != GameEntityGUID.Zero;
                    segmentMultipleOperationsRatio = previousGameEntityTypesMultiple ? Mathf.Max(segmentMultipleOperationsRatio, oneMinusElementOpacity) : segmentMultipleOperationsRatio;
                    lastGameEntityType = hackingOperationGUID;
                }
                else if (!lineTypeEnemy && lineTypeTrace)
                {
                    bool previousTracedGameEntityTypesMultiple = segmentMultipleTracesRatio > 0.0f || lastTracedGameEntityType != hackingOperationGUID && lastTracedGameEntityType != GameEntityGUID.Zero;
                    segmentMultipleTracesRatio = previousTracedGameEntityTypesMultiple ? Mathf.Max(segmentMultipleTracesRatio, oneMinusElementOpacity) : segmentMultipleTracesRatio;
                    lastTracedGameEntityType = hackingOperationGUID;
                }
                else if (lineTypeEnemy && !lineTypeTrace)
                {
                    bool previousGameEntityTypesMultiple = segmentMultipleEnemyOperationsRatio > 0.0f || lastEnemyGameEntityType != hackingOperationGUID && lastEnemyGameEntityType != GameEntityGUID.Zero;
                    segmentMultipleEnemyOperationsRatio = previousGameEntityTypesMultiple ? Mathf.Max(segmentMultipleEnemyOperationsRatio, oneMinusElementOpacity) : segmentMultipleEnemyOperationsRatio;
                    lastEnemyGameEntityType = hackingOperationGUID;
                }
                else if (lineTypeEnemy && lineTypeTrace)
                {
                    bool previousTracedGameEntityTypesMultiple = segmentMultipleEnemyTracesRatio > 0.0f || lastEnemyTracedGameEntityType != hackingOperationGUID && lastEnemyTracedGameEntityType != GameEntityGUID.Zero;
                    segmentMultipleEnemyTracesRatio = previousTracedGameEntityTypesMultiple ? Mathf.Max(segmentMultipleEnemyTracesRatio, oneMinusElementOpacity) : segmentMultipleEnemyTracesRatio;
                    lastEnemyTracedGameEntityType = hackingOperationGUID;
                }
            }
        }

        /// <summary>
        /// Per category, when visible operations overlap the overlay goes to 1 and the individual
        /// lines to 0; otherwise the overlay goes to 0 and the lines to 1. Hidden lines ignore the
        /// request, because SetOpacity only acts on Shown elements.
        /// </summary>
        public void DisplayAllOperationsWithSuperpositions(T[] renderElements, float animationDuration)
        {
            float segmentMultipleOperationsRatio;
            float segmentMultipleTracesRatio;
            float segmentMultipleEnemyOperationsRatio;
            float segmentMultipleEnemyTracesRatio;

            this.GetLineSuperpositionData(renderElements, true,
                                          out segmentMultipleOperationsRatio, out segmentMultipleTracesRatio,
                                          out segmentMultipleEnemyOperationsRatio, out segmentMultipleEnemyTracesRatio);

            var multipleOperationsVisible = segmentMultipleOperationsRatio > 0.0f ? 1.0f : 0.0f;
            var multipleTracesVisible = segmentMultipleTracesRatio > 0.0f ? 1.0f : 0.0f;
            var multipleEnemyOperationsVisible = segmentMultipleEnemyOperationsRatio > 0.0f ? 1.0f : 0.0f;
            var multipleEnemyTracesVisible = segmentMultipleEnemyTracesRatio > 0.0f ? 1.0f : 0.0f;

            int renderElementsLength = renderElements != null ? renderElements.Length : 0;
            for (int renderElementIndex = 0; renderElementIndex < this.renderElementsCount; ++renderElementIndex)
            {
                int hackingLineIndex = this.renderElementIndices[renderElementIndex];
                View.Assert(hackingLineIndex < renderElementsLength);
                HackingLineType hackingLineType = renderElements[hackingLineIndex].GetLineType();
                bool lineTypeEnemy = (hackingLineType & HackingLineType.Enemy) != 0;
                bool lineTypeTrace = (hackingLineType & HackingLineType.Trace) != 0;
                bool lineTypeMultiple = (hackingLineType & HackingLineType.Multiple) != 0;

                float lineOpacity = 1.0f;

                if (!lineTypeEnemy && !lineTypeTrace)
                {
                    lineOpacity = lineTypeMultiple ? multipleOperationsVisible : 1.0f - multipleOperationsVisible;
                }
                else if (!lineTypeEnemy && lineTypeTrace)
                {
                    lineOpacity = lineTypeMultiple ? multipleTracesVisible : 1.0f - multipleTracesVisible;
                }
                else if (lineTypeEnemy && !lineTypeTrace)
                {
                    lineOpacity = lineTypeMultiple ? multipleEnemyOperationsVisible : 1.0f - multipleEnemyOperationsVisible;
                }
                else if (lineTypeEnemy && lineTypeTrace)
                {
                    lineOpacity = lineTypeMultiple ? multipleEnemyTracesVisible : 1.0f - multipleEnemyTracesVisible;
                }

                renderElements[hackingLineIndex].SetOpacity(lineOpacity, animationDuration);
            }
        }

        /// <summary>
        /// Keeps the index array for the next refresh.
        /// </summary>
        public void ClearLines()
        {
            this.renderElementsCount = 0;
        }

        /// <summary>
        /// Matches the line's own operation GUID or its traced GUID, so an operation's traces light
        /// up with it. Every other line on the segment, overlays included, goes to 0.
        /// </summary>
        public void SetHackingOperationHighlight(GameEntityGUID highlightedHackingOperationGUID, T[] renderElements,
                               float animationDuration, float highlightedOpacity)
        {
            int renderElementIndicesLength = this.renderElementIndices != null ? this.renderElementIndices.Length : 0;
            View.Assert(this.renderElementsCount <= renderElementIndicesLength);

            if (highlightedHackingOperationGUID != GameEntityGUID.Zero)
            {
                int renderElementsLength = renderElements != null ? renderElements.Length : 0;
                for (int renderElementIndex = 0; renderElementIndex < this.renderElementsCount; renderElementIndex++)
                {
                    int hackingLineIndex = this.renderElementIndices[renderElementIndex];
                    View.Assert(hackingLineIndex < renderElementsLength);

                    GameEntityGUID gameEntityTypeToRender = renderElements[hackingLineIndex].GetHackingOperationGUID();
                    GameEntityGUID tracedGameEntityTypeToRender = renderElements[hackingLineIndex].GetTracedOperationGUID();
                    var targetOpacity = (gameEntityTypeToRender == highlightedHackingOperationGUID || tracedGameEntityTypeToRender == highlightedHackingOperationGUID) ? highlightedOpacity : 0.0f;
                    renderElements[hackingLineIndex].SetOpacity(targetOpacity, animationDuration);
                }
            }
            else
            {
                DisplayAllOperationsWithSuperpositions(renderElements, animationDuration);
            }
        }

        /// <summary>
        /// A Zero GUID matches nothing. After the matching lines change, opacities are recomputed
        /// so the overlays follow the new visible set.
        /// </summary>
        public void SetHackingOperationVisibility(GameEntityGUID hackingOperationGUID, T[] renderElements,
            bool show, float animationDuration)
        {
            int renderElementIndicesLength = this.renderElementIndices != null ? this.renderElementIndices.Length : 0;
            View.Assert(this.renderElementsCount <= renderElementIndicesLength);

            int renderElementsLength = renderElements != null ? renderElements.Length : 0;
            for (int hackingLineIndex = 0; hackingLineIndex < this.renderElementsCount; hackingLineIndex++)
            {
                int hackingLineIndexTyped = this.renderElementIndices[hackingLineIndex];
                View.Assert(hackingLineIndexTyped < renderElementsLength);

                if (hackingOperationGUID != GameEntityGUID.Zero)
                {
                    var gameEntityTypeToRender = renderElements[hackingLineIndexTyped].GetHackingOperationGUID();
                    var tracedGameEntityTypeToRender = renderElements[hackingLineIndexTyped].GetTracedOperationGUID();
                    if (gameEntityTypeToRender == hackingOperationGUID || tracedGameEntityTypeToRender == hackingOperationGUID)
                    {
                        renderElements[hackingLineIndexTyped].SetVisibility(show, animationDuration);
                    }
                }
            }

            this.DisplayAllOperationsWithSuperpositions(renderElements, animationDuration);
        }
    }

    #endregion
}
