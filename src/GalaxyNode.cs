using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Services = Cyrotor.Unity.Framework.Services;
using Cyrotor.Unity.View;

/// <summary>
/// Game component class that displays a <see cref="GameNode"/> model object in the 3D world of the game.
/// </summary>
public class GalaxyNode : GalaxyEntity, IGalaxyEntityWithCulling, IGalaxyEntityWithFocus
{
    // Configuration

    /// <summary>
    /// Speed that the guard circle will draw itself around the star. A value of 1.0 makes the circle fully drawn after
    /// 1 second.
    /// </summary>
    public float GuardAnimationSpeed = 0.2f;
    /// <summary>
    /// Prefab entity that represents the "guard" feedback as a rotating circle.
    /// </summary>
    public GameObject GuardFeedbackPrefab = null;

    /// <summary>
    /// Prefab entity that represents the "interception" feedback of fleets moving near stargates.
    /// </summary>
    public GameObject InterceptionFeedbackPrefab = null;

    protected static readonly float DefaultWaitingTimeForFadeOffAnimation = 1f;

    private static readonly StaticString NoZoomLayerDescriptorName = (StaticString)"SystemOverviewLayer";

    // GalaxyEntity Attributes

    protected Transform myTransform;

    protected IGPUColorEvolutionService colorEvolutionService;

    protected IPlayerControllerRepositoryService playerControllerRepository;

    protected IInfluenceService influenceService;

    protected IHackingService hackingService;

    [SerializeField]
    private UnityEngine.Object dockingOrbitPrefab;

    private GameObject dockingOrbit;

    private byte lowStatusColorBytes;

    private byte highStatusColorBytes;

    private bool selected;

    private bool highlighted;

    private CameraPreRenderHookHandler cameraPreRenderHookHandler;

    private bool isRegisteredInCameraPreRenderHookHandlerAutoClear;

    private int dockingColorIndex = -1;

    private int statusColorIndex = -1;

    private bool cullingVisible = true;

    #region Feedbacks

    protected GameObject guardFeedback;

    protected CircleRenderer guardFeedbackRenderer;

    private static readonly Color DefaultGuardFeedbackColor = new Color(1, 1, 1, 1);

    private int guardFeedbackFirstSlotIndex = -1;

    private bool isPlayingInterceptionFeedback;

    #endregion

    /// <summary>
    /// Apply and ignite all feedback object of the node.
    /// </summary>
    protected virtual void IgniteFeedbacks()
    {
    }

    /// <summary>
    /// Update (if needed) feedback object of the node.
    /// </summary>
    protected virtual void UpdateFeedbacks()
    {
        this.UpdateGuardFeedback();
    }

    /// <summary>
    /// Release all feedback object of the node.
    /// </summary>
    protected virtual void ReleaseFeedbacks()
    {
        // -1 means the guard slot was never registered, so there is nothing to free.
        if (this.guardFeedbackFirstSlotIndex != -1)
        {
            this.colorEvolutionService.FreeColorSlot(this.guardFeedbackFirstSlotIndex);
        }
    }

    /// <summary>
    /// Create feedback object for the node if not already existing.
    /// </summary>
    /// <param name="feedbackPrefab"></param>
    /// <param name="circleEncodedColor">Color used by the circle renderer used by the feedback object.</param>
    /// <param name="feedbackObject">The created feedback object is filled in this variable.</param>
    protected void CreateFeedbackObjectIFN(GameObject feedbackPrefab, Color32 circleEncodedColor, ref GameObject feedbackObject)
    {
        if (feedbackObject == null && feedbackPrefab != null)
        {
            feedbackObject = Instantiate(feedbackPrefab) as GameObject;
            feedbackObject.transform.parent = this.transform;
            feedbackObject.transform.localPosition = Vector3.zero;

            // enable and set radius
            CircleRenderer[] circleRenderers = feedbackObject.GetComponentsInChildren<CircleRenderer>(true);
            for (int i = 0, circleRendererCount = circleRenderers == null ? 0 : circleRenderers.Length; i < circleRendererCount; i++)
            {
                CircleRenderer circleRenderer = circleRenderers[i];
                circleRenderer.Color = circleEncodedColor;
                circleRenderer.Draw(Vector3.zero, circleRenderer.Radius);
                circleRenderer.Hidden = false;
            }
        }
    }

    /// <summary>
    /// Update the guard feedback color to reflect current <see cref="Empire.Color"/> value.
    /// </summary>
    private void UpdateGuardFeedbackColor()
    {
        // This requires a displayed guarding empire index that is valid in game.Empires; it is
        // only called while the node is guarded.
        int guardingEmpireIndex = this.Node.GuardingDisplayedEmpireIndex;
        Cyrotor.Unity.Game.IGameService iGameService = Services.GetService<IGameService>();
        Game game = iGameService.Game as Game;
        Empire guardingEmpire = game.Empires[guardingEmpireIndex];
        Vector4 guardColor = guardingEmpire.Color;
        this.colorEvolutionService.ChangeColorSlot(this.guardFeedbackFirstSlotIndex, guardColor, 1f);
    }

    private void UpdateGuardFeedback()
    {
        // With no player empire, visibility cannot be checked, so the guard feedback is left as it
        // is.
        if (Gui.PlayerEmpire == null)
        {
            return;
        }

        Color32 encodedColor = Color.white;

        bool visibleToPlayer = Node.Visibility[Gui.PlayerEmpire] >= EntityVisibility.Layer.Visible;

        if (visibleToPlayer && this.Node.IsGuarded)
        {
            // The guard colour slot is registered once, on first need, and is kept until
            // ReleaseFeedbacks frees it.
            if (this.guardFeedbackFirstSlotIndex == -1)
            {
                this.guardFeedbackFirstSlotIndex = this.colorEvolutionService.RegisterColorSlot(DefaultGuardFeedbackColor);
            }

            //Source of info to build targeted color get back into the guard (slot) index
            Color32 guardColor = new Color32((byte)((this.guardFeedbackFirstSlotIndex) & 0x00FF),
                                             (byte)((this.guardFeedbackFirstSlotIndex & 0xFF00) >> 8),
                                             (byte)((this.StatusColorIndex) & 0x00FF),
                                             (byte)((this.StatusColorIndex & 0xFF00) >> 8));

            encodedColor = guardColor;
        }

        // manage visibility and material state
        if (visibleToPlayer && this.Node.IsGuarded) // must be shown
        {
            if (this.guardFeedback == null)
            {
                this.CreateFeedbackObjectIFN(this.GuardFeedbackPrefab, encodedColor, ref this.guardFeedback);
                this.guardFeedbackRenderer = this.guardFeedback.GetComponent<CircleRenderer>();
                // The guard circle now exists, so the blue byte of the status colour has to flip
                // to 0.
                this.UpdateStatusColor();

            }
            this.UpdateGuardFeedbackColor();
        }
        else if (this.guardFeedback != null)
        {
            // The delayed destroy leaves time for the fade-off animation, but the reference is
            // dropped now so a new guard circle can be created at once if needed.
            GameObject.Destroy(this.guardFeedback, GalaxyNode.DefaultWaitingTimeForFadeOffAnimation);
            this.guardFeedback = null;
            this.guardFeedbackRenderer = null;
            // The guard circle is gone, so the status colour is refreshed to set blue back to 255.
            // The field is cleared first because GetStatusColor tests it.
            this.UpdateStatusColor();
        }
    }

    private void Node_FleetIntercepted(object sender, FleetInterceptedEventArgs e)
    {
        // Only one interception effect runs at a time; later interceptions are dropped while it
        // plays.
        if (this.isPlayingInterceptionFeedback)
        {
            return;
        }
        var playerEmpire = playerControllerRepository.ActivePlayerController.Empire;
        if (e.Empire == playerEmpire)
        {
            var endTurnService = Services.GetService<IEndTurnService>() as IEndTurnControl;
            View.AssertNotNull(endTurnService);

            // The effect only starts once the client is back in its main or finished turn state,
            // meaning after everything has been processed.
            if (endTurnService.LastGameClientState is GameClientState_Turn_Main || endTurnService.LastGameClientState is GameClientState_Turn_Finished)
            {
                // Entering in the state after everything has been processed
                this.StartCoroutine(this.WaitForCameraAndPlayInterception(e.Empire));
            }
        }
    }

    private IEnumerator WaitForCameraAndPlayInterception(Empire empire)
    {
        this.isPlayingInterceptionFeedback = true;
        var endTurnService = Services.GetService<IEndTurnService>() as IEndTurnControl;
        View.AssertNotNull(endTurnService);
        IGuiGameWindowService guiGameWindowService = Services.GetService<IGuiGameWindowService>();
        View.AssertNotNull(guiGameWindowService);
        IGalaxyEntityWithCulling cullingEntity = (IGalaxyEntityWithCulling)this;

        // Waits until the node is on screen and no notification or screen covers the view. If the
        // turn state leaves main or finished while waiting, the effect is cancelled and the flag
        // is cleared so a later interception can play.
        while (!cullingEntity.Visible || guiGameWindowService.IsAnyNotificationVisible || guiGameWindowService.IsAnyScreenVisible)
        {
            yield return null;
            if (!(endTurnService.LastGameClientState is GameClientState_Turn_Main
                    || endTurnService.LastGameClientState is GameClientState_Turn_Finished))
            {
                this.isPlayingInterceptionFeedback = false;
                yield break;
            }
        }

        //Instantiate the feedback
        GameObject interceptionGameObject = GameObject.Instantiate<GameObject>(this.InterceptionFeedbackPrefab, this.transform.position, Quaternion.identity, this.transform);
        foreach (var particle in interceptionGameObject.GetComponentsInChildren<ParticleSystem>())
        {
            particle.startColor = empire.Color;
        }
        // Every effect in this class stays for 7 seconds before it is destroyed and the next one
        // is allowed.
        yield return new WaitForSeconds(7);
        GameObject.Destroy(interceptionGameObject);
        this.isPlayingInterceptionFeedback = false;
    }

    /// <summary>
    /// Current node model.
    /// </summary>
    public GameNode Node { get; private set; }
    private bool isPlayingHackingOutcomeFX;
    private void GameNode_OnHackingOperationOutcomeApplied(object sender, HackingOperationOutcomeAppliedEventArgs e)
    {
        // Only one hacking outcome effect runs at a time; outcomes that arrive during playback are
        // ignored.
        if (this.isPlayingHackingOutcomeFX)
        {
            return;
        }
        var playerEmpire = playerControllerRepository.ActivePlayerController.Empire;
        if (e.Empire == playerEmpire)
        {
            this.StartCoroutine(this.WaitForWindowsAndPlayHackingOutcomeFX(e.HackingOperationOutcomeDefinition, e.IsTrace));
        }
    }

    private IEnumerator WaitForWindowsAndPlayHackingOutcomeFX(HackingOperationOutcomeDefinition outcome,bool isTrace)
    {
        this.isPlayingHackingOutcomeFX = true;

        //Wait for windows to close, not to hide FX
        IGuiGameWindowService guiGameWindowService = Services.GetService<IGuiGameWindowService>();
        View.AssertNotNull(guiGameWindowService);
        var endTurnService = Services.GetService<IEndTurnService>() as IEndTurnControl;
        View.AssertNotNull(endTurnService);

        while (guiGameWindowService.IsAnyNotificationVisible || guiGameWindowService.IsAnyScreenVisible)
        {
            yield return null;
            if (!(endTurnService.LastGameClientState is GameClientState_Turn_Main
                    || endTurnService.LastGameClientState is GameClientState_Turn_Finished))
            {
                this.isPlayingHackingOutcomeFX = false;
                yield break;
            }
        }

        //Instantiate the feedback
        IGalaxyEntityMappingService service = Services.GetService<IGalaxyEntityMappingService>();
        View.AssertNotNull(service);

        // If the outcome cannot resolve an FX class or context, no effect is shown. The method
        // returns without clearing isPlayingHackingOutcomeFX, so later outcomes on this node are
        // also skipped.
        if (!outcome.TryResolve(out string hackingOutcomeFXclass))
            yield break;
        if (!outcome.TryResolve(out Cyrotor.Unity.Framework.InterpreterContext hackingOutcomeFXContext))
            yield break;
        // Registers "Trace" for trace outcomes and an empty value otherwise, so the instantiated
        // FX can pick a variant.
        hackingOutcomeFXContext.Register("IsTrace", isTrace ? "Trace" : string.Empty);
        GameObject hackingOutcomeFXObject = service.Instantiate(hackingOutcomeFXclass, null, hackingOutcomeFXContext);
        hackingOutcomeFXObject.transform.parent = this.transform;
        hackingOutcomeFXObject.transform.localPosition = Vector2.zero;
        hackingOutcomeFXObject.transform.localRotation = Quaternion.identity;
        hackingOutcomeFXObject.transform.localScale = Vector3.one;

        //Time to show feedbacks
        yield return new WaitForSeconds(7);

        //Cleanup and make the thing Ready for another one
        GameObject.Destroy(hackingOutcomeFXObject);
        this.isPlayingHackingOutcomeFX = false;
    }

    #region SecurityBreach
    public GameObject SecurityBreachAttackerFeedbackPrefab = null;
    public GameObject SecurityBreachDefenderFeedbackPrefab = null;
    private bool isPlayingSecurityBreachFeedback;
    private bool isPlayingDefenseFeedback;

    private void HackingService_DefenseHackingProgramEncountersCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        // Events are kept only for the active player's empire at this node, and removals are
        // ignored.
        DefenseHackingProgramEncounter encounter = (DefenseHackingProgramEncounter)e.Element;
        //Filter the good node events
        if (encounter.EmpireIndex != this.playerControllerRepository.ActivePlayerController.Empire.Index) return;
        if (encounter.NodePosition != this.Node.NodePosition) return;
        if (e.Action == System.ComponentModel.CollectionChangeAction.Remove) return;

        // The defender flag accumulates with OR across events, so if any encounter queued during
        // playback was a defence, the defender prefab is used. It is reset only when the effect
        // ends.
        this.isPlayingDefenseFeedback |= encounter.IsDefender;
        // An effect is already queued or playing; only the defender flag above is updated.
        if (this.isPlayingSecurityBreachFeedback) return;

        this.StartCoroutine(this.WaitForCameraAndPlaySecurityBreach());
    }

    private IEnumerator WaitForCameraAndPlaySecurityBreach()
    {
        this.isPlayingSecurityBreachFeedback = true;

        var endTurnService = Services.GetService<IEndTurnService>() as IEndTurnControl;
        View.AssertNotNull(endTurnService);

        //Wait for good game state
        while (!(endTurnService.LastGameClientState is GameClientState_Turn_Main || endTurnService.LastGameClientState is GameClientState_Turn_Finished))
        {
            yield return null;
        }
        IGuiGameWindowService guiGameWindowService = Services.GetService<IGuiGameWindowService>();
        View.AssertNotNull(guiGameWindowService);
        //Wait for visiblity and for us to be in galaxy view (IsInSceenView)
        IGalaxyEntityWithCulling cullingEntity = (IGalaxyEntityWithCulling)this;
        // Besides being visible with no window open, the breach effect also needs the galaxy scan
        // view.
        while (!cullingEntity.Visible || guiGameWindowService.IsAnyNotificationVisible || guiGameWindowService.IsAnyScreenVisible || !guiGameWindowService.IsInScanView)
        {
            yield return null;
            //or SecurityBreak completed in an Economic/Diplomatic... game state
            if (!(endTurnService.LastGameClientState is GameClientState_Turn_Main
                    || endTurnService.LastGameClientState is GameClientState_Turn_Finished))
            {
                this.isPlayingSecurityBreachFeedback = false;
                yield break;
            }
        }

        var prefab = this.isPlayingDefenseFeedback ? this.SecurityBreachDefenderFeedbackPrefab:this.SecurityBreachAttackerFeedbackPrefab;

        //Instantiate the feedback
        GameObject SecurityBreachGameObject = GameObject.Instantiate<GameObject>(prefab, this.transform.position, Quaternion.identity, this.transform);

        yield return new WaitForSeconds(7);
        GameObject.Destroy(SecurityBreachGameObject);
        this.isPlayingSecurityBreachFeedback = false;
        this.isPlayingDefenseFeedback = false;
    }
    #endregion

    #region Wreckage
    /// <summary>
    /// Current wrecked mother ship cursor target.
    /// </summary>
    public WreckedMothershipCursorTarget WreckedMothershipCursorTarget { get; private set; }
    #endregion
    #region Docking

    /// <summary>
    /// Use to compute available position for fleet around the node.
    /// </summary>
    public FleetDockingController FleetDockingController { get; private set; }

    #endregion

    #region Visility culling feature


    bool IGalaxyEntityWithCulling.Static => true;

    float IGalaxyEntityWithCulling.BoundingSphereRadius => 2f;

    int IGalaxyEntityWithCulling.InternalIndex { get; set; }

    bool IGalaxyEntityWithCulling.Visible
    {
        get => cullingVisible;
        set
        {
            if (this.cullingVisible != value)
            {
                this.cullingVisible = value;
                this.OnCullingVisibilityChange(value);
            }
        }
    }

    Transform IGalaxyEntityWithCulling.Transform => this.myTransform;
    #endregion

    /// <summary>
    /// Gets the position of the node in a galaxy.
    /// </summary>
    public Vector3 Position => this.myTransform.position;

    /// <summary>
    /// Gets a value indicating whether the node is focused.
    /// </summary>
    public bool IsFocused { get; protected set; }

    /// <summary>
    /// Gets the color of the node in a 16 bits code 2x8 bits signed, 0 means no state.
    /// </summary>
    public int StatusColorIndex => this.statusColorIndex;


    /// <summary>
    /// Gets the high 8 bits of the color of the node. It merge key node state (selected, owned etc.) to be used in GPU shader. 0 means no state.
    /// </summary>
    public byte HighStatusColorBytes => this.highStatusColorBytes;
    /// <summary>
    /// Gets the low 8 bits of the color of the node. It merge key node state (selected, owned etc...) to be used in GPU shader. 0 means no state.
    /// </summary>
    public byte LowStatusColorBytes => this.lowStatusColorBytes;
    /// <summary>
    /// Gets the index of the docking color slot of the node.
    /// </summary>
    public int DockingColorIndex => this.dockingColorIndex;

    public override IEnumerator Ignite(IGameEntity gameEntity)
    {
        // The base class must ignite first; the rest of this method relies on state it sets up.
        yield return base.Ignite(gameEntity);

        // The cast result is used without a null check when the events are registered below.
        this.Node = gameEntity as GameNode;   // Storing game entity directly for performance reasons.

        // Registering events.
        this.Node.Visibility.OnLayerChanged += new System.EventHandler<EntityVisibilityLayerChangedEventArgs>(this.NodeVisibility_OnLayerchanged);
        this.Node.GuardingDisplayedEmpireChanged += new System.EventHandler(this.Node_GuardingEmpireChanged);
        this.Node.Exploration.OnStateChanged += new System.EventHandler<EntityExplorationStateChangedEventArgs>(this.NodeExploration_OnStateChanged);
        this.Node.OnPastEncounterAdded += new GameNode.OnPastEncounterAddedDelegate(this.Node_OnPastEncounterAdded);
        this.Node.WreckedMothershipsCollectionChanged += new System.EventHandler<System.ComponentModel.CollectionChangeEventArgs>(this.Node_WreckedMothershipsCollectionChanged);
        this.Node.FleetIntercepted += new System.EventHandler<FleetInterceptedEventArgs>(this.Node_FleetIntercepted);
        this.Node.OnHackingOperationOutcomeApplied += new System.EventHandler<HackingOperationOutcomeAppliedEventArgs>(this.GameNode_OnHackingOperationOutcomeApplied);

        // Instantiating docking controller.
        if (this.Node != null)
        {
            this.FleetDockingController = this.gameObject.AddComponent<FleetDockingController_DiplomaticState>();
            yield return this.FleetDockingController.Ignite(this.Node);
        }

        // Past encounters already on the node are replayed as one batch, with their
        // EncountersCount values added up, because the added event only covers new ones.
        int pastEncounterCount = this.Node.PastEncounters == null ? 0 : this.Node.PastEncounters.Count;
        if (pastEncounterCount > 0)
        {
            int count = 0;
            for (int i = 0; i < pastEncounterCount; i++)
            {
                count += this.Node.PastEncounters[i].EncountersCount;
            }

            this.Node_OnPastEncounterAdded(this, count);
        }

        // Apply current position (that may be != Unit.Position as this is unity based floating origin view and unit position is absolute position in galaxy)
        myTransform = transform;
        // The position is set from GalaxyPosition, which may differ from the absolute unit
        // position because the view uses a floating origin.
        myTransform.position = (Vector3)this.Node.GalaxyPosition;

        // The pre-render handler must be fetched before RegisterForPreRenderHook at the end of
        // Ignite.
        this.cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(0);

        IPlayerControllerRepositoryService playerControllerRepository = Services.GetService<IPlayerControllerRepositoryService>();
        View.AssertNotNull(playerControllerRepository);
        this.playerControllerRepository = playerControllerRepository;
        this.playerControllerRepository.ActivePlayerControllerChange += this.PlayerControllerRepository_ActivePlayerControllerChange;

        this.influenceService = Services.GetService<IInfluenceService>();
        View.AssertNotNull(influenceService);

        this.hackingService = Services.GetService<IHackingService>();
        View.AssertNotNull(this.hackingService);
        this.hackingService.DefenseHackingProgramEncountersCollectionChanged += this.HackingService_DefenseHackingProgramEncountersCollectionChanged;

        // Get a slot in the color evolution buffer.
        this.colorEvolutionService = Cyrotor.Unity.Graphics.Services.GetService<IGPUColorEvolutionService>(5);
        View.Assert(this.colorEvolutionService != null && this.colorEvolutionService.Loaded);

        View.Assert(this.dockingColorIndex == -1);
        // The docking colour uses a shared predefined slot, but Release still frees it through
        // FreeColorSlot.
        this.dockingColorIndex = this.colorEvolutionService.GetPredefinedColorSlotIndex(PredefinedGPUColor.WhiteOpaque);

        View.Assert(this.statusColorIndex == -1);
        // The status slot starts white with zero alpha; GetStatusColor later writes the real state
        // bytes into it through UpdateStatusColor.
        this.statusColorIndex = this.colorEvolutionService.RegisterColorSlot(new Color32((byte)255, (byte)255, (byte)255, (byte)(0)));

        // The status index is split into two bytes for the shader, the same way the guard and
        // docking circle colours pack it. For example index 513 gives low byte 1 and high byte 2.
        this.lowStatusColorBytes = (byte)(this.statusColorIndex & GalaxyPlanet.LowBits);
        this.highStatusColorBytes = (byte)((this.statusColorIndex & GalaxyPlanet.HighBits) >> 8);

        // Apply and ignite feedback objects.
        this.IgniteFeedbacks();

        // Register for our first update during a pre-render.
        this.RegisterForPreRenderHook();

        this.UpdateWreckedMothershipVisual();
    }

    public override void Release(UnbindType unbindType)
    {
        // Event handlers are detached before the references are nulled so that callbacks never
        // reach a released node.
        base.Release(unbindType);

        if (this.playerControllerRepository != null)
        {
            this.playerControllerRepository.ActivePlayerControllerChange -= this.PlayerControllerRepository_ActivePlayerControllerChange;
            this.playerControllerRepository = null;
        }

        this.influenceService = null;

        if (this.hackingService != null)
        {
            this.hackingService.DefenseHackingProgramEncountersCollectionChanged -= this.HackingService_DefenseHackingProgramEncountersCollectionChanged;
            this.hackingService = null;
        }

        CursorTarget cursorTarget = this.GetComponent<CursorTarget>();
        if (cursorTarget != null)
        {
            cursorTarget.Release();
        }

        // Release feedbacks object.
        this.ReleaseFeedbacks();

        // Release sub object.
        if (this.FleetDockingController != null)
        {
            this.FleetDockingController.Release();
            this.FleetDockingController = null;
        }

        // Release references.
        if (this.Node != null)
        {
            // Unregistering events.
            this.Node.OnPastEncounterAdded -= new GameNode.OnPastEncounterAddedDelegate(this.Node_OnPastEncounterAdded);
            this.Node.WreckedMothershipsCollectionChanged -= new System.EventHandler<System.ComponentModel.CollectionChangeEventArgs>(this.Node_WreckedMothershipsCollectionChanged);
            this.Node.GuardingDisplayedEmpireChanged -= new System.EventHandler(this.Node_GuardingEmpireChanged);
            this.Node.FleetIntercepted -= new System.EventHandler<FleetInterceptedEventArgs>(this.Node_FleetIntercepted);
            this.Node.OnHackingOperationOutcomeApplied -= new System.EventHandler<HackingOperationOutcomeAppliedEventArgs>(this.GameNode_OnHackingOperationOutcomeApplied);
            if (this.Node.Exploration != null)
            {
                this.Node.Exploration.OnStateChanged -= new System.EventHandler<EntityExplorationStateChangedEventArgs>(this.NodeExploration_OnStateChanged);
            }

            if (this.Node.Visibility != null)
            {
                this.Node.Visibility.OnLayerChanged -= new System.EventHandler<EntityVisibilityLayerChangedEventArgs>(this.NodeVisibility_OnLayerchanged);
            }
        }
        // Node is cleared only after every event subscription on it has been removed.
        this.Node = null;

        if (this.colorEvolutionService != null)
        {
            this.colorEvolutionService.FreeColorSlot(this.dockingColorIndex);
            this.dockingColorIndex = -1;
            this.colorEvolutionService.FreeColorSlot(this.statusColorIndex);
            this.statusColorIndex = -1;
            this.colorEvolutionService = null;
        }

        if (this.WreckedMothershipCursorTarget != null)
        {
            this.WreckedMothershipCursorTarget.Release();
            this.WreckedMothershipCursorTarget = null;
        }

        // Unsubscribes only when still registered and the handler is loaded; otherwise the
        // auto-clear has already removed the hook.
        this.UnregisterInCameraPreRenderHookHandlerAutoClearIFN();

        this.cameraPreRenderHookHandler = null;

        this.myTransform = null;
    }

    public virtual void OnFocusStart()
    {
        this.IsFocused = true;
    }

    public virtual void OnFocusEnd()
    {
        this.IsFocused = false;
    }

    /// <summary>
    /// Returns a value indicating whether the node can be focused or not. The default value is true.
    /// </summary>
    /// <returns>Returns true if the node can be focused; otherwise false.</returns>
    public virtual bool CanBeFocused(Empire empire)
    {
        // Checking visibility statuses.
        return this.Node.Exploration[empire] >= EntityExploration.State.Identified;
    }

    /// <summary>
    /// Determines whether a player can zoom on this overview star or not.
    /// </summary>
    public bool CanBeZoomedOn()
    {
        Empire playerEmpire = Gui.PlayerEmpire;

        // If not discovered by the player, not possible to zoom in order to show stargates existence, else there is nothing to see.
        if (this.Node.DiscoveryStatuses[playerEmpire.Index] == false)
        {
            return true;
        }

        ILayerService iLayerService = Services.GetService<ILayerService>();
        View.AssertNotNull(iLayerService);

        // If not in strategic layer, player will never see planets and probably can't see stargates, so it is possible to autorize zoom on this star.
        if (iLayerService.LayerDescriptorCurrent != NoZoomLayerDescriptorName)
        {
            return true;
        }

        // In strategic layer, zoom is only possible if the star system is a colony of the player not already lost.
        IColonizedStarSystemRepositoryService repositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        View.AssertNotNull(repositoryService);

        ColonizedStarSystem starSystem;
        // In that layer, zoom is allowed only on the player's own colonised system that is not in
        // the Lost state.
        return repositoryService.TryGetValue(Gui.PlayerEmpire, this.Node.NodePosition, out starSystem) && starSystem.State != StarSystemState.Lost;
    }

    public void OnSelectionChanged(bool previouslySelected, bool selected)
    {
        this.selected = selected;
        this.UpdateStatusColor();
    }

    public void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
    {
        this.highlighted = highlighted;
        this.UpdateStatusColor();
    }

    protected virtual void OnCullingVisibilityChange(bool visibilityNow)
    {
    }

    /// <summary>
    /// Update star visual based on player exploration state.
    /// </summary>
    protected virtual void UpdateVisualAccordingToExploration()
    {
        // Update collider to be able to click only if the star is explored.
        EntityExploration.State state = this.Node.Exploration.GetState(playerControllerRepository.ActivePlayerController.Empire as MajorEmpire);
        Collider collider = this.GetComponent<Collider>();
        if (collider != null)
        {
            collider.enabled = state >= EntityExploration.State.Identified || GodGalaxyCursor.IsGuiInGodMode();
        }

        // The docking orbit is created once and reused; its colour is rebuilt on every call.
        if (this.dockingOrbitPrefab != null && this.playerControllerRepository != null)
        {
            // If docking orbit circle does not exist, create it.
            if (this.dockingOrbit == null)
            {
                this.dockingOrbit = Instantiate(this.dockingOrbitPrefab) as GameObject;
                this.dockingOrbit.name = this.myTransform.name + "_DockingOrbit";
                this.dockingOrbit.transform.parent = this.myTransform;
            }

            CircleRenderer circleRenderer = dockingOrbit.GetComponentInChildren<CircleRenderer>();
            if (circleRenderer != null)
            {
                circleRenderer.Draw(this.myTransform.position, 1f);
                const int mask = 0x00FF;
                const int shiftMask = 0xFF00;
                // Same packing as the guard circle: docking slot index in red and green, status
                // slot index in blue and alpha, each as low byte then high byte.
                circleRenderer.Color = new Color32((byte)((this.dockingColorIndex) & mask),
                                                    (byte)((this.dockingColorIndex & shiftMask) >> 8),
                                                    (byte)((this.statusColorIndex) & mask),
                                                    (byte)((this.statusColorIndex & shiftMask) >> 8));

                this.UpdateStatusColor();
            }
        }
        // The position is re-applied from the node's galaxy position at the end of each
        // exploration update.
        myTransform.position = (Vector3)this.Node.GalaxyPosition;
    }

    /// <summary>
    /// Update the color of the star bases on color emporium based on star's properties like selection,... .
    /// </summary>
    protected void UpdateStatusColor()
    {
        // Avoid to assert in release version and just return if in this state is quite strange...
        if (this.statusColorIndex > 0 && this.colorEvolutionService.Loaded)
        {
            Color32 encodedColor = this.GetStatusColor();
            // Selected or highlighted nodes use 0.2 as the last argument and others use 0.1.
            this.colorEvolutionService.ChangeColorSlot(this.statusColorIndex, encodedColor, (this.selected || this.highlighted) ? 0.2f : 0.1f);
        }
    }

    protected virtual Color32 GetStatusColor()
    {
        MajorEmpire playerEmpire = playerControllerRepository.ActivePlayerController.Empire as MajorEmpire;

        EntityExploration.State explorationState = this.Node.Exploration.GetState(playerEmpire);

        EntityVisibility.Layer visibilityState = this.Node.Visibility.GetLayer(playerEmpire);

        // Any of these exploration states counts as discovered and sets alpha to 255.
        bool isDiscoveredNode = explorationState == EntityExploration.State.Identified
                                || explorationState == EntityExploration.State.Localized
                                || explorationState == EntityExploration.State.Revealed
                                || explorationState == EntityExploration.State.Owned;

        // Visible or Exposed sets red to 255, and green shows selection.
        bool isVisibleNode = visibilityState == EntityVisibility.Layer.Visible
                             || visibilityState == EntityVisibility.Layer.Exposed;

        byte RedByte = (byte)(isVisibleNode ? 255 : 0);

        byte GreenByte = (byte)(this.selected ? 255 : 0);

        // Blue is 0 while the guard circle exists and 255 otherwise, so the status colour must be
        // refreshed whenever guardFeedback is created or destroyed.
        byte BlueByte = (this.guardFeedback != null ? (byte)0 : (byte)255); //Must not be used by guardFeedback shader to render texture

        byte AlphaByte = (byte)(isDiscoveredNode ? 255 : 0);

        Color32 result = new Color32(RedByte, GreenByte, BlueByte, AlphaByte);
        return result;

    }

    /// <summary>
    /// Pre render hook for a star. Must be overriden in star derived class to avoid to update position and color for lower LOD stars in this
    /// implementation as it might be optimized to update only if necessary by derived classes, or not at least for performance reasons.
    /// </summary>
    /// <param name="camera">Camera source of the pre render hook call.</param>
    protected virtual void OnPreRenderHook(Camera camera)
    {
        // The auto-clear hook fires only once, so the flag is reset here; the next update needs a
        // new RegisterForPreRenderHook call.
        this.isRegisteredInCameraPreRenderHookHandlerAutoClear = false;

        this.UpdateFeedbacks();
    }

    /// <summary>
    /// Register this game component in the camera pre-render hook handler if not already registered.
    /// </summary>
    protected void RegisterForPreRenderHook()
    {
        // The flag prevents adding the same handler twice within one frame.
        if (this.isRegisteredInCameraPreRenderHookHandlerAutoClear)
        {
            return;
        }

        this.isRegisteredInCameraPreRenderHookHandlerAutoClear = true;
        this.cameraPreRenderHookHandler.OnPreRenderHookAutoClear += this.OnPreRenderHook;
    }

    protected void Node_OnPastEncounterAdded(object sender, int count)
    {
        // Assigning past encounters to last rendered position if they exist.
        IPastEncounterRendererService pastEncounterRendererService = Services.GetService<IPastEncounterRendererService>();
        if (pastEncounterRendererService != null)
        {
            // One marker is added per encounter, at the node's galaxy position. If the renderer
            // service is missing, encounters are dropped.
            for (int i = 0; i < count; i++)
            {
                pastEncounterRendererService.AddPastEncounter(this.Node.GalaxyPosition);
            }
        }
    }
    protected virtual void PlayerControllerRepository_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
    {
        this.UpdateVisualAccordingToExploration();
        this.UpdateWreckedMothershipVisual();
    }

    private void UpdateWreckedMothershipVisual()
    {
        var playerEmpire = playerControllerRepository.ActivePlayerController.Empire as global::Empire;
        EntityExploration.State state = Node.Exploration.GetState(playerEmpire);

        // At Localized exploration or below, wreck markers are hidden even when wrecks exist.
        if (state <= EntityExploration.State.Localized)
        {
            if (this.WreckedMothershipCursorTarget != null && this.WreckedMothershipCursorTarget.Visible)
            {
                this.WreckedMothershipCursorTarget.Hide();
            }

            return;
        }
        if (!Node.HasWreckedMotherships)
        {
            if (this.WreckedMothershipCursorTarget != null && this.WreckedMothershipCursorTarget.Visible)
            {
                this.WreckedMothershipCursorTarget.Hide();
            }

            return;
        }

        if (this.WreckedMothershipCursorTarget == null)
        {
            // Instantiating the GameObject for the wrecked mother ship.
            IGalaxyEntityMappingService galaxyEntityMappingService = Services.GetService<IGalaxyEntityMappingService>();
            Game.AssertNotNull(galaxyEntityMappingService);

            // The wreck object is created lazily once, then only shown or hidden.
            GameObject gameObject = galaxyEntityMappingService.Instantiate("ClassWreckedMothership", null, null);
            gameObject.name = galaxyEntityMappingService.LastInstanciedObjectAssetName;

            Transform transform = gameObject.transform;
            transform.parent = this.transform;
            transform.localPosition = Vector3.zero;
            transform.rotation = Quaternion.identity;

            this.WreckedMothershipCursorTarget = gameObject.GetComponentInChildren<WreckedMothershipCursorTarget>();

            View.AssertNotNull(this.WreckedMothershipCursorTarget);

            this.WreckedMothershipCursorTarget.Load(this);
            this.WreckedMothershipCursorTarget.Show();
        }
        else if (!this.WreckedMothershipCursorTarget.Visible)
        {
            this.WreckedMothershipCursorTarget.Show();
        }
    }
    private void UnregisterInCameraPreRenderHookHandlerAutoClearIFN()
    {
        if (this.isRegisteredInCameraPreRenderHookHandlerAutoClear)
        {
            this.isRegisteredInCameraPreRenderHookHandlerAutoClear = false;
            if (this.cameraPreRenderHookHandler != null && this.cameraPreRenderHookHandler.Loaded)
            {
                this.cameraPreRenderHookHandler.OnPreRenderHookAutoClear -= this.OnPreRenderHook;
            }
        }
    }
    private void NodeVisibility_OnLayerchanged(object sender, EntityVisibilityLayerChangedEventArgs e)
    {
        EntityVisibility.Layer visibility = this.Node.Visibility[this.playerControllerRepository.ActivePlayerController.Empire as MajorEmpire];
        // The status colour is refreshed before the docking visibility so the red byte follows the
        // new layer.
        this.UpdateStatusColor();
        // Layers not listed here leave docking visibility unchanged.
        switch (visibility)
        {
            case EntityVisibility.Layer.Unknown:
            case EntityVisibility.Layer.Known:
                this.FleetDockingController.SetVisible(false);
                break;
            case EntityVisibility.Layer.Visible:
            case EntityVisibility.Layer.Exposed:
                this.FleetDockingController.SetVisible(true);
                break;
        }

        // Runs the guard feedback update at once rather than waiting for a pre-render hook.
        this.UpdateFeedbacks();
    }


    private void Node_GuardingEmpireChanged(object sender, System.EventArgs e)
    {
        // The guard colour is picked up on the next pre-render through UpdateFeedbacks.
        this.RegisterForPreRenderHook();
    }
    private void Node_WreckedMothershipsCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        this.UpdateWreckedMothershipVisual();
    }
    private void NodeExploration_OnStateChanged(object sender, EntityExplorationStateChangedEventArgs e)
    {
        MajorEmpire playerEmpire = playerControllerRepository.ActivePlayerController.Empire as MajorEmpire;
        // Exploration changes of other empires do not affect this player's view.
        if (e.Empire == playerEmpire)
        {
            this.UpdateVisualAccordingToExploration();
            this.UpdateWreckedMothershipVisual();
        }
    }

}
