/*
 * Keeps the galaxy-map view of one simulation fleet in step with the simulation. Ignite binds a
 * Fleet through the Fleet setter, which subscribes every simulation event handler, then gathers
 * services, docks the view at its orbit node and builds the ship visual. Movement runs on a small
 * state machine: OnPrepareMove and OnAfterMove build Bezier transitions through StartTransition,
 * and UpdateMove, run from FixedUpdate, either advances the transform along that curve or eases it
 * toward the simulated position. moveData, moveTransitionData and transitionState are shared state
 * that GeneratePathfindingRendererData, IsVisuallyDocked and RefreshVisibility read. Release
 * undoes what Ignite set up.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Services = Cyrotor.Unity.Framework.Services;

/// <summary>
/// Represent the view of a galaxy fleet.
/// </summary>
public class GalaxyFleet : GalaxyGarrison, IPathfindingRendererDataProvider
{
    /// <summary>
    /// Curve precision handed to SetConstructionParameters each time StartTransition builds a
    /// transition path.
    /// </summary>
    public static readonly float BezierPathPrecision = 0.005f;
    /// <summary>
    /// These two values go only to ComputeControlPointsForArcAroundNode, which shapes the turn
    /// around a node when a transition has to swing from the fleet's current heading onto a new
    /// one.
    /// </summary>
    public static readonly float UTurnMaxAngle = 20;
    public static readonly float UTurnRadius = 0.3f;

    /// <summary>
    /// Registry keys read once per Ignite by RetrieveMovementRegistryValues; the values 0.09, 0.5,
    /// 1 and 5 are passed alongside them there, and GetMoveSmoothingFactor turns the four results
    /// into the per-step easing fraction.
    /// </summary>
    private static readonly StaticString MinSmoothingFactorRegistryKey = "View/Galaxy/GalaxyFleet/MinSmoothingFactor";
    private static readonly StaticString MaxSmoothingFactorRegistryKey = "View/Galaxy/GalaxyFleet/MaxSmoothingFactor";
    private static readonly StaticString MinSpeedMultiplierInfluencingSmoothRegistryKey = "View/Galaxy/GalaxyFleet/MinSpeedMultiplierInfluencingSmooth";
    private static readonly StaticString MaxSpeedMultiplierInfluencingSmoothRegistryKey = "View/Galaxy/GalaxyFleet/MaxSpeedMultiplierInfluencingSmooth";
    /// <summary>
    /// Seconds subtracted, together with GoToFleetAction.FleetStartDelay, from the estimated
    /// departure time in OnPrepareMove, so the run to the lane start is planned to end before the
    /// fleet leaves.
    /// </summary>
    private static readonly float TransitionTimeMargin = 0.2f;
    /// <summary>
    /// Distance under which two positions count as equal. It snaps idle smoothing onto the goal,
    /// ends a transition near the path end, and drops tiny start offsets in StartTransition.
    /// </summary>
    private static readonly float MovePrecision = 0.005f;
    /// <summary>
    /// Squared form, so UpdateMove can compare against sqrMagnitude without taking a square root:
    /// 0.005 squared is 0.000025.
    /// </summary>
    private static readonly float SqrMovePrecision = MovePrecision * MovePrecision;
    private static readonly float AngleMinPrecision = 0.5f;
    /// <summary>
    /// Multiplied by Time.fixedDeltaTime, this is the smallest step a transition takes per
    /// FixedUpdate. With a 0.02 s step that is 0.002 units, so the easing in UpdateMove cannot
    /// stall far short of its target.
    /// </summary>
    private static readonly float MinTransitionSpeed = 0.1f;
    /// <summary>
    /// Shader property name for the per-fleet info color. Its id is resolved once and cached by
    /// EncodedInfoColorMaterialPropertyId.
    /// </summary>
    private static readonly string EncodedInfoColorPropertyName = "_EncodeInfo";
    /// <summary>
    /// Child names searched for directly under the instantiated visual in UpdateVisual. Their
    /// particle systems are played by PlayFXOnObjectAtTime and stopped by StopFXOnObject.
    /// </summary>
    private static readonly string EngineStartAnimationObjectName = "FX_Warp";
    private static readonly string MoveAnimationObjectName = "FX_Reactor_On_Lane";
    /// <summary>
    /// Suffixes appended to a module name in FlyModuleToEntity to fetch three curves: displacement
    /// along the fleet-to-target vector, height along world up, and offset toward the camera.
    /// </summary>
    private static readonly string ModuleMovementCurveXName = "MovementTowardsTarget";
    private static readonly string ModuleMovementCurveYName = "MovementUpwards";
    private static readonly string ModuleMovementCurveZName = "MovementTowardsCamera";

    /// <summary>
    /// -1 marks the id as not yet resolved.
    /// </summary>
    private static int encodedInfoColorMaterialPropertyId = -1;

    /// <summary>
    /// Instantiated under honorFXContainer while any Mothership in the fleet reports HasACitadel.
    /// </summary>
    [SerializeField]
    private GameObject citadelFXPrefab;

    /// <summary>
    /// Non-null exactly while the citadel FX is shown; only CreateOrRegenerateCitadelFXIFN sets it
    /// and only DestroyCitadelFXObject clears it.
    /// </summary>
    private GameObject citadelFXObject;

    /// <summary>
    /// Prefabs for the honor-action and kamikaze markers. Each is instantiated the first time it is
    /// needed and afterwards only toggled active or inactive.
    /// </summary>
    [SerializeField]
    private GameObject honorActionPrefab;
    [SerializeField]
    private GameObject honorKamikazePrefab;

    /// <summary>
    /// Disk for the honor effect zone. Ignite reparents it beside the fleet, UpdateHonorZoneRadius
    /// sizes it, and Release destroys it.
    /// </summary>
    [SerializeField]
    private DiskRenderer honorZoneDiskRenderer;

    /// <summary>
    /// Cached marker instances made by RefreshHonorActionVisuals; HideAllHonorFX deactivates them
    /// without destroying them, so they are reused later.
    /// </summary>
    private GameObject honorActionObject;
    private GameObject honorKamikazeObject;
    
    /// <summary>
    /// Store the honours actions FXs parent
    /// </summary>
    private Transform honorFXContainer;

    /// <summary>
    /// Data of the current move, null if unused.
    /// </summary>
    private MoveData moveData;

    /// <summary>
    /// Backing field of Fleet. Assign it only through the Fleet setter, which moves every event
    /// subscription from the old fleet to the new one.
    /// </summary>
    private Fleet privateFleet;
    /// <summary>
    /// Services looked up in Ignite and set to null in Release, so the movement and docking methods
    /// that use them depend on Ignite having run.
    /// </summary>
    private IPositioningService positioningService;
    private IPathfindingService pathfindingService;
    private IFleetTrajectoryComputingService fleetTrajectoryComputingService;
    private IGalaxyEntityFactoryService galaxyEntityFactory;
    private IPlayerControllerRepositoryService playerControllerRepositoryService;
    /// <summary>
    /// Together with moveTransitionData this is the movement state. InTransition always comes with
    /// data. TransitionFinished keeps the data of a lane-start transition, so IsPlayingTransition
    /// stays true. NotInTransition comes from StopTransition, which clears the data.
    /// </summary>
    private TransitionState transitionState;
    /// <summary>
    /// Active transition curve and timing, or null when none is playing.
    /// </summary>
    private MoveTransitionData moveTransitionData;
    /// <summary>
    /// Starts as defaultView. Only the ViewType setter changes it, which also pushes the matching
    /// status color.
    /// </summary>
    private ViewTypeEnum viewType;

    /// <summary>
    /// Easing bounds and the speed-multiplier range that blends between them. They are filled by
    /// RetrieveMovementRegistryValues and read by GetMoveSmoothingFactor.
    /// </summary>
    private float minSmoothFactor;
    private float maxSmoothFactor;
    private float minSpeedMultiplierForSmooth;
    private float maxSpeedMultiplierForSmooth;
    
    /// <summary>
    /// Slot in the GPU color evolution service for this fleet's status color. Ignite registers it
    /// and Release frees it, and -1 means no slot. The index is packed into the red and green bytes
    /// of the encoded info color.
    /// </summary>
    private IGPUColorEvolutionService colorEvolutionService;
    private int statusColorIndex = -1;
    /// <summary>
    /// Fade speed used when the view returns to defaultView; fadeOutSpeed is used for Overview.
    /// </summary>
    [SerializeField]
    private float fadeInSpeed = 0.05f;
    [SerializeField]
    private float fadeOutSpeed = 0.05f;
    
    /// <summary>
    /// Last observed position of start and goal. Used to determine if we've just started a move.
    /// </summary>
    private NodePosition lastObservedStart;
    /// <summary>
    /// Paired with lastObservedStart. UpdateMove compares both against the current movement and
    /// recomputes the heading only when either one changes.
    /// </summary>
    private NodePosition lastObservedGoal;

    /// <summary>
    /// Instance of visualPrefab under this transform. Setting visualPrefab to null makes the next
    /// UpdateVisual rebuild the instance even if the mapping returns the same prefab.
    /// </summary>
    private GameObject visualObject;
    private GameObject visualPrefab;
    /// <summary>
    /// GameObject of the first DashedMeshRenderer found in the visual. Its local position is the
    /// offset removed when placing the fleet on a docking slot.
    /// </summary>
    private GameObject meshObject;
    /// <summary>
    /// Effect children found by name in the visual. They stay null when the visual has no such
    /// child, and the FX coroutines then do nothing.
    /// </summary>
    private GameObject startEngineAnimationObject;
    private GameObject moveAnimationObject;
    /// <summary>
    /// Renderers of the current visual. They receive the encoded info color, and UpdateInvisibility
    /// rewrites it when the fleet's action status changes.
    /// </summary>
    private DashedMeshRenderer[] dashedMeshRenderers;

    /// <summary>
    /// Raised by NotifyVisibilityChanged when label visibility flips, or on every call with
    /// forceNotify.
    /// </summary>
    public event EventHandler OnVisibilityChanged;
    /// <summary>
    /// Raised at the end of Fleet_OnPortalUsed, after the fleet has been moved to the portal exit.
    /// </summary>
    public event EventHandler OnUsedPortal;

    #region HxFxEffects
    /// <summary>
    /// Portal effect materials spawned by Fleet_OnPortalPrepare. The two open materials play at
    /// once, and the two use materials play at the portal time.
    /// </summary>
    [SerializeField]
    private HxFxEvolverMaterial openDeparturePortalFxMaterial;
    [SerializeField]
    private HxFxEvolverMaterial useDeparturePortalFxMaterial;
    [SerializeField]
    private HxFxEvolverMaterial openArrivalPortalFxMaterial;
    [SerializeField]
    private HxFxEvolverMaterial useArrivalPortalFxMaterial;
    #endregion

    #region Audio
    /// <summary>
    /// Sounds posted by the audio coroutines, and only when the fleet belongs to the active
    /// player's empire at play time.
    /// </summary>
    [SerializeField]
    private AudioMaterial fleetStartMovementAudioMaterial;
    [SerializeField]
    private AudioMaterial teleportFleetDeparture;
    #endregion

    #region Vision
    /// <summary>
    /// Disk showing vision range. Ignite reparents it beside the fleet, and RefreshVisibility and
    /// UpdateVisionRange drive its active and hidden state.
    /// </summary>
    [SerializeField]
    private DiskRenderer visionDiskRenderer;
    #endregion

    #region Shaders properties id
    /// <summary>
    /// Lazily resolved shader property id, shared by every GalaxyFleet because the cache is static.
    /// </summary>
    public static int EncodedInfoColorMaterialPropertyId
    {
        get
        {
            // Resolved on the first read; later reads return the cached id.
            if (encodedInfoColorMaterialPropertyId == -1)
            {
                encodedInfoColorMaterialPropertyId = Shader.PropertyToID(EncodedInfoColorPropertyName);
            }

            return encodedInfoColorMaterialPropertyId;
        }
    }
    #endregion

    #region Visual for honor action
    /// <summary>
    /// Create the visual fx for honor action IFN
    /// </summary>
    protected void CreateOrRegenerateCitadelFXIFN()
    {
        // Does nothing if the FX object already exists, so repeated calls make at most one
        // instance. The slot transform is found by a deep name search once and cached in
        // honorFXContainer, which RefreshHonorActionVisuals shares.
        if (citadelFXObject == null)
        {
            if (honorFXContainer == null)
            {
                //HonorActionFleet_FxSlot is hard coded from Prefabs.GalaxyScene.GalaxyContent.Fleets.ClassGarrisonFleet

                honorFXContainer = transform.FindDeepChild("HonorActionFleet_FxSlot");
                Game.Assert(honorFXContainer != null, "{0} has no children named 'HonorActionFleet_FxSlot'", this.name);
            }

            // Renamed to the prefab name, because Instantiate would otherwise append "(Clone)".
            citadelFXObject = Instantiate(citadelFXPrefab);
            citadelFXObject.name = citadelFXPrefab.name;
            // Parented to the slot, with the local transform reset, so the effect sits exactly on
            // the slot and takes the slot's scale and rotation.
            citadelFXObject.transform.parent = honorFXContainer;
            citadelFXObject.transform.localPosition = Vector3.zero;
            citadelFXObject.transform.localScale = Vector3.one;
            citadelFXObject.transform.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Update the visuals for citadel
    /// </summary>
    protected void UpdateCitadelFXState()
    {
        // When the object is inactive, which is the case while the mesh is hidden, or when no
        // fleet is bound, the FX state is left as is until a later refresh from Fleet_Refreshed,
        // Fleet_CompositionChanged or a player change.
        if (!this.gameObject.activeInHierarchy || this.Fleet == null)
        {
            return;
        }

        // Ships that are not Motherships fail the as cast and are skipped. The scan stops at the
        // first citadel found, so the result only says whether at least one citadel exists.
        bool hasACitadel = false;
        // Gather all citadel that the fleet contains.
        for (int i = 0; i < this.Fleet.Ships.Count; i++)
        {
            Mothership mothership = this.Fleet.Ships[i] as Mothership;
            if (mothership == null)
            {
                continue;
            }

            if (mothership.HasACitadel)
            {
                hasACitadel = true;
                break;
            }
        }

        // Acts only when the shown state disagrees with the fleet, so calling this on every
        // refresh is cheap when nothing has changed.
        if (hasACitadel && citadelFXObject == null)
        {
            CreateOrRegenerateCitadelFXIFN();
        }
        else if (!hasACitadel && citadelFXObject != null)
        {
            DestroyCitadelFXObject();
        }
    }

    /// <summary>
    /// Destroy the visual fx for citadel
    /// </summary>
    protected void DestroyCitadelFXObject()
    {
        if (citadelFXObject != null)
        {
            // DestroyImmediate removes the object in the same frame, and the reference is cleared
            // so the next check recreates the FX if needed.
            DestroyImmediate(citadelFXObject);
            citadelFXObject = null;
        }
    }

    public void RefreshHonorActionVisuals()
    {
        // Inactive means the mesh is hidden (IsMeshVisible toggles this object), so hidden fleets
        // create no markers. RefreshVisibility calls this again right after changing mesh
        // visibility.
        if (!this.gameObject.activeInHierarchy)
        {
            return;
        }

        /* The FleetSummaryBox takes care of the following rule, dependent on whether the fleet is an
         * escort or a free fleet:
         * - Don't display honorAction box for escorts
         * - Don't display honorAction box if this is not the player empire's fleet
         * - Clear all HonorAction buffs if it's not our turn.
         * This means that we will not see honour actions of other empires */
        if (this.Fleet.Empire != playerControllerRepositoryService.ActivePlayerController.Empire)
        {
            // Fleets of other empires never show honor markers here, even when the simulation
            // reports honor actions for them.
            HideAllHonorFX();
            return;
        }

        // The two markers are independent. For example, a fleet with a visible honor action that
        // is not kamikaze shows the action marker and hides the kamikaze marker.
        bool hasHonorAction = Fleet.HasVisibleHonorAction;
        bool isKamikaze = Fleet.IsKamikaze;

        if (!hasHonorAction && !isKamikaze)
        {
            HideAllHonorFX();
            return;
        }
        
        // Same cached deep search as in CreateOrRegenerateCitadelFXIFN; whichever runs first fills
        // honorFXContainer.
        if (honorFXContainer == null)
        {
            //HonorActionFleet_FxSlot is hard coded from Prefabs.GalaxyScene.GalaxyContent.Fleets.ClassGarrisonFleet
            honorFXContainer = transform.FindDeepChild("HonorActionFleet_FxSlot");
            Game.Assert(honorFXContainer != null, "{0} has no children named 'HonorActionFleet_FxSlot'", this.name);
        }

        if (hasHonorAction)
        {
            // Unity's bool conversion is also false for a destroyed object, so a marker destroyed
            // elsewhere is instantiated again instead of being reused.
            if (!honorActionObject)
            {
                // Created at the slot's pose and parented to it; the scale is then reset so the
                // marker ignores the prefab's own scale.
                honorActionObject = Instantiate(honorActionPrefab, honorFXContainer.position, honorFXContainer.rotation, honorFXContainer);
                honorActionObject.transform.localScale = Vector3.one;
            }

            honorActionObject.SetActive(true);
        }
        else if (honorActionObject != null && honorActionObject.activeInHierarchy)
        {
            honorActionObject.SetActive(false);
        }

        if (isKamikaze)
        {
            if (!honorKamikazeObject)
            {
                honorKamikazeObject = Instantiate(honorKamikazePrefab, honorFXContainer.position, honorFXContainer.rotation, honorFXContainer);
                honorKamikazeObject.transform.localScale = Vector3.one;
            }

            honorKamikazeObject.SetActive(true);
        }
        else if (honorKamikazeObject != null && honorKamikazeObject.activeInHierarchy)
        {
            honorKamikazeObject.SetActive(false);
        }
    }

    /// <summary>
    /// Deactivates the markers but keeps them, so the next RefreshHonorActionVisuals reactivates
    /// them without instantiating again.
    /// </summary>
    private void HideAllHonorFX()
    {
        if (honorActionObject != null && honorActionObject.activeInHierarchy)
        {
            honorActionObject.SetActive(false);
        }

        if (honorKamikazeObject != null && honorKamikazeObject.activeInHierarchy)
        {
            honorKamikazeObject.SetActive(false);
        }
    }

    /// <summary>
    /// The disk is redrawn only when its radius changes or when it was hidden. For example, an
    /// effect zone growing from 2 to 3 triggers one Draw, and an unchanged radius keeps the
    /// existing mesh.
    /// </summary>
    private void UpdateHonorZoneRadius()
    {
        if (honorZoneDiskRenderer != null)
        {
            float honorZoneRadius = 0f;
            // The as cast yields null if the active empire is not an Empire, and the ownership
            // test below then fails.
            Empire playerEmpire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;

            // Honor Zone must be visible only for own fleet with active effect zone
            if (this.Fleet != null && this.Fleet.EffectZone != null && this.Fleet.Empire == playerEmpire)
            {
                honorZoneRadius = this.Fleet.EffectZone.EffectZoneRadius;
                // Exact float comparison: any change of EffectZoneRadius causes a redraw with the
                // empire color.
                if (honorZoneDiskRenderer.Radius != honorZoneRadius || honorZoneDiskRenderer.Hidden)
                {
                    honorZoneDiskRenderer.Color = this.Fleet.Empire.Color;
                    honorZoneDiskRenderer.Radius = honorZoneRadius;
                    honorZoneDiskRenderer.Hidden = false;
                    honorZoneDiskRenderer.Draw();
                }

                // Enabling is kept apart from redrawing, because a renderer with an unchanged
                // radius may still be disabled.
                if (!honorZoneDiskRenderer.enabled)
                {
                    honorZoneDiskRenderer.enabled = true;
                }
            }
            else // No Effect, don't display
            {
                // Hiding does not redraw, so the old radius is kept. A later show at the same
                // radius still redraws because Hidden is true.
                honorZoneDiskRenderer.Hidden = true;
            }
        }
    }

    #endregion

    #region impl

    /// <summary>
    /// Phase of the current transition; see transitionState for how it pairs with
    /// moveTransitionData.
    /// </summary>
    private enum TransitionState
    {
        NotInTransition,
        InTransition,
        TransitionFinished,
    }

    #endregion

    #region typedefs

    /// <summary>
    /// Important for animated elements which are within the GalaxyFleet prefab.
    /// </summary>
    private enum TransitionType
    {
        /// <summary>
        /// When a docking-slot transition ends, UpdateMove stops it and refreshes visibility. A
        /// lane-start transition instead stays as TransitionFinished until OnPrepareMove or
        /// OnAfterMove replaces or stops it.
        /// </summary>
        TransitionToDockingSlot,
        TransitionToLaneStart
    }

    /// <summary>
    /// Chooses the status color target pushed by UpdateShipStatus: white for defaultView, cyan for
    /// Overview.
    /// </summary>
    public enum ViewTypeEnum
    {
        defaultView, Overview
    }

    /// <summary>
    /// Created by OnPrepareMove for each move and cleared by OnAfterMove and ResetPosition.
    /// GeneratePathfindingRendererData reads it while a move is pending.
    /// </summary>
    private class MoveData
    {
        /// <summary>
        /// Point on the lane reached at the move's arrival progress. For example, progress 0.5 is
        /// the midpoint between the two lane ends, and a portal move uses 1, which is the far lane
        /// end.
        /// </summary>
        public Vector3 Destination;

        /// <summary>
        /// The movement points the fleet has before the move.
        /// </summary>
        public float MovementPointsAtStart;
    }

    private class MoveTransitionData
    {
        public TransitionType Type;
        public BezierPathDetailedInterpolation Path;
        /// <summary>
        /// Distance already travelled along the curve. It is negative while the fleet is still on
        /// the straight approach to the first control point, and starts at minus that approach
        /// distance.
        /// </summary>
        public float PathPosition;
        /// <summary>
        /// Used only while PathPosition is negative, to set the direction of the straight approach
        /// segment.
        /// </summary>
        public Vector3 FleetPositionAtTransitionStart;

        /// <summary>
        /// Start shown by the path renderer during a lane-start transition; it stays null when the
        /// transition replaced a cancelled one.
        /// </summary>
        public GalaxyPosition? StartPositionForPathRendering;

        /// <summary>
        /// Both times are on the Game.Time clock; UpdateMove maps the elapsed fraction of this
        /// window onto the curve length.
        /// </summary>
        public double TransitionStartTime;
        public double TransitionEndTime;
    }

    #endregion

    #region dynamic properties

    /// <summary>
    /// Returns true if the fleet is playing a transition, false if not.
    /// </summary>
    public bool IsPlayingTransition
    {
        // Still true after a lane-start transition has finished, because the data is kept until
        // StopTransition.
        get { return moveTransitionData != null; }
    }

    /// <summary>
    /// Returns true if the transition was gone all the way through to its destination.
    /// </summary>
    public bool IsTransitionFinished
    {
        get { return this.transitionState == TransitionState.TransitionFinished; }
    }

    /// <summary>
    /// Returns true if a check decides the fleet is to be considered as docked. Which might or
    /// might not be the case simulation-wise.
    /// </summary>
    public bool IsVisuallyDocked
    {
        // Docked in the simulation and not playing or holding any transition. A fleet waiting at a
        // lane start after a finished transition therefore counts as undocked for labels and path
        // rendering.
        get { return this.Fleet.Position.IsInOrbit && !IsPlayingTransition; }
    }

    #endregion

    #region GalaxyEntity

    /// <summary>
    /// Binds the view to the entity once base ignition has finished. Services are fetched before
    /// the first RefreshVisibility, which depends on the player controller service. The visual is
    /// built before the visibility and FX refreshes so that meshObject and the renderers exist when
    /// those run.
    /// </summary>
    public override IEnumerator Ignite(IGameEntity gameEntity)
    {
        yield return base.Ignite(gameEntity);

        // Going through the setter subscribes the simulation events at once; a non-Fleet entity
        // stops ignition with an exception.
        this.Fleet = gameEntity as Fleet;
        if (this.Fleet == null)
        {
            throw new InvalidOperationException("The game entity is not a Fleet.");
        }

        // Start at the simulated position; orbit docking below may move the view onto a slot.
        this.Transform.position = this.Fleet.GalaxyPosition;
        this.transitionState = TransitionState.NotInTransition;

        // Loaded before any FixedUpdate can call GetMoveSmoothingFactor, which depends on these
        // bounds.
        this.RetrieveMovementRegistryValues();

        this.positioningService = Services.GetService<IPositioningService>();
        View.AssertNotNull(this.positioningService);
        this.pathfindingService = Services.GetService<IPathfindingService>();
        View.AssertNotNull(this.pathfindingService);
        this.fleetTrajectoryComputingService = Services.GetService<IFleetTrajectoryComputingService>();
        Game.AssertNotNull(this.fleetTrajectoryComputingService);
        this.galaxyEntityFactory = Services.GetService<IGalaxyEntityFactoryService>();
        View.AssertNotNull(this.galaxyEntityFactory);

        this.playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        Game.AssertNotNull(this.playerControllerRepositoryService);
        // Unsubscribed in Release; the handler refreshes visibility, FX and position when the
        // active player changes.
        this.playerControllerRepositoryService.ActivePlayerControllerChange += IPlayerControllerRepositoryService_ActivePlayerControllerChange;

        // Both disks are moved under the fleet's parent. Deactivating this object to hide the mesh
        // therefore does not also deactivate them, and they do not inherit its rotation or scale.
        this.visionDiskRenderer.transform.name = "Fleet(" + this.Fleet.GUID + ") Vision";
        this.visionDiskRenderer.transform.parent = this.transform.parent;
        this.visionDiskRenderer.transform.position = this.Fleet.Position.GalaxyPosition;

        this.honorZoneDiskRenderer.transform.name = "Fleet(" + this.Fleet.GUID + ") HonorZone";
        this.honorZoneDiskRenderer.transform.parent = this.transform.parent;
        this.honorZoneDiskRenderer.transform.position = this.Fleet.Position.GalaxyPosition;

        // register color in color evolution service
        this.colorEvolutionService = Cyrotor.Unity.Graphics.Services.GetService<IGPUColorEvolutionService>(5);
        // Registered as opaque white, matching the defaultView target used by UpdateShipStatus.
        this.statusColorIndex = colorEvolutionService.RegisterColorSlot(new Color32(255, 255, 255, 255));

        // find orbit and dock if exists
        GameNode orbit = this.Fleet.Position.GetOrbit();
        // Docking only happens when the orbit node's view object exists and has a GalaxyNode;
        // otherwise the fleet stays at its simulated position.
        if (orbit != null)
        {
            IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
            View.AssertNotNull(galaxyEntityFactoryService);

            GameObject orbitGameObject = null;
            if (galaxyEntityFactoryService.TryGetValue(orbit.GUID, out orbitGameObject))
            {
                GalaxyNode galaxyNode = orbitGameObject.GetComponent<GalaxyNode>();
                if (galaxyNode != null)
                {
                    galaxyNode.FleetDockingController.DockGalaxyEntity(this);
                }
            }
        }

        // UpdateVisual creates meshObject and the renderers, which the docking-slot and encoding
        // code read. The refreshes after it then decide label and mesh visibility, the honor
        // markers and the citadel FX.
        this.UpdateVisual();
        this.RefreshVisibility();
        this.RefreshHonorActionVisuals();
        this.UpdateCitadelFXState();
    }

    public override void Release(GalaxyEntity.UnbindType unbindType)
    {
        // A fleet released while its label is shown lets the label go first.
        if (this.IsLabelVisible)
        {
            // Clears the flag before unregistering, so a later RefreshVisibility cannot unregister
            // the fleet a second time.
            this.IsLabelVisible = false;
            Services.GetService<IVisibleGalaxyFleetRepositoryService>().Unregister(this);
        }

        // The setter removes every simulation event handler from the old fleet.
        this.Fleet = null;

        if (this.playerControllerRepositoryService != null)
        {
            this.playerControllerRepositoryService.ActivePlayerControllerChange -= IPlayerControllerRepositoryService_ActivePlayerControllerChange;
            this.playerControllerRepositoryService = null;
        }

        this.positioningService = null;
        this.pathfindingService = null;
        this.fleetTrajectoryComputingService = null;
        this.galaxyEntityFactory = null;

        // free color slot in color evolution service
        if (this.colorEvolutionService != null)
        {
            // Returns the slot to the service and marks the index as free.
            this.colorEvolutionService.FreeColorSlot(this.statusColorIndex);
            this.statusColorIndex = -1;
        }

        this.colorEvolutionService = null;

        if (this.CursorTarget != null)
        {
            this.CursorTarget.Release();
        }

        // The disks were reparented away from this object in Ignite, so destroying this object
        // would not remove them; they are destroyed here.
        if (this.visionDiskRenderer != null)
        {
            this.visionDiskRenderer.Release();
            DestroyImmediate(this.visionDiskRenderer.gameObject);
            this.visionDiskRenderer = null;
        }

        if (this.honorZoneDiskRenderer != null)
        {
            this.honorZoneDiskRenderer.Release();
            DestroyImmediate(this.honorZoneDiskRenderer.gameObject);
            this.honorZoneDiskRenderer = null;
        }

        this.dashedMeshRenderers = null;

        // Base release runs last, after this class has dropped its own subscriptions and objects.
        base.Release(unbindType);
    }

    #endregion

    #region IPathfindingRendererDataProvider members

    /// <summary>
    /// Selects the start-position override and the movement points for the path renderer. A docked
    /// fleet with a pending move gives the partial-move destination and the points before the move.
    /// Docked without a move, it gives the docking slot position or null. During a lane-start
    /// transition it gives the saved transition start. A moving fleet gives no override, and -1
    /// stands for no movement-point value.
    /// </summary>
    public PathfindingRendererData GeneratePathfindingRendererData()
    {
        PathfindingRendererData data = null;

        if (this.IsVisuallyDocked)
        {
            if (this.moveData != null)
            {
                data = new PathfindingRendererData(this.Fleet.GeneratePathfindingData(), (GalaxyPosition)this.moveData.Destination, this.moveData.MovementPointsAtStart);
            }
            else
            {
                // Fleet may be docked but not to any real node. (Like a node of an empire we don't have docks at, it's visible because of viral jump etc.)
                DockingSlotCursorTarget dockingSlot = this.GetDockingSlot(this.Fleet.GetGameNode());
                // The slot can be null when the node's docking controller offers no slot; the
                // renderer then gets no override position.
                if (dockingSlot != null)
                {
                    Vector3 position;
                    Quaternion orientation;
                    this.GetDockingSlotPositionAndOrientation(dockingSlot, out position, out orientation);
                    data = new PathfindingRendererData(this.Fleet.GeneratePathfindingData(), (GalaxyPosition)position, -1);
                }
                else
                {
                    data = new PathfindingRendererData(this.Fleet.GeneratePathfindingData(), null, -1);
                }
            }
        }
        else if (this.IsPlayingTransition && this.moveTransitionData.Type == TransitionType.TransitionToLaneStart && this.transitionState == TransitionState.InTransition)
        {
            // In the beginning of a movement, we need to use the initial position instead of the current one.
            data = new PathfindingRendererData(this.Fleet.GeneratePathfindingData(), this.moveTransitionData.StartPositionForPathRendering, -1);
        }
        else if (this.moveData != null)
        {
            data = new PathfindingRendererData(this.Fleet.GeneratePathfindingData(), null, this.moveData.MovementPointsAtStart);
        }
        else
        {
            data = new PathfindingRendererData(this.Fleet.GeneratePathfindingData(), null, -1);
        }

        return data;
    }

    #endregion

    /// <summary>
    /// Major method for moving/transitioning/idling etc.
    /// Must be called in FixedUpdate only.
    /// </summary>
    private void UpdateMove()
    {
        // Run once per FixedUpdate. While a transition is playing it drives the transform from the
        // curve; otherwise it eases the transform toward the simulated position.
        switch (this.transitionState)
        {
            case TransitionState.InTransition:
                {
                    // Game.Time is the clock for both the transition window and elapsed time; an
                    // end at or before the start finishes the transition at once.
                    double elapsedTime = Game.Time - this.moveTransitionData.TransitionStartTime;
                    double duration = this.moveTransitionData.TransitionEndTime - this.moveTransitionData.TransitionStartTime;

                    bool isTransitionOver = duration <= 0;

                    if (!isTransitionOver && elapsedTime > 0)
                    {
                        // The target distance grows linearly with time. For example, on a curve of
                        // length 2 with a 1 s window, 0.25 s in gives a target of 0.5, clamped to
                        // the range 0 to 2.
                        float pathLength = this.moveTransitionData.Path.CurveLength;

                        float speed = (float)(elapsedTime * pathLength / duration);

                        speed = Mathf.Clamp(speed, 0, pathLength);

                        // Only a fraction of the gap to the target is covered per step, which
                        // smooths the motion. With position 0.3, target 0.5 and factor 0.09, the
                        // step is 0.018, and the lower bound stops it falling below
                        // MinTransitionSpeed times the fixed step.
                        float totalRange = speed - this.moveTransitionData.PathPosition;
                        float newRangeCompleted = totalRange * this.GetMoveSmoothingFactor();
                        newRangeCompleted = Mathf.Clamp(newRangeCompleted, GalaxyFleet.MinTransitionSpeed * Time.fixedDeltaTime, totalRange);

                        float pathPosition = this.moveTransitionData.PathPosition + newRangeCompleted;

                        this.moveTransitionData.PathPosition = pathPosition;
                        // Landing within MovePrecision of the curve end counts as arrival; the
                        // block below then snaps the fleet exactly onto the end.
                        if (pathLength - pathPosition < MovePrecision)
                        {
                            isTransitionOver = true;
                        }
                        else if (pathPosition < 0) // we are just on the way to actual transition start, at first path node
                        {
                            // get position of first path node
                            Vector3 pathPos = (Vector3)this.moveTransitionData.Path.ControlPoints[0];
                            // calc shift
                            Vector3 fleetShift = pathPos - this.moveTransitionData.FleetPositionAtTransitionStart;
                            // For a negative path position the fleet sits on the straight line
                            // into the first control point, that far before it. For example, -0.3
                            // places it 0.3 units short of the first node, facing along the
                            // approach.
                            fleetShift.Normalize();
                            // set position and orientation
                            Transform.position = pathPos + fleetShift * pathPosition;
                            Transform.rotation = Quaternion.LookRotation(fleetShift, Vector3.up);
                        }
                        else
                        {
                            Vector3 position = Vector3.zero;
                            Quaternion orientation = Quaternion.identity;
                            // Curve sampling by distance returns both position and orientation for
                            // the fleet transform.
                            this.moveTransitionData.Path.GetCurvePositionAndRotation(pathPosition, ref position, ref orientation);
                            this.Transform.position = position;
                            this.Transform.rotation = orientation;
                        }
                    }

                    if (isTransitionOver)
                    {
                        // set transform to precisely the last node of the path
                        Transform.position = (Vector3)this.moveTransitionData.Path.ControlPoints[this.moveTransitionData.Path.ControlPoints.Count - 1];
                        Transform.rotation = (Quaternion)this.moveTransitionData.Path.FinalRotation;

                        // A docking transition is cleared at once and visibility refreshed, since
                        // the fleet now counts as docked. A lane-start transition is held as
                        // finished until the next move event.
                        this.transitionState = TransitionState.TransitionFinished;
                        if (this.moveTransitionData.Type == TransitionType.TransitionToDockingSlot)
                        {
                            this.StopTransition();
                            this.RefreshVisibility();
                        }
                    }
                    break;
                }
            case TransitionState.TransitionFinished:
            case TransitionState.NotInTransition:
                {
                    // Follows the simulation whenever it reports a valid movement; when there is
                    // none, the transform is left untouched.
                    Movement movement = this.Fleet.Position.Movement;
                    View.AssertNotNull(movement);
                    if (movement.IsValid)
                    {
                        Vector3 goalPosition = this.Fleet.Position.GalaxyPosition;
                        Vector3 currentPosition = this.Transform.position;
                        Vector3 movementVector = goalPosition - currentPosition;

                        Vector3 nextPosition;
                        // Within MovePrecision the fleet snaps onto the goal. For example, 0.004
                        // away gives 0.000016, below 0.000025, so it snaps. Farther away it covers
                        // the smoothing fraction of the gap each step.
                        if (movementVector.sqrMagnitude > SqrMovePrecision)
                        {
                            nextPosition = currentPosition + movementVector * this.GetMoveSmoothingFactor();
                        }
                        else
                        {
                            nextPosition = goalPosition;
                        }

                        // Writes only on change, keeping the vision and honor disks on the fleet
                        // while it moves.
                        if (nextPosition != currentPosition)
                        {
                            this.Transform.position = nextPosition;
                            this.visionDiskRenderer.transform.position = nextPosition;
                            this.honorZoneDiskRenderer.transform.position = nextPosition;
                        }

                        // The heading is recomputed only when the movement's start or goal node
                        // changes, so per-step easing never fights the rotation.
                        if (this.lastObservedStart != movement.Start || this.lastObservedGoal != movement.Goal)
                        {
                            this.lastObservedStart = movement.Start;
                            this.lastObservedGoal = movement.Goal;

                            GalaxyPosition start2DPosition = this.positioningService.Get3DPosition(movement.Start);
                            GalaxyPosition goal2DPosition = this.positioningService.Get3DPosition(movement.Goal);
                            float xMovement = goal2DPosition.X - start2DPosition.X;
                            float yMovement = goal2DPosition.Y - start2DPosition.Y;

                            // atan2 of the node offset, converted from radians to degrees, becomes
                            // a yaw of 90 minus the angle. For example, an offset along +X gives
                            // angle 0 and yaw 90, and an offset along +Y gives angle 90 and yaw 0.
                            float angle = Mathf.Atan2(yMovement, xMovement) * 57.29578f;

                            this.Transform.eulerAngles = new Vector3(0f, 90f - angle, 0f);
                        }
                    }

                    break;
                }
        }
    }


    /// <summary>
    /// Initializes all data necessary for a fleet to play a transition and start it.
    /// </summary>
    private void OnPrepareMove(Fleet fleet, double estimatedTimeOfDeparture, NodePosition start, NodePosition goal, float arrivalProgress)
    {
        View.AssertNotNull(fleet);
        View.Assert(fleet == this.Fleet);
        View.AssertNotNull(this.positioningService);

        // startPosition is the node centre, used as the arc pivot. The two movement positions are
        // the lane ends at the start and goal nodes, each taken toward the other node.
        FleetPosition fleetPosition = fleet.Position;
        Vector3 startPosition = this.positioningService.Get3DPosition(start);
        Vector3 startMovementPosition = this.positioningService.GetMovementStartPosition(start, goal);
        Vector3 goalMovementPosition = this.positioningService.GetMovementStartPosition(goal, start);

        // Current position
        Vector3 currentPosition = this.Transform.position;

        Vector3 nodePosition = startMovementPosition;
        Quaternion nodeRotation = this.Transform.rotation;
        Quaternion gotoWhgRot = Quaternion.LookRotation(goalMovementPosition - startMovementPosition, Vector3.up);
        // Point reached at the arrival progress along the lane. For example, 0.25 gives a quarter
        // of the way from the start lane end to the goal lane end; it is stored as the move
        // destination.
        Vector3 destinationPartialMove = startMovementPosition + (goalMovementPosition - startMovementPosition) * arrivalProgress;

        // Initialize new MoveData
        this.moveData = new MoveData()
        {
            Destination = destinationPartialMove,
            MovementPointsAtStart = this.Fleet.CurrentMovementPoints
        };

        // Movement is initiated at position 0 (meaning t ~= 0)
        if (!fleetPosition.Movement.IsValid || fleetPosition.Movement.Progress == 0)
        {
            // Progress 0, or no valid movement, means the move has not left yet, so a lane-start
            // transition is planned. A move already under way skips that and drops any transition.
            float startDelay = GoToFleetAction.FleetStartDelay;
            // FX and sound are scheduled only for a visible mesh. Engine FX start the start delay
            // before departure, and the sound plays at departure.
            if (this.IsMeshVisible)
            {
                double fxStartTime = estimatedTimeOfDeparture - startDelay;

                Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.PlayFXOnObjectAtTime(this.startEngineAnimationObject, fxStartTime), null);

                Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.PlayFXOnObjectAtTime(this.moveAnimationObject, fxStartTime), null);

                Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.PlayStartMovementSoundAtTime(estimatedTimeOfDeparture), null);
            }

            double currentTime = Game.Time;
            // The transition must end before departure. For example, departure at 10.0 with a
            // start delay of 0.5 gives 10.0 - 0.2 - 0.5 = 9.3.
            double fleetDepartureTime = estimatedTimeOfDeparture - TransitionTimeMargin - startDelay;

            bool oldTransitionCancelled = false;
            // transition, maybe beginning from other node and towards a still newer node, but this is being taken care of,
            // because |currentPosition| of the moving fleet is used.
            if (this.IsPlayingTransition == true)
            {
                // If the running transition ends somewhere other than this lane start, it is
                // replaced. If it ends at the same place but later than the new departure, only
                // its end time is pulled in.
                Vector3 lastScheduledPlannedPosition = this.moveTransitionData.Path.ControlPoints[this.moveTransitionData.Path.ControlPoints.Count - 1];
                if (lastScheduledPlannedPosition != nodePosition) // heading to new destination
                {
                    oldTransitionCancelled = true;
                }
                else if (fleetDepartureTime < this.moveTransitionData.TransitionEndTime)
                {
                    // the running transition heads to the same lane start, make it end by the departure
                    this.moveTransitionData.TransitionEndTime = fleetDepartureTime;
                }
            }

            // simple transition case
            if (this.IsPlayingTransition == false || oldTransitionCancelled == true)
            {
                // ensure that the transition does not end in the past
                if (fleetDepartureTime < currentTime)
                {
                    // Clamping to now keeps the time window from ending in the past, so UpdateMove
                    // never sees a negative duration for a fresh transition.
                    fleetDepartureTime = currentTime;
                }
                // we are moving to some new node
                View.AssertNotNull(this.fleetTrajectoryComputingService);
                // Control points for a turn around the start node, from the current pose to the
                // lane start facing along the lane, so the path does not cut straight through the
                // node.
                List<Vector3> additionalControlPoints = this.fleetTrajectoryComputingService.ComputeControlPointsForArcAroundNode(
                    startPosition, currentPosition, nodePosition, nodeRotation, gotoWhgRot, UTurnMaxAngle, UTurnRadius, AngleMinPrecision);
                // Current position is passed as both current and start, so the new transition
                // begins at path position 0. The override flag keeps the cancelled transition's
                // start out of path rendering.
                this.StartTransition(TransitionType.TransitionToLaneStart, currentTime, fleetDepartureTime, currentPosition,
                    currentPosition, nodeRotation, nodePosition, gotoWhgRot, additionalControlPoints, oldTransitionCancelled);
            }
            // the running transition already heads to the lane start: end it if it has finished
            else if (this.IsTransitionFinished == true)
            {
                // The transition already reached this lane start, so it is cleared and the fleet
                // goes back to following the simulated position.
                this.StopTransition();
            }
        }
        else // End Move
        {
            // Progress above 0 means the fleet is already on the lane; any transition is dropped
            // so UpdateMove eases toward the simulated position.
            this.StopTransition();
        }
    }

    /// <summary>
    /// Called when the fleet has terminated its last movement. Final position is reached.
    /// </summary>
    private void OnAfterMove(Fleet fleet)
    {
        Game.AssertNotNull(fleet);
        Game.Assert(fleet == this.Fleet);

        // Current position
        Vector3 currentPosition = this.Transform.position;

        // If fleet reached a node
        if (!fleet.Position.IsInMovement)
        {
            // Compute all transition parameters
            this.StopFXOnObject(this.moveAnimationObject);
            // Centre of the orbit node, the pivot for the turn out of the arrival point.
            Vector3 orbitPosition = (Vector3)this.Fleet.Position.GetOrbit().GalaxyPosition;
            double currentTime = Game.Time;
            // Base transition time divided by the speed multiplier. For example, a 1.0 s base at
            // multiplier 2 lasts 0.5 s; a zero or negative multiplier leaves the base unchanged.
            float transitionAnimationBaseTime = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(GoToFleetAction.FleetBaseTransitionTimeRegistryKey);
            float speedMultiplier = FleetAction.FleetSpeedMultiplier;
            if (speedMultiplier > 0)
            {
                transitionAnimationBaseTime /= speedMultiplier;
            }

            double fleetTransitionEndTime = Game.Time + transitionAnimationBaseTime;
            // A pending move starts the transition at its recorded destination rather than at the
            // current transform.
            Vector3 transitionStartingPosition = (moveData != null) ? moveData.Destination : this.Transform.position;    // Takes partial move into account, if any
            Quaternion startRotation = this.Transform.rotation;
            Vector3 targetPosition;
            Quaternion targetRotation;

            // Stays infinite when there is no path or no next node, which the check below treats
            // as "cannot continue" and docks the fleet.
            float remainingPathCost = float.PositiveInfinity;
            if (fleet.Path != null && fleet.Path.PathPositions != null)
            {
                NodePosition nextNodePosition = NodePosition.Invalid;
                // Takes the first path entry that differs from the fleet's current node, because
                // the path can still list the node it is standing on.
                for (int i = 0; i < fleet.Path.PathPositions.Length; i++)
                {
                    NodePosition pathPosition = fleet.Path.PathPositions[i];
                    // Skip if we're allready there
                    if (pathPosition == fleet.NodePosition)
                    {
                        continue;
                    }

                    // Find first position that isn't us
                    nextNodePosition = pathPosition;
                    break;
                }

                if (nextNodePosition != NodePosition.Invalid)
                {
                    View.AssertNotNull(this.pathfindingService);
                    PathfindingRequestSettings settings = fleet.Path.Settings;
                    // The path may not be up-to-date with what the pathfinding should take into account
                    settings.IgnoredClosedBorderBits = fleet.GetPathfindingIgnoredClosedBordersBits();
                    remainingPathCost = this.pathfindingService.GetTransitionCost(fleet.GeneratePathfindingData(), fleet.NodePosition, nextNodePosition, settings).Cost;
                }
            }

            TransitionType transitionType;
            // The fleet docks when intercepted, when it has no path, when it is at the
            // destination, when it is out of movement points, or when the next step costs
            // infinity. Otherwise it heads to the start of the next lane.
            if (fleet.HasBeenIntercepted || fleet.Path == null || fleet.Path.Destination == fleet.NodePosition || this.Fleet.CurrentMovementPoints <= 0 || float.IsInfinity(remainingPathCost))
            {
                GameNode orbitNode = this.Fleet.Position.GetOrbit();
                DockingSlotCursorTarget dockingSlot = this.GetDockingSlot(orbitNode);
                View.AssertNotNull(dockingSlot);
                this.GetDockingSlotPositionAndOrientation(dockingSlot, out targetPosition, out targetRotation);
                // The docking slot pose is turned 180 degrees about up, so the transition ends
                // facing the opposite way.
                targetRotation *= Quaternion.AngleAxis(180f, Vector3.up);
                transitionType = TransitionType.TransitionToDockingSlot;
            }
            else
            {
                View.AssertNotNull(this.positioningService);
                NodePosition currentNodePosition = fleet.Position.NodePosition;
                NodePosition otherNodePosition;
                // An invalid Next means the destination is the next node, so the lane is built
                // toward it.
                if (fleet.Path.Next == NodePosition.Invalid)
                {
                    otherNodePosition = fleet.Path.Destination;
                }
                else
                {
                    otherNodePosition = fleet.Path.Next;
                }
                // Lane start at the current node toward the other node, with the orientation along
                // the lane.
                targetPosition = this.positioningService.GetMovementStartPosition(currentNodePosition, otherNodePosition);
                Vector3 otherPosition = this.positioningService.GetMovementStartPosition(otherNodePosition, currentNodePosition);
                targetRotation = Quaternion.LookRotation(otherPosition - targetPosition, Vector3.up);
                transitionType = TransitionType.TransitionToLaneStart;
            }

            Game.AssertNotNull(this.fleetTrajectoryComputingService);
            // not started any differently so it is an ordinary transition and we can add some additional control points.
            List<Vector3> additionalControlPoints = this.fleetTrajectoryComputingService.ComputeControlPointsForArcAroundNode(orbitPosition, transitionStartingPosition, targetPosition, startRotation, targetRotation, UTurnMaxAngle, UTurnRadius, AngleMinPrecision);
            // If the partial-move destination differs from the transform, StartTransition turns
            // the gap into a negative starting path position that UpdateMove covers first.
            StartTransition(transitionType, currentTime, fleetTransitionEndTime, currentPosition, transitionStartingPosition, startRotation, targetPosition, targetRotation, additionalControlPoints);
        }

        //reset move data
        this.moveData = null;
    }

    /// <summary>
    /// Snaps the view straight onto the simulated state, discarding any transition and pending
    /// move. It is used after teleports, aborts and visibility gains, where easing would show a
    /// visible jump.
    /// </summary>
    private void ResetPosition()
    {
        Fleet fleet = this.Fleet;
        Game.AssertNotNull(fleet);

        this.StopTransition();

        this.moveData = null;

        // Update Fleet Transform
        this.Transform.position = this.Fleet.GalaxyPosition;
        if (fleet.Position.IsInOrbit)
        {
            // In orbit the fleet sits on its docking slot; the pose comes from
            // GetDockingSlotPositionAndOrientation, so it depends on meshObject.
            DockingSlotCursorTarget dockingSlot = this.GetDockingSlot(this.Fleet.Position.GetOrbit());
            View.AssertNotNull(dockingSlot);
            Vector3 position;
            Quaternion orientation;
            this.GetDockingSlotPositionAndOrientation(dockingSlot, out position, out orientation);

            // The docking position from the docking slot is computed from the dockable.
            this.Transform.position = position;
            this.Transform.rotation = orientation;

            // The vision disk marks the orbit node's centre, not the slot the mesh sits on.
            this.visionDiskRenderer.transform.position = fleet.Position.GetOrbit().GalaxyPosition;
        }
        else
        {
            Movement movement = fleet.Position.Movement;
            View.AssertNotNull(movement);
            if (!movement.IsValid)
            {
                // Neither in orbit nor moving: the error is logged and the method returns before
                // the disks are moved.
                View.LogError("{0} is not in orbit but is not moving either...", fleet);
                return;
            }

            View.AssertNotNull(this.positioningService);
            GalaxyPosition fromPos = this.positioningService.Get3DPosition(movement.Start);
            GalaxyPosition toPos = this.positioningService.Get3DPosition(movement.Goal);

            Vector2 movementVector = toPos - fromPos;
            float angle = Mathf.Atan2(movementVector.y, movementVector.x) * 57.29578f;

            // Same heading rule as UpdateMove: yaw is 90 minus the node-to-node angle in degrees.
            this.Transform.eulerAngles = new Vector3(0, 90 - angle, 0);
            this.Transform.position = fleet.GalaxyPosition;
            this.visionDiskRenderer.transform.position = this.Transform.position;
        }

        // The honor zone disk follows the vision disk in both branches.
        this.honorZoneDiskRenderer.transform.position = this.visionDiskRenderer.transform.position;
    }

    private void StartTransition(TransitionType transitionType, double startTime, double endTime, Vector3 currentPosition, Vector3 startPosition, Quaternion startOrientation, Vector3 endPosition, Quaternion endOrientation, List<Vector3> additionalControlPoints = null, bool overrideOldTransition = false)
    {
        // Control points are ordered start, then any arc points, then end. The curve and its end
        // orientation are built at once, so UpdateMove can sample it from the first step.
        List<SerializableVector3> controlPoints = new List<SerializableVector3>();
        controlPoints.Add(new SerializableVector3(startPosition));
        if (additionalControlPoints != null)
        {
            for (int i = 0; i < additionalControlPoints.Count; i++)
            {
                controlPoints.Add(new SerializableVector3(additionalControlPoints[i]));
            }
        }
        controlPoints.Add(new SerializableVector3(endPosition));
        BezierPathDetailedInterpolation interpolation = new BezierPathDetailedInterpolation();
        interpolation.SetConstructionParameters(controlPoints, GalaxyFleet.BezierPathPrecision, startOrientation, endOrientation);
        View.Assert(interpolation.AreConstructionParametersValid);
        interpolation.BuildCurve();

        // Delta of path position (default 0)
        float deltaPathPosition = (startPosition - currentPosition).magnitude;
        if (deltaPathPosition < MovePrecision)
        {
            deltaPathPosition = 0;
        }

        // Starts empty; the saved start is dropped when this transition overrides one that was
        // cancelled.
        GalaxyPosition? startPositionForPathRendering = new GalaxyPosition?();

        // We need to save the transition's start position in case this gets cancelled.
        if (!overrideOldTransition)
        {
            startPositionForPathRendering = (GalaxyPosition)startPosition;
        }

        moveTransitionData = new MoveTransitionData()
        {
            Type = transitionType,
            Path = interpolation,
            PathPosition = -deltaPathPosition, // Start of travel adds path distance from current position before the first node.
            FleetPositionAtTransitionStart = currentPosition,
            TransitionStartTime = startTime,
            TransitionEndTime = endTime,
            StartPositionForPathRendering = startPositionForPathRendering,
        };

        // Setting the state last means UpdateMove only sees InTransition once the data is
        // complete.
        transitionState = TransitionState.InTransition;
    }

    private void StopTransition()
    {
        // Clears the transition; IsPlayingTransition becomes false and UpdateMove falls back to
        // following the simulation.
        moveTransitionData = null;
        transitionState = TransitionState.NotInTransition;
    }

    public void AbortTransition()
    {
        // Acts only while a transition is running; a finished lane-start transition is left as it
        // is.
        if (transitionState == TransitionState.InTransition)
        {
            this.ResetPosition();
            this.RefreshVisibility();
        }
    }

    private void RetrieveMovementRegistryValues()
    {
        // Read once per Ignite; registry changes made later are not seen until the next Ignite.
        this.minSmoothFactor = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(GalaxyFleet.MinSmoothingFactorRegistryKey, 0.09f);
        this.maxSmoothFactor = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(GalaxyFleet.MaxSmoothingFactorRegistryKey, 0.5f);
        this.minSpeedMultiplierForSmooth = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(GalaxyFleet.MinSpeedMultiplierInfluencingSmoothRegistryKey, 1f);
        this.maxSpeedMultiplierForSmooth = Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(GalaxyFleet.MaxSpeedMultiplierInfluencingSmoothRegistryKey, 5f);
    }

    /// <summary>
    /// Maps the speed multiplier onto the easing fraction. With bounds 0.09 to 0.5 and multipliers
    /// 1 to 5, a multiplier of 3 gives scale 0.5, squared 0.25, so 0.09 + 0.41 * 0.25 = 0.1925.
    /// Multipliers at or below 1 give the minimum.
    /// </summary>
    private float GetMoveSmoothingFactor()
    {
        float speedMultiplier = FleetAction.FleetSpeedMultiplier;
        if (speedMultiplier <= 1f)
        {
            speedMultiplier = 1f;
        }

        // Clamp in [0, 1]
        float scale = Mathf.Clamp((speedMultiplier - minSpeedMultiplierForSmooth) / (maxSpeedMultiplierForSmooth - minSpeedMultiplierForSmooth), 0f, 1f);
        // fastest increase of factor in middle of interval
        scale *= scale;

        float smooth = Mathf.Lerp(minSmoothFactor, maxSmoothFactor, scale);

        return smooth;
    }
    #region Visual Impl

    /// <summary>
    /// Search for the node parent galaxy gameObject and return the node's dockingSlot if found.
    /// </summary>
    /// <returns>The node containing the Dockable or null.</returns>
    private DockingSlotCursorTarget GetDockingSlot(GameNode node)
    {
        // A null node has no slot. Otherwise the node's view must exist in the factory, which the
        // asserts check before the docking controller is asked.
        if (node == null)
        {
            return null;
        }

        View.AssertNotNull(this.galaxyEntityFactory);
        GameObject gameObject = null;
        this.galaxyEntityFactory.TryGetValue(node.GUID, out gameObject);
        View.AssertNotNull(gameObject);
        GalaxyNode galaxyNode = gameObject.GetComponent<GalaxyNode>();
        View.AssertNotNull(galaxyNode);

        return galaxyNode.FleetDockingController.GetDockingSlotForFleet(this.Fleet, true);
    }

    private void GetDockingSlotPositionAndOrientation(DockingSlotCursorTarget dockingSlot, out Vector3 position, out Quaternion orientation)
    {
        // Starts from the zero position and identity rotation, which is the result when no mesh
        // exists.
        Game.AssertNotNull(dockingSlot);
        position = Vector3.zero;
        orientation = Quaternion.identity;

        if (this.meshObject != null)
        {
            // The mesh's local offset is negated and turned into slot space, so the mesh rather
            // than the root lands on the slot. For example, a mesh at local (0,0,1) on an
            // unrotated, unscaled slot puts the root one unit behind the slot.
            Vector3 delta = -this.meshObject.transform.localPosition;
            delta = dockingSlot.transform.TransformVector(delta);

            position = dockingSlot.transform.position + delta;
            orientation = dockingSlot.transform.rotation;
        }
        else
        {
            View.LogError("No mesh object defined for galaxy fleet, cannot retrieve docking position");
        }
    }

    /// <summary>
    /// Waits frame by frame until the scheduled time, then checks again that the object exists and
    /// the mesh is visible. Particles are fast-forwarded by the lateness; for example, resuming
    /// 0.03 s late calls Simulate(0.03) before Play.
    /// </summary>
    private IEnumerator PlayFXOnObjectAtTime(GameObject gameObject, double playAnimTime)
    {
        if (gameObject == null)
        {
            yield break;
        }

        while (Game.Time < playAnimTime)
        {
            yield return null;
        }

        // Visibility may have changed while waiting, so it is checked again here as well as when
        // scheduling.
        if (gameObject == null || this.IsMeshVisible == false)
        {
            yield break;
        }

        float delta = (float)(Game.Time - playAnimTime);
        ParticleSystem[] particles = gameObject.GetComponentsInChildren<ParticleSystem>();

        if (particles == null)
        {
            yield break;
        }

        for (int i = 0; i < particles.Length; i++)
        {
            particles[i].Simulate(delta);
            particles[i].Play();
        }
    }

    /// <summary>
    /// Waits until the scheduled time, then adds one particle of the given evolver material at the
    /// position, facing the direction with world up.
    /// </summary>
    private IEnumerator PlayHXFXAtTime(HxFxEvolverMaterial hxFxMaterial, Vector3 position, Vector3 direction, double playAnimTime)
    {
        if (this.gameObject != null)
        {
            while (Game.Time < playAnimTime)
            {
                yield return null;
            }

            IHxFxSystem fxService = Cyrotor.Unity.Graphics.Services.GetService<IHxFxSystem>(0);
            if (fxService == null)
            {
                yield break;
            }

            HxFxSystemComponentShurikenNewParticle particleAdder = fxService.GetHxFxSystemComponent<HxFxSystemComponentShurikenNewParticle>();
            View.AssertNotNull(particleAdder);

            HxShurikenNewParticle startPortalParticle = HxShurikenNewParticle.CreateDefaultHxShurikenNewParticle();
            // The material's index and evolver tie the particle to that material, and each
            // particle gets a fresh unique id from the adder.
            startPortalParticle.EvolverMaterialIndex = hxFxMaterial.Index;
            startPortalParticle.UniqueId = particleAdder.GetNewParticleUniqueId();
            startPortalParticle.Pos = position;
            startPortalParticle.Direction = direction;
            startPortalParticle.Up = Vector3.up;
            particleAdder.AddParticle(startPortalParticle, 0f, hxFxMaterial.Evolver);
        }
    }
    #endregion

    #region Audio Impl

    /// <summary>
    /// Waits only if an emitter and the sound material exist. Ownership is checked at play time, so
    /// a player change during the wait is taken into account.
    /// </summary>
    private IEnumerator PlayStartMovementSoundAtTime(double playTime)
    {
        AudioEmitter emitter = this.GetComponent<AudioEmitter>();
        if (emitter != null && this.fleetStartMovementAudioMaterial != null)
        {
            while (Game.Time < playTime)
            {
                yield return null;
            }

            if (emitter.Initialized)
            {
                View.AssertNotNull(this.playerControllerRepositoryService);
                if (this.playerControllerRepositoryService.ActivePlayerController != null && this.playerControllerRepositoryService.ActivePlayerController.Empire == this.Fleet.Empire)
                {
                    emitter.PostEvent(this.fleetStartMovementAudioMaterial);
                }
            }
        }
    }

    /// <summary>
    /// Same scheduling and ownership rule as the movement sound, for the teleport departure sound.
    /// </summary>
    private IEnumerator PlayTeleportDeparture(double playTeleportTime)
    {
        AudioEmitter emitter = this.GetComponent<AudioEmitter>();
        if (emitter != null && this.teleportFleetDeparture != null)
        {
            while (Game.Time < playTeleportTime)
            {
                yield return null;
            }

            if (emitter.Initialized)
            {
                View.AssertNotNull(this.playerControllerRepositoryService);
                if (this.playerControllerRepositoryService.ActivePlayerController != null && this.playerControllerRepositoryService.ActivePlayerController.Empire == this.Fleet.Empire)
                {
                    emitter.PostEvent(this.teleportFleetDeparture);
                }
            }
        }
    }
    #endregion


    /// <summary>
    /// Skipped for hidden meshes, matching PlayFXOnObjectAtTime, which never starts particles on a
    /// hidden mesh.
    /// </summary>
    private void StopFXOnObject(GameObject gameObject)
    {
        if (gameObject != null && this.IsMeshVisible)
        {
            ParticleSystem[] particles = gameObject.GetComponentsInChildren<ParticleSystem>();

            if (particles != null)
            {
                for (int i = 0; i < particles.Length; i++)
                {
                    particles[i].Stop();
                }
            }
        }
    }

    #region Simulation Event Handlers

    private void Fleet_OnMoveToStarted(object sender, FleetMoveToStartedEventArgs e)
    {
        Fleet fleet = e.Fleet;
        View.AssertNotNull(fleet);
        View.Assert(fleet == this.Fleet);

        View.Assert(fleet.Position.Movement.IsValid);
        FleetPosition fleetPosition = fleet.Position;

        // The arrival progress reported by the simulation sets how far along the lane the move's
        // destination lies.
        this.OnPrepareMove(fleet, e.EstimatedTimeOfDeparture, fleetPosition.Movement.Start, fleetPosition.Movement.Goal, e.MovementProgressAtArrival);
    }

    private void Fleet_OnMoveToFinished(object sender, EventArgs e)
    {
        // The fleet comes from the sender here, not from event args; it must be the bound fleet.
        Fleet fleet = sender as Fleet;
        View.AssertNotNull(fleet);
        View.Assert(fleet == this.Fleet);

        this.OnAfterMove(fleet);
    }

    private void Fleet_OnPortalUsed(object sender, FleetUsedPortalEventArgs e)
    {
        Fleet fleet = e.Fleet;
        View.AssertNotNull(fleet);
        View.Assert(fleet == this.Fleet);

        View.AssertNotNull(this.positioningService);

        FleetPosition fleetPosition = fleet.Position;
        // The fleet lands on the lane end at the goal, facing from source to goal. With the
        // progress of 1 used by Fleet_OnPortalPrepare, this equals moveData.Destination, so
        // OnAfterMove starts with no gap.
        Vector3 destination = this.positioningService.GetMovementStartPosition(e.Goal, e.Start);

        // Set new position according to destination
        GalaxyPosition sourcePosition = this.positioningService.Get3DPosition(e.Start);
        GalaxyPosition destinationPosition = this.positioningService.Get3DPosition(e.Goal);
        Vector2 travelDirection = destinationPosition - sourcePosition;

        float fleetRotation = Mathf.Atan2(travelDirection.y, travelDirection.x) * 57.29578f;

        this.Transform.position = destination;
        this.Transform.eulerAngles = new Vector3(0, 90 - fleetRotation, 0);

        //remove all trail-objects
        TrailRenderer[] trails = this.GetComponentsInChildren<TrailRenderer>();
        // Trails are cleared, so no streak is drawn between the portal entry and exit.
        for (int i = 0; i < trails.Length; i++)
        {
            trails[i].Clear();
        }

        this.visionDiskRenderer.transform.position = this.Transform.position;
        this.honorZoneDiskRenderer.transform.position = this.visionDiskRenderer.transform.position;
        // The disks are moved and forced to their new position at once.
        this.visionDiskRenderer.ForceDiskPosition();
        this.honorZoneDiskRenderer.ForceDiskPosition();

        // As OnUsedPortal can be called only if the player controls the fleet (which is probably not the case),
        //  we need to force this handling
        OnAfterMove(fleet);

        // Listeners are told only after position, trails, disks and the arrival transition are all
        // updated.
        if (this.OnUsedPortal != null)
        {
            this.OnUsedPortal(this, new EventArgs());
        }
    }

    private void Fleet_OnPortalPrepare(object sender, FleetUsedPortalEventArgs e)
    {
        Fleet fleet = e.Fleet;
        View.AssertNotNull(fleet);
        View.Assert(fleet == this.Fleet);

        // The fleet is put on its docking slot first, unless a transition is playing, so the
        // lane-start transition planned next starts from a settled pose.
        this.SetToDockPositionIfNecessary();

        // Progress 1 makes the move destination the far lane end, where Fleet_OnPortalUsed later
        // places the fleet.
        this.OnPrepareMove(fleet, e.Time, e.Start, e.Goal, 1.0f);

        this.RefreshVisibility();

        if (this.IsMeshVisible == true)
        {
            // Get the portal start and destination positions
            View.AssertNotNull(this.positioningService);
            Vector3 portalStartPosition = this.positioningService.GetMovementStartPosition(e.Start, e.Goal);
            Vector3 portalDestinationPosition = this.positioningService.GetMovementStartPosition(e.Goal, e.Start);

            // Compute distance & use it to set portals look ahead and looking around direction
            Vector3 portalDistance = portalDestinationPosition - portalStartPosition;
            // The departure portal faces the direction of travel and the arrival portal faces back
            // toward the source.
            Vector3 portalLookAhead = portalDistance.normalized;
            Vector3 portalLookingAround = -portalLookAhead;

            // Both portals open now; the use effects and departure sound wait for the portal time
            // in e.Time.
            Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.PlayHXFXAtTime(this.openDeparturePortalFxMaterial, portalStartPosition, portalLookAhead, Game.Time), null);
            Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.PlayHXFXAtTime(this.openArrivalPortalFxMaterial, portalDestinationPosition, portalLookingAround, Game.Time), null);
            Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.PlayHXFXAtTime(this.useDeparturePortalFxMaterial, portalStartPosition, portalLookAhead, e.Time), null);
            Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.PlayHXFXAtTime(this.useArrivalPortalFxMaterial, portalDestinationPosition, portalLookingAround, e.Time), null);
            Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, this.PlayTeleportDeparture(e.Time), null);
        }
    }

    /// <summary>
    /// Places the fleet at its docking slot if it is not playing a transition.
    /// </summary>
    private void SetToDockPositionIfNecessary()
    {
        // With a valid movement the slot belongs to the movement's start node, otherwise to the
        // orbit node. Nothing changes while a transition is playing.
        if (!this.IsPlayingTransition)
        {
            GameNode node;
            if (this.Fleet.Position.Movement.IsValid)
            {
                View.AssertNotNull(this.positioningService);
                node = this.positioningService.GetGameNode(this.Fleet.Position.Movement.Start);
            }
            else
            {
                node = this.Fleet.Position.GetOrbit();
            }

            View.AssertNotNull(node);
            DockingSlotCursorTarget dockingSlot = this.GetDockingSlot(node);
            Vector3 position;
            Quaternion orientation;
            this.GetDockingSlotPositionAndOrientation(dockingSlot, out position, out orientation);
            this.Transform.position = position;
            this.Transform.rotation = orientation;
        }
    }
    #endregion

    #region MonoBehaviour

    private void FixedUpdate()
    {
        // Movement is driven only from FixedUpdate. Unity does not call it while this object is
        // inactive, so a hidden fleet's view stays where it was until a ResetPosition.
        this.UpdateMove();
    }

    #endregion

    #region Display Control

    public Fleet Fleet
    {
        get { return this.privateFleet; }
        private set
        {
            // Handlers are removed from the old fleet before the reference changes. Assigning the
            // same fleet again removes and re-adds each handler once, so none ends up subscribed
            // twice.
            if (this.privateFleet != null)
            {
                this.privateFleet.Refreshed -= new Cyrotor.Unity.Simulation.SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Fleet_Refreshed);
                this.privateFleet.EmpireChanged -= new EventHandler<EventArgs>(this.Fleet_EmpireChanged);
                this.privateFleet.CuriosityExplored -= new EventHandler<CuriosityExploredByFleetEventArgs>(this.Fleet_CuriosityExplored);
                this.privateFleet.MothershipReclaimStarted -= new EventHandler<MothershipReclaimStartedEventArgs>(this.Fleet_MothershipReclaimStarted);
                this.privateFleet.PlanetColonized -= new EventHandler<PlanetColonizedByFleetEventArgs>(this.Fleet_PlanetColonized);
                this.privateFleet.IonWaveFired -= new EventHandler(this.Fleet_IonWaveFired);
                this.privateFleet.MiningProbeLaunched -= new EventHandler<MiningProbeLaunchedByFleetEventArgs>(this.Fleet_MiningProbeLaunched);
                this.privateFleet.DetectionProbeLaunched -= new EventHandler<DetectionProbeLaunchedByFleetEventArgs>(this.Fleet_DetectionProbeLaunched);
                this.privateFleet.OnMoveToStarted -= new EventHandler<FleetMoveToStartedEventArgs>(this.Fleet_OnMoveToStarted);
                this.privateFleet.OnMoveToFinished -= new EventHandler(this.Fleet_OnMoveToFinished);
                this.privateFleet.OnPortalPrepare -= new EventHandler<FleetUsedPortalEventArgs>(this.Fleet_OnPortalPrepare);
                this.privateFleet.OnPortalUsed -= new EventHandler<FleetUsedPortalEventArgs>(this.Fleet_OnPortalUsed);
                this.privateFleet.Visibility.OnLayerChanged -= new EventHandler<EntityVisibilityLayerChangedEventArgs>(this.EntityVisibility_OnLayerChanged);
                this.privateFleet.VisualChanged -= new EventHandler(this.Fleet_VisualChanged);
                this.privateFleet.CompositionChanged -= new EventHandler(this.Fleet_CompositionChanged);
                this.privateFleet.Teleported -= new EventHandler(this.Fleet_Teleported);
                this.privateFleet.FleetActionStatusChanged -= new EventHandler(Fleet_ActionStatusChanged);
            }

            this.privateFleet = value;

            if (this.privateFleet != null)
            {
                this.privateFleet.Refreshed += new Cyrotor.Unity.Simulation.SimulationObjectWrapper.PropertiesRefreshedEventHandler(this.Fleet_Refreshed);
                this.privateFleet.EmpireChanged += new EventHandler<EventArgs>(this.Fleet_EmpireChanged);
                this.privateFleet.CuriosityExplored += new EventHandler<CuriosityExploredByFleetEventArgs>(Fleet_CuriosityExplored);
                this.privateFleet.MothershipReclaimStarted += new EventHandler<MothershipReclaimStartedEventArgs>(this.Fleet_MothershipReclaimStarted);
                this.privateFleet.PlanetColonized += new EventHandler<PlanetColonizedByFleetEventArgs>(this.Fleet_PlanetColonized);
                this.privateFleet.IonWaveFired += new EventHandler(this.Fleet_IonWaveFired);
                this.privateFleet.MiningProbeLaunched += new EventHandler<MiningProbeLaunchedByFleetEventArgs>(this.Fleet_MiningProbeLaunched);
                this.privateFleet.DetectionProbeLaunched += new EventHandler<DetectionProbeLaunchedByFleetEventArgs>(this.Fleet_DetectionProbeLaunched);
                this.privateFleet.OnMoveToStarted += new EventHandler<FleetMoveToStartedEventArgs>(this.Fleet_OnMoveToStarted);
                this.privateFleet.OnMoveToFinished += new EventHandler(this.Fleet_OnMoveToFinished);
                this.privateFleet.OnPortalPrepare += new EventHandler<FleetUsedPortalEventArgs>(this.Fleet_OnPortalPrepare);
                this.privateFleet.OnPortalUsed += new EventHandler<FleetUsedPortalEventArgs>(this.Fleet_OnPortalUsed);
                this.privateFleet.Visibility.OnLayerChanged += new EventHandler<EntityVisibilityLayerChangedEventArgs>(this.EntityVisibility_OnLayerChanged);
                this.privateFleet.VisualChanged += new EventHandler(this.Fleet_VisualChanged);
                this.privateFleet.CompositionChanged += new EventHandler(this.Fleet_CompositionChanged);
                this.privateFleet.Teleported += new EventHandler(this.Fleet_Teleported);
                this.privateFleet.FleetActionStatusChanged += new EventHandler(Fleet_ActionStatusChanged);
            }
        }
    }

    private void UpdateShipStatus(ViewTypeEnum viewType)
    {
        if (viewType == ViewTypeEnum.defaultView)
        {
            // Fades the status slot to white for the default view and to cyan for the overview,
            // each at its own configured speed.
            colorEvolutionService.ChangeColorSlot(statusColorIndex, new Color32(255, 255, 255, 255), 0, fadeInSpeed);

        }
        else if (viewType == ViewTypeEnum.Overview)
        {
            colorEvolutionService.ChangeColorSlot(statusColorIndex, new Color32(0, 255, 255, 255), 0, fadeOutSpeed);
        }
    }

    public ViewTypeEnum ViewType
    {
        get { return viewType; }
        set
        {
            // Only an actual change pushes a new color target, so repeated assignments cost
            // nothing.
            if (viewType != value)
            {
                viewType = value;
                UpdateShipStatus(viewType);
            }
        }
    }

    /// <summary>
    /// True exactly while this view is registered with the visible galaxy fleet repository, through
    /// RefreshVisibility or until Release.
    /// </summary>
    public bool IsLabelVisible { get; private set; }

    public bool IsMeshVisible
    {
        get
        {
            // Mesh visibility is the active state of this whole object, so hiding it also stops
            // FixedUpdate and deactivates the honor and citadel FX children.
            return gameObject.activeSelf;
        }
        set
        {
            gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// Check that visual references is equal to the prefab defined in game database and update it consequently
    /// </summary>
    public void UpdateVisual()
    {
        // Rebuilds the ship visual only when the mapped prefab differs from the current one, then
        // re-encodes the info and glow colors on all of its renderers. Clearing visualPrefab
        // beforehand forces a rebuild.
        IGalaxyEntityMappingService galaxyEntityMappingService = Services.GetService<IGalaxyEntityMappingService>();
        Game.AssertNotNull(galaxyEntityMappingService);

        IGalaxyEntityMappingOverride entityMappingOverride = this.Fleet;
        InterpreterContext context = null;
        // If resolution fails, the context stays null and is still passed to GetPrefab.
        entityMappingOverride.TryResolve(out context);

        // Retrieve the current visual prefab according to fleet parameters
        GameObject newPrefab = galaxyEntityMappingService.GetPrefab(this.Fleet, "ClassGarrisonFleet.Body", context);

        // No update to do if we already match the prefab
        if (newPrefab == this.visualPrefab)
        {
            return;
        }

        // Destroy old visual object
        if (this.visualObject != null)
        {
            // DestroyImmediate removes the old visual at once, and the cached child references go
            // with it, so nothing points into the destroyed object.
            DestroyImmediate(this.visualObject);
            this.visualObject = null;
            this.startEngineAnimationObject = null;
            this.moveAnimationObject = null;
            this.dashedMeshRenderers = null;
        }

        // Update prefab 
        this.visualPrefab = newPrefab;

        // Create new visual object
        if (this.visualPrefab != null)
        {
            this.visualObject = Instantiate(this.visualPrefab);

            // set visible name
            this.visualObject.name = galaxyEntityMappingService.LastInstanciedObjectAssetName;

            Transform viewTransform = this.visualObject.transform;
            viewTransform.parent = this.Transform;
            viewTransform.localPosition = Vector3.zero;
            viewTransform.localRotation = Quaternion.identity;
            // Uniform scale from the fleet's scale property; for example, 1.5 gives (1.5, 1.5,
            // 1.5).
            viewTransform.localScale = Vector3.one * this.Fleet.GetPropertyValue(SimulationProperties.Fleet.ScaleMultiplier);
        }

        IPlayerControllerRepositoryService service = Services.GetService<IPlayerControllerRepositoryService>();
        View.AssertNotNull(service);
        Empire activePlayerEmpire = service.ActivePlayerController.Empire as Empire;

        // Get Overview color
        Empire overviewEmpire = this.Fleet.Empire == activePlayerEmpire ? activePlayerEmpire : this.Fleet.DisplayedEmpire;
        Color overviewempireColor = overviewEmpire != null ? overviewEmpire.Color : Color.white;
        
        // encode red and green-byte of status color index in the first two bytes, blue-byte is visibility
        const int lowBits = 0x00FF;
        const int highBits = 0xFF00;
        // The slot index is split into low and high bytes. For example, index 300 (0x012C) gives
        // red 44 and green 1, blue is 1 for a visible fleet or 0 for an invisible one, and alpha
        // is 0.
        byte isVisibleFlag = (byte)(Fleet.IsInvisible ? 0 : 1);
        Color32 encodedInfoColor = new Color32((byte)(statusColorIndex & lowBits), (byte)((statusColorIndex & highBits) >> 8), isVisibleFlag, 0);

        // Inactive children are included, so renderers under disabled objects also get the colors.
        this.dashedMeshRenderers = this.visualObject.GetComponentsInChildren<DashedMeshRenderer>(true);

        if (this.dashedMeshRenderers.Length > 0)
        {
            // The first renderer's object becomes the docking offset reference; a visual without
            // renderers keeps the previous meshObject.
            this.meshObject = this.dashedMeshRenderers[0].gameObject;
        }

        for (int i = 0; i < this.dashedMeshRenderers.Length; i++)
        {
            this.dashedMeshRenderers[i].MaterialPropertyBlock.SetColor(GalaxyFleet.EncodedInfoColorMaterialPropertyId, encodedInfoColor);
            this.dashedMeshRenderers[i].MaterialPropertyBlock.SetColor(DashedMeshRenderer.GlowColorMaterialPropertyId, overviewempireColor);
        }

        // Found by name among the visual's direct children; a missing child leaves the field null.
        Transform startEngineAnimationTransform = this.visualObject.transform.FindChild(GalaxyFleet.EngineStartAnimationObjectName);
        if (startEngineAnimationTransform != null)
        {
            this.startEngineAnimationObject = startEngineAnimationTransform.gameObject;
        }

        Transform moveAnimationTransform = this.visualObject.transform.FindChild(GalaxyFleet.MoveAnimationObjectName);
        if (moveAnimationTransform != null)
        {
            this.moveAnimationObject = moveAnimationTransform.gameObject;
        }

        this.UpdateHonorZoneRadius();
    }

    /// <summary>
    /// Re-encodes only the visibility byte with the current slot index, leaving glow colors alone;
    /// Fleet_ActionStatusChanged calls it.
    /// </summary>
    public void UpdateInvisibility()
    {
        const int lowBits = 0x00FF;
        const int highBits = 0xFF00;
        byte isVisibleFlag = (byte)(Fleet.IsInvisible ? 0 : 1);
        Color32 encodedInfoColor = new Color32((byte)(statusColorIndex & lowBits), (byte)((statusColorIndex & highBits) >> 8), isVisibleFlag, 0);

        if (dashedMeshRenderers != null)
        {
            for (int i = 0; i < dashedMeshRenderers.Length; i++)
            {
                dashedMeshRenderers[i].MaterialPropertyBlock.SetColor(GalaxyFleet.EncodedInfoColorMaterialPropertyId, encodedInfoColor);
            }
        }
    }

    #endregion

    #region GalaxyGarrison

    public void OnUndockFromController()
    {
        // Visibility is refreshed before the docking pose is applied; the pose is skipped while a
        // transition is playing.
        this.RefreshVisibility();

        this.SetToDockPositionIfNecessary();
    }

    public void OnDockToController()
    {
        // On docking, both disks go to the orbit node's centre.
        this.visionDiskRenderer.transform.position = this.Fleet.Position.GetOrbit().GalaxyPosition;

        this.honorZoneDiskRenderer.transform.position = this.visionDiskRenderer.transform.position;
    }

    #endregion

    #region Event broadcaster methods

    /// <summary>
    /// Refreshes the visibility of the Fleet for performance optimization. All visible GalaxyFleets
    /// take effect on the tattle and will slow the overview down. Hence only show the fleet when visually
    /// in orbit and not in the IVisibleGalaxyFleetRepositoryService.
    /// </summary>
    private void RefreshVisibility(bool forceNotify = false)
    {
        // A fleet that is not visually docked and is at least Marked for the player gets a label,
        // and its mesh shows only at Visible or above. For example, a moving fleet that is Marked
        // but not Visible is registered with its mesh hidden. A docked fleet has neither a label
        // nor a mesh.
        MajorEmpire playerEmpire = this.playerControllerRepositoryService.ActivePlayerController.Empire as MajorEmpire;

        bool previousIsLabelVisible = this.IsLabelVisible;

        // if fleet is moving and can be seen on the map
        if (this.IsVisuallyDocked == false && this.Fleet.Visibility[playerEmpire] >= EntityVisibility.Layer.Marked)
        {
            // add it as visible on task tattle
            if (IsLabelVisible == false)
            {
                IsLabelVisible = true;
                IVisibleGalaxyFleetRepositoryService galaxyFleetRepositoryService = Services.GetService<IVisibleGalaxyFleetRepositoryService>();
                View.AssertNotNull(galaxyFleetRepositoryService);
                galaxyFleetRepositoryService.Register(this);
            }

            // show the mesh
            this.IsMeshVisible = this.Fleet.Visibility[playerEmpire] >= EntityVisibility.Layer.Visible;
        }
        else // fleet is docked or cannot be seen
        {
            // remove it as visible on the task tattle
            if (this.IsLabelVisible == true)
            {
                IsLabelVisible = false;
                IVisibleGalaxyFleetRepositoryService galaxyFleetRepositoryService = Services.GetService<IVisibleGalaxyFleetRepositoryService>();
                View.AssertNotNull(galaxyFleetRepositoryService);
                galaxyFleetRepositoryService.Unregister(this);
            }

            // hide the mesh
            this.IsMeshVisible = false;
        }

        // if label visibility changed
        if (forceNotify == true || previousIsLabelVisible != this.IsLabelVisible)
        {
            // Listeners hear only about label changes, unless forceNotify asks for a notification
            // anyway.
            NotifyVisibilityChanged();
        }

        // Set visiondisk visibility to mesh visibility && update radius
        this.visionDiskRenderer.gameObject.SetActive(this.IsMeshVisible);
        this.UpdateVisionRange();
        this.RefreshHonorActionVisuals();
    }

    /// <summary>
    /// Flies a module model from the fleet to a target between two game times, then shows its
    /// feedback and shrinks it away. The target's position and X scale are captured when scheduled,
    /// so later changes to the target are not followed.
    /// </summary>
    private IEnumerator FlyModuleToEntity(string moduleName, Transform targetTransform, double startTime, double endTime)
    {
        Vector3 endPosition = targetTransform.position;
        float targetLocalScaleX = targetTransform.localScale.x;         // Keep the local X scale, for correct module positionning

        while (Game.Time < startTime)
        {
            yield return null;
        }

        // It can happen that between the action message and the actual play time of the animation,
        // a fleet died, so if it's the case, we don't play the animation for these null, around-to-be-EOL entitites.
        if (this.Fleet == null || this.Fleet.IsDestroyed)
        {
            yield break;
        }
        // If we don't see the fleet behind the fog of war, stop animation
        if (this.Fleet.Visibility[Gui.PlayerEmpire] < EntityVisibility.Layer.Visible)
        {
            yield break;
        }

        // A zero duration skips the flight loop below, because endTime already equals startTime,
        // and the module jumps straight to the target.
        double duration = endTime - startTime;

        ICameraService cameraService = Services.GetService<ICameraService>();
        View.AssertNotNull(cameraService);
        // Unit vector pointing back toward the camera; the Z curve pushes the module along it.
        Vector3 cameraDirection = -cameraService.Camera.transform.forward;

        // Prepare path
        Vector3 startPosition = this.Transform.position;
        // A docked fleet launches from its docking slot rather than from its root transform.
        if (this.IsVisuallyDocked == true)
        {
            DockingSlotCursorTarget dockingSlot = this.GetDockingSlot(this.Fleet.Position.GetOrbit());
            if (dockingSlot)
            {
                startPosition = dockingSlot.transform.position;
            }
        }
        Vector3 movement = endPosition - startPosition;

        // Read animation curve
        Cyrotor.Unity.Framework.IDatabase<Cyrotor.Unity.Framework.AnimationCurve> curvesDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<Cyrotor.Unity.Framework.AnimationCurve>(false);
        View.AssertNotNull(curvesDatabase);

        Cyrotor.Unity.Framework.AnimationCurve animationCurveX;
        // Curves are looked up by the plain module name; the Enemy prefix added below changes only
        // which asset is instantiated.
        bool result = curvesDatabase.TryGetValue(moduleName + GalaxyFleet.ModuleMovementCurveXName, out animationCurveX);
        Game.Assert(result, "Could not retrieve AnimationCurve '{0}", moduleName + GalaxyFleet.ModuleMovementCurveXName);
        Cyrotor.Unity.Framework.AnimationCurve animationCurveY;
        result = curvesDatabase.TryGetValue(moduleName + GalaxyFleet.ModuleMovementCurveYName, out animationCurveY);
        Game.Assert(result, "Could not retrieve AnimationCurve '{0}", moduleName + GalaxyFleet.ModuleMovementCurveYName);
        Cyrotor.Unity.Framework.AnimationCurve animationCurveZ;
        result = curvesDatabase.TryGetValue(moduleName + GalaxyFleet.ModuleMovementCurveZName, out animationCurveZ);
        Game.Assert(result, "Could not retrieve AnimationCurve '{0}", moduleName + GalaxyFleet.ModuleMovementCurveZName);

        IGalaxyEntityMappingService mappingService = Services.GetService<IGalaxyEntityMappingService>();
        View.AssertNotNull(mappingService);

        if (this.Fleet.Empire != Gui.PlayerEmpire)
        {
            moduleName = "Enemy" + moduleName;
        }
        // Create Module
        GameObject moduleObject = mappingService.Instantiate("Class" + moduleName, null, null);
        moduleObject.name = mappingService.LastInstanciedObjectAssetName;
        Transform moduleTransform = moduleObject.transform;
        moduleTransform.parent = this.transform.parent;
        moduleTransform.position = startPosition;

        // Apply color, same empire color logic as in UpdateVisual
        IPlayerControllerRepositoryService playerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        View.AssertNotNull(playerRepositoryService);
        Empire playerEmpire = playerRepositoryService.ActivePlayerController.Empire as Empire;

        Empire empire = this.Fleet.Empire == playerEmpire ? playerEmpire : this.Fleet.DisplayedEmpire;
        Color empireColor = Color.white;
        if (empire != null)
        {
            empireColor = empire.Color;
        }

        // encode red and green-byte of status color index in the first two bytes, blue is visibility
        const int lowBits = 0x00FF;
        const int highBits = 0xFF00;
        byte isVisibleFlag = (byte)(Fleet.IsInvisible ? 0 : 1);
        // Same byte packing as in UpdateVisual, so the module matches the fleet's status color
        // slot and visibility.
        Color32 encodedInfoColor = new Color32((byte)(statusColorIndex & lowBits), (byte)((statusColorIndex & highBits) >> 8), isVisibleFlag, 0);

        DashedMeshRenderer[] dashedMeshRenderers = moduleObject.GetComponentsInChildren<DashedMeshRenderer>(true);
        for (int i = 0; i < dashedMeshRenderers.Length; i++)
        {
            dashedMeshRenderers[i].MaterialPropertyBlock.SetColor(GalaxyFleet.EncodedInfoColorMaterialPropertyId, encodedInfoColor);
            dashedMeshRenderers[i].MaterialPropertyBlock.SetColor(DashedMeshRenderer.GlowColorMaterialPropertyId, empireColor);
        }

        // Animate module
        while (Game.Time < endTime)
        {
            // Each frame the position is the start, plus the X curve times the travel vector, plus
            // the Y curve along up, plus the Z curve toward the camera. For example, at ratio 0.5
            // an X value of 0.5 is halfway along before any lift.
            float ratio = (float)((Game.Time - startTime) / duration);

            SerializableVector3 point = new SerializableVector3(startPosition);
            point += movement * animationCurveX.Evaluate(ratio);
            point += Vector3.up * animationCurveY.Evaluate(ratio);
            point += cameraDirection * animationCurveZ.Evaluate(ratio);

            // The module is pointed along its frame displacement before moving, so it faces its
            // direction of flight.
            moduleTransform.forward = point - moduleTransform.position;
            moduleTransform.position = point;

            yield return null;
        }

        // Ensure last position is correct
        moduleTransform.position = endPosition;

        // Enable feedback
        GalaxyFleetActionModule galaxyFleetActionModule = moduleTransform.GetComponent<GalaxyFleetActionModule>();
        View.AssertNotNull(galaxyFleetActionModule);
        galaxyFleetActionModule.FeedbackGroup.gameObject.SetActive(true);
        // The feedback offset is scaled by the target's X scale captured at scheduling.
        galaxyFleetActionModule.FeedbackGroup.localPosition *= targetLocalScaleX;     // Don't forget to scale the GalaxyFleetActionModule.FeedbackGroup correctly

        // Make the module disappear
        float disappearanceDuration = 0.5f;
        Vector3 initialScale = galaxyFleetActionModule.MeshGroup.localScale;
        while (Game.Time < endTime + disappearanceDuration)
        {
            // Shrinks linearly over half a second. For example, 0.25 s after the end the ratio is
            // 0.5 and the mesh is at half scale; it is then set to exactly zero.
            float ratio = (float)((Game.Time - endTime) / disappearanceDuration);
            galaxyFleetActionModule.MeshGroup.localScale = initialScale * (1 - ratio);
            yield return null;
        }
        galaxyFleetActionModule.MeshGroup.localScale = Vector3.zero;

        // Destroy Module
        Destroy(moduleObject, 4 - disappearanceDuration);
    }

    private void NotifyVisibilityChanged()
    {
        // Raised only when someone has subscribed.
        if (this.OnVisibilityChanged != null)
        {
            this.OnVisibilityChanged(this, new EventArgs());
        }
    }

    #endregion

    #region Vision

    /// <summary>
    /// Shows the disk only when vision is active, the fleet is Visible to the player, and the
    /// player shares vision with the fleet's empire. For example, sharing bits 0b0110 and empire
    /// bits 0b0100 overlap, so the disk is shown. The radius change and redraw follow the same rule
    /// as the honor zone.
    /// </summary>
    private void UpdateVisionRange()
    {
        if (this.visionDiskRenderer == null)
        {
            return;
        }

        // Without a player controller there is no empire to test against, so the disk is left
        // unchanged.
        if (this.playerControllerRepositoryService == null || this.playerControllerRepositoryService.ActivePlayerController == null)
        {
            return;
        }

        Empire playerEmpire = this.playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
        View.AssertNotNull(playerEmpire);

        // Only display if active effect
        if (this.Fleet != null && this.Fleet.VisionActive && this.Fleet.Visibility[playerEmpire] >= EntityVisibility.Layer.Visible && (playerEmpire.VisionSharingBits & this.Fleet.Empire.Bits) != 0)
        {
            float visionRange = this.Fleet.VisionRange;

            if (this.visionDiskRenderer.Radius != visionRange || this.visionDiskRenderer.Hidden)
            {
                this.visionDiskRenderer.Radius = visionRange;
                this.visionDiskRenderer.Hidden = false;
                this.visionDiskRenderer.Draw();
            }

            if (this.visionDiskRenderer.enabled == false)
            {
                this.visionDiskRenderer.enabled = true;
            }
        }
        else // No Vision, don't display
        {
            this.visionDiskRenderer.Hidden = true;
        }

        // The honor zone is refreshed together with vision, since both depend on the player and
        // the fleet's state.
        this.UpdateHonorZoneRadius();
    }

    // OnDrawGizmos is called only the editor so we prevent drawing vision disk when running the game.
    private void OnDrawGizmos()
    {
        // Draws a wire sphere of the vision radius when the current camera has this name and the
        // fleet's vision is active.
        if (Camera.current.name == "Default Camera" && this.Fleet.VisionActive)
        {
            Gizmos.DrawWireSphere(this.Transform.position, this.Fleet.VisionRange);
        }
    }

    #endregion

    #region Simulation Event Handlers

    private void Fleet_Refreshed(object sender)
    {
        // Each simulation refresh updates the vision disk, the honor zone inside it and the
        // citadel FX.
        this.UpdateVisionRange();
        this.UpdateCitadelFXState();
    }

    private void Fleet_EmpireChanged(object sender, EventArgs e)
    {
        // Clearing visualPrefab forces a rebuild even with the same prefab, so the new empire's
        // colors are encoded.
        if (this.Fleet.Empire != null)
        {
            this.visualPrefab = null;
            this.UpdateVisual();
        }
    }

    private void Fleet_PlanetColonized(object sender, PlanetColonizedByFleetEventArgs e)
    {
        // Shown only when the player sees the fleet, and only when the target planet's view is
        // active. The coroutine runs on the target entity rather than on the fleet.
        if (this.Fleet.Visibility[Gui.PlayerEmpire] < EntityVisibility.Layer.Visible)
        {
            return;
        }

        View.Assert(this.Fleet.Position.IsInOrbit, "{0} cannot show the colonization feedback as it is not docked.", this.Fleet);

        GalaxyEntity galaxyEntity = GalaxyEntity.GetGalaxyEntity(e.Planet);
        if (!galaxyEntity.gameObject.activeInHierarchy)
        {
            return;
        }

        Cyrotor.Unity.UnityCoroutine.StartCoroutine(galaxyEntity, this.FlyModuleToEntity("ColonizationModule", galaxyEntity.transform, e.StartTime, e.EndTime), null);
    }

    private void Fleet_IonWaveFired(object sender, EventArgs e)
    {
        if (this.Fleet.Visibility[Gui.PlayerEmpire] < EntityVisibility.Layer.Visible)
        {
            return;
        }

        View.Assert(this.Fleet.Position.IsInOrbit, "{0} cannot show the ion wave feedback as it is not docked.", new object[0]);

        IGalaxyEntityMappingService mappingService = Services.GetService<IGalaxyEntityMappingService>();
        View.AssertNotNull(mappingService);

        // The ion wave is placed at the fleet and removed after 2 s.
        GameObject ionWaveInstance = mappingService.Instantiate("ClassIonWave", null, null);

        ionWaveInstance.transform.position = this.transform.position;

        GameObject.Destroy(ionWaveInstance, 2f);
    }

    private void Fleet_MiningProbeLaunched(object sender, MiningProbeLaunchedByFleetEventArgs e)
    {
        // Same gating as colonization: the player must see the fleet and the planet view must be
        // active before the probe flight is scheduled.
        if (this.Fleet.Visibility[Gui.PlayerEmpire] < EntityVisibility.Layer.Visible)
        {
            return;
        }

        View.Assert(this.Fleet.Position.IsInOrbit, "{0} cannot show the mining probe feedback as it is not docked.", this.Fleet);

        GalaxyEntity galaxyEntity = GalaxyEntity.GetGalaxyEntity(e.Planet);
        if (!galaxyEntity.gameObject.activeInHierarchy)
        {
            return;
        }

        Cyrotor.Unity.UnityCoroutine.StartCoroutine(galaxyEntity, this.FlyModuleToEntity("LandingMiningProbe", galaxyEntity.transform, e.StartTime, e.EndTime), null);
    }

    private void Fleet_DetectionProbeLaunched(object sender, DetectionProbeLaunchedByFleetEventArgs e)
    {
        // Same gating as the other probes, with the target taken from the event's node.
        if (this.Fleet.Visibility[Gui.PlayerEmpire] < EntityVisibility.Layer.Visible)
        {
            return;
        }

        View.Assert(this.Fleet.Position.IsInOrbit, "{0} cannot show the detection probe feedback as it is not docked.", this.Fleet);

        GalaxyEntity galaxyEntity = GalaxyEntity.GetGalaxyEntity(e.Node);

        if (!galaxyEntity.gameObject.activeInHierarchy)
        {
            return;
        }

        Cyrotor.Unity.UnityCoroutine.StartCoroutine(galaxyEntity, this.FlyModuleToEntity("LandingDetectionProbe", galaxyEntity.transform, e.StartTime, e.EndTime), null);
    }

    private void Fleet_CuriosityExplored(object sender, CuriosityExploredByFleetEventArgs e)
    {
        if (this.Fleet.Visibility[Gui.PlayerEmpire] < EntityVisibility.Layer.Visible)
        {
            return;
        }

        // Unlike the other module handlers, this one logs a warning and returns when the fleet is
        // not in orbit, rather than asserting.
        if (!this.Fleet.Position.IsInOrbit)
        {
            View.LogWarning("{0} cannot show the colonization feedback as it is not docked.", this.Fleet);
            return;
        }

        GalaxyEntity planetGalaxyEntity = GalaxyEntity.GetGalaxyEntity(e.Curiosity.CuriosityController);

        if (!planetGalaxyEntity.gameObject.activeInHierarchy)
        {
            return;
        }

        Transform target = planetGalaxyEntity.transform;

        Cyrotor.Unity.UnityCoroutine.StartCoroutine(planetGalaxyEntity, this.FlyModuleToEntity("ExpeditionProbe", target, e.StartTime, e.EndTime), null);
    }

    private void Fleet_MothershipReclaimStarted(object sender, MothershipReclaimStartedEventArgs e)
    {
        if (this.Fleet.Visibility[Gui.PlayerEmpire] < EntityVisibility.Layer.Visible)
        {
            return;
        }

        View.Assert(this.Fleet.Position.IsInOrbit, "{0} cannot show the colonization feedback as it is not docked.", new object[0]);

        // The target is the wreck's feedback transform on the node view. Nothing plays if the node
        // is inactive or has no wreck target.
        GalaxyNode galaxyNode = GalaxyEntity.GetGalaxyEntity(e.WreckedMothership.GameNode) as GalaxyNode;

        if (!galaxyNode.gameObject.activeInHierarchy || galaxyNode.WreckedMothershipCursorTarget == null)
        {
            return;
        }

        Transform target = galaxyNode.WreckedMothershipCursorTarget.FeedbackTarget;

        Cyrotor.Unity.UnityCoroutine.StartCoroutine(galaxyNode, this.FlyModuleToEntity("MothershipProbe", target, e.StartTime, e.EndTime), null);
    }

    private void Fleet_VisualChanged(object sender, EventArgs e)
    {
        this.UpdateVisual();
    }

    private void Fleet_CompositionChanged(object sender, EventArgs e)
    {
        // Composition can change both the mapped prefab and whether any ship has a citadel.
        this.UpdateVisual();
        this.UpdateCitadelFXState();
    }

    private void Fleet_Teleported(object sender, EventArgs e)
    {
        // The disk is forced into place before ResetPosition moves the transform;
        // RefreshVisibility then re-evaluates the label and the mesh.
        if (this.visionDiskRenderer != null)
        {
            this.visionDiskRenderer.ForceDiskPosition();
        }

        this.ResetPosition();
        this.RefreshVisibility();
    }

    #endregion

    #region Repository Event Handlers

    private void IPlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
    {
        // The label state is taken before the refresh, so a fleet that only just became labeled
        // can be told apart from one that already was.
        bool previousIsLabelVisible = this.IsLabelVisible;
        this.RefreshVisibility();

        this.RefreshHonorActionVisuals();
        this.UpdateCitadelFXState();

        // A view hidden until now was not updated by FixedUpdate, so it is snapped onto the
        // simulated state instead of easing in from a stale position.
        if (IsLabelVisible && !previousIsLabelVisible)
        {
            // If fleet just appeared we need to reset it's position in order to avoid jump
            this.ResetPosition();
        }

        // In case of privateering predictions (changing active empire)
        // update visuals
        if (Fleet != null && Fleet.IsPrivateering)
        {
            visualPrefab = null;
            UpdateVisual();
        }
    }

    #endregion

    #region Visibility

    private void EntityVisibility_OnLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
    {
        MajorEmpire playerEmpire = this.playerControllerRepositoryService.ActivePlayerController.Empire as MajorEmpire;

        // if the fleet becomes seen while its label was hidden, we need to refresh our position
        if (this.Fleet.Visibility[playerEmpire] >= EntityVisibility.Layer.Marked && !IsLabelVisible)
        {
            ResetPosition();
        }

        // Forced so OnVisibilityChanged fires on every layer change, even when the label state
        // stays the same.
        this.RefreshVisibility(true);
    }

    #endregion


    #region Honor action event handler

    private void Fleet_ActionStatusChanged(object sender, EventArgs e)
    {
        // Action status affects both the honor markers and the invisibility byte in the encoded
        // info color.
        RefreshHonorActionVisuals();
        UpdateInvisibility();
    }

    #endregion
}
