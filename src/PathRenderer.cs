/*
 * Collects path-drawing orders for the galaxy map and turns them, once per camera pre-cull, into
 * pooled point objects, cubic Bézier curve segments and a single portal object. RenderPath walks
 * an optional in-progress movement and an optional GalaxyPath, simulating movement-point spending
 * hop by hop through DisplayMovement, and appends PathDataToDisplay orders for curves, turn
 * markers, step points, portals and the path end. OnPreCullHook, subscribed in Load, rebuilds the
 * displayed elements from the whole order list each frame and fades the path and portal through
 * two GPU color slots. Orders stay in the list until ClearPathData or Unload empties it; once it
 * is empty, everything fades out and is released after discardDuration. Load must finish before
 * RenderPath, because it sets up the services, color slots, prefab map and portal that later calls
 * use, and Unload frees them.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Path renderer singleton service.
/// - Manages the galaxy path object of the local player,
/// - Displays paths of other empires, if displayable out of the shroud.
/// - Displays trajectories of other fleets, if displayable out of the shroud.
/// </summary>
public class PathRenderer : GalaxyViewTechniqueAncillary, IPathRendererService, IFleetTrajectoryComputingService
{
    #region Serializable
    /// <summary>
    /// The one portal object shared by every portal order. Load creates it from portalPrefab when
    /// it is null, and Unload drops it so the next Load makes a new one.
    /// </summary>
    private PathPortalInstance portalInstance;
    /// <summary>
    /// Only used in Load to look up the material index in the curved line renderer service; if the
    /// material is not registered there, index 0 is used instead.
    /// </summary>
    [SerializeField]
    private Material pathCurveMaterial;
    /// <summary>
    /// Copied into pointPrefabsByType in Load. Each TypeName must match one of the point type
    /// constants below, and two entries with the same name make Dictionary.Add throw.
    /// </summary>
    [SerializeField]
    private PathPointPrefabDefinition[] pathPointPrefabDefinitions;
    /// <summary>
    /// Instantiated once in Load, parented under this object and tagged with the portal color slot.
    /// </summary>
    [SerializeField]
    private GameObject portalPrefab;
    /// <summary>
    /// Chooses which CameraPreRenderHookHandler Load subscribes to. If no handler exists for this
    /// index, OnPreCullHook never runs and no orders are ever drawn.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private int rendererContextIndex;
    #endregion

    // Path information to buffer for the current frame.
    private List<PathDataToDisplay> pathDatasToDisplay = new List<PathDataToDisplay>();

    // "visibleColor" is the white-ish color of a path, when no portal is involved.
    [SerializeField]
    public Color visibleColor = new Color(1f, 1f, 1f);

    // "portalColor" is the blue-ish color of a path, when a portal is involved.
    [SerializeField]
    public Color portalColor = new Color(0.3f, 0.8f, 0.9f);

    // "hiddenColor" is the transparent color of a path, when it becomes totally invisible.
    [SerializeField]
    public Color hiddenColor = new Color(0f, 0f, 0f, 0f);

    // "showPathEndAtCenter" is a debug boolean to show where the path end is.
    [SerializeField]
    private bool showPathEndAtCenter = true;

    // "uTurnRadius" the radius of a U-turn when the path enters or leaves a node in straight line.
    [SerializeField]
    private float uTurnRadius = 0.2f;

    // "uTurnMaxAngle" is the maximum angle allowed for U-turns.
    [SerializeField]
    private float uTurnMaxAngle = 20.0f;

    // "angleMinPrecision" is the minimum angle for the edge of the path visually represent the U-turn.
    [SerializeField]
    private float angleMinPrecision = 0.5f;

    // "discardDuration" is how many seconds to display the element that are not displayed any more.
    [SerializeField]
    private float discardDuration = 3.0f;

    // "fadeInColorEvolutionSpeed" is the speed of apparition of a path.
    [SerializeField]
    private float fadeInColorEvolutionSpeed = 0.1f;
    
    // "fadeOutColorEvolutionSpeed" is the speed of disappearance of a path.
    [SerializeField]
    private float fadeOutColorEvolutionSpeed = 0.6f;

    // "portalFadeInSpeed" is the speed of apparition of a portal.
    [SerializeField]
    private float portalFadeInSpeed = 0.03f;
    
    // "portalFadeOutSpeed" is the speed of disappearance of a portal.
    [SerializeField]
    private float portalFadeOutSpeed = 0.03f;

    // "visualOrbitRetractation" is the factor to add a retractation to path on either orbital system nodes ends.
    [SerializeField]
    private float visualOrbitRetractation = 1.8f;

    // "pathPortalWidth" is the width of the portal representation of paths that use portals.
    [SerializeField]
    private float pathPortalWidth = 1f;

    // "pathPortalHeightMargin" is the additional height of the portal representation of paths that use portals.
    [SerializeField]
    private float pathPortalHeightMargin = 0.5f;

    // Bezier calculation parameter to create a curve between two nodes.
    private static readonly float BezierHandleTangentScale = 0.4f;
    /// <summary>
    /// Step in t used to sample each cubic segment when measuring its length. 0.005 gives 200
    /// samples per segment.
    /// </summary>
    private static readonly float BezierPathPrecision = 0.005f;

    // Galaxy path point prefab instances to create dynamically.
    private static readonly StaticString PathPointTypeName = "PathPoint";
    /// <summary>
    /// These names serve both as PathDataToDisplay.Type values that OnPreCullHook dispatches on and
    /// as keys into pointPrefabsByType. A type with no prefab gets a null instance from
    /// GetPathPointInstance.
    /// </summary>
    private static readonly StaticString PathControlPointTypeName = "PathControlPoint";
    private static readonly StaticString PathNodeTypeName = "PathNode";
    private static readonly StaticString PathEndControlPointTypeName = "PathEndControlPoint";

    // Galaxy path curve prefab instances to create dynamically.
    private static readonly StaticString PathCurveTypeName = "PathCurve";
    
    // Galaxy path portal instances to create dynamically.
    private static readonly StaticString PathPortalTypeName = "PathPortal";

    // Shader property receiving the encoded color slot.
    private static readonly StaticString ColorSlotPropertyName = "_ColorSlot";

    // "pathPortalInitialRotation" is the initial rotation of the portal, captured the first time it is displayed.
    private Quaternion pathPortalInitialRotation = Quaternion.identity;

    // Service to communicate with the GPU.
    private IGPUColorEvolutionService colorEvolutionService;
    // The GPU color slot where the current path color is computed.
    private int gpuColorSlot = -1;
    /// <summary>
    /// A separate slot so the portal can fade at its own speed, apart from the path. Both slots are
    /// -1 until Load and again after Unload.
    /// </summary>
    private int portalGPUColorSlot = -1;

    // The material index (in the curved line prefab) to apply on the path curve materials.
    private int curveMaterialIndex = -1;

    /// <summary>
    /// Caps the turn number on markers. Control markers are 1 + index units wide, so the cap limits
    /// them to 100 units.
    /// </summary>
    private static readonly int MaxTurnDisplayable = 99;

    // List of the paths to display, dispatched by instance type.
    private List<PathPointInstance> pointInstancesPool = new List<PathPointInstance>();
    /// <summary>
    /// Point instances active this frame. ReleasePoints returns them to pointInstancesPool.
    /// </summary>
    private List<PathPointInstance> displayedPoints = new List<PathPointInstance>();
    /// <summary>
    /// Curves currently shown through the curved line renderer service. ReleaseCurves hides and
    /// releases them.
    /// </summary>
    private List<CurvedLineToRender> displayedCurves = new List<CurvedLineToRender>();

    // Time, in seconds, when the removal of the discarded elements should happen.
    // If it's negative, removal won't happen.
    private float discardedElementsRemovalDate = -1f;

    // Helper objects containing the path rendering prefabs, allocated dynamically, and cached.
    private Dictionary<StaticString, GameObject> pointPrefabsByType = new Dictionary<StaticString, GameObject>();

    // Camera off-screen rendering hook subscription context.
    private CameraPreRenderHookHandler cameraPreRenderHookHandlerWhereHookIsRegistered;

    // Services.
    private Cyrotor.WeakReference<IPathfindingService> pathfindingService;
    /// <summary>
    /// Both services are held weakly and reached through Target. DisplayMovement throws if either
    /// target is gone.
    /// </summary>
    private Cyrotor.WeakReference<IPositioningService> positionningService;
    /// <summary>
    /// Scratch list passed by ref to FillCurvedLineToRender. The first call allocates it and later
    /// calls clear and reuse it.
    /// </summary>
    private List<SerializableVector3> controlPointsCache;
    /// <summary>
    /// Shader ID of _ColorSlot, set in Load. Mesh materials receive the encoded slot color through
    /// it.
    /// </summary>
    private int colorSlotPropertyID = -1;

    #region Static Methods
    /// <summary>
    /// Static method to create a curve beetween two positions.
    /// The curve control points list and store curves are provided externally to avoid unnecessary dynamic allocations.
    /// </summary>
    public static void FillCurvedLineToRender(Vector3 startPosition, Quaternion startOrientation, Vector3 endPosition, Quaternion endOrientation, int gpuColorSlot, float width, int materialIndex, List<Vector3> additionalControlPoints, List<CurvedLineToRender> curvedLineToRenderToFill, ref List<SerializableVector3> controlPoints)
    {
        // Reuses the caller's list to avoid allocating. When it is null, a new list is created and
        // handed back through the ref parameter.
        if (controlPoints == null)
        {
            controlPoints = new List<SerializableVector3>();
        }
        else
        {
            controlPoints.Clear();
        }

        // Control points are the start, then any additional points in order, then the end. n
        // points produce n − 1 segments appended to curvedLineToRenderToFill.
        controlPoints.Add(new SerializableVector3(startPosition));
        if (additionalControlPoints != null)
        {
            for (int i = 0; i < additionalControlPoints.Count; i++)
            {
                controlPoints.Add(new SerializableVector3(additionalControlPoints[i]));
            }
        }
        controlPoints.Add(new SerializableVector3(endPosition));

        ICurvedLineRendererService curvedLineRendererService = Cyrotor.Unity.Framework.Services.GetService<ICurvedLineRendererService>();

        // Running arc length. Each segment gets its start and end distance from it, so neighboring
        // segments share the same distance at their joint.
        float cumulativeDistance = 0;

        // The first color carries gpuColorSlot in red/green and 65535 in blue/alpha, which encodes
        // to 255 and 255. The second color is plain white.
        Color32 color0 = GetEncodedColor(gpuColorSlot, 65535);
        Color32 color1 = Color.white;

        for (int i = 0; i < controlPoints.Count - 1; i++)
        {
            Vector3 position0 = controlPoints[i];
            Vector3 position1 = controlPoints[i + 1];

            Vector3 handle0;
            // The first segment leaves along startOrientation's forward axis. Its handle length is
            // 0.4 times the chord, so a chord of 10 gives a handle of 4.
            if (i == 0)
            {
                handle0 = startOrientation * Vector3.forward * Vector3.Distance(position0, position1) * PathRenderer.BezierHandleTangentScale;
            }
            else
            {
                // Later segments reuse the negated incoming handle of the segment this loop just
                // added, so the tangent stays continuous across every joint.
                handle0 = -curvedLineToRenderToFill[curvedLineToRenderToFill.Count - 1].Handle1;
            }

            Vector3 handle1;
            // The last segment arrives along endOrientation, because its handle points backward
            // from the end point.
            if (i == controlPoints.Count - 2)
            {
                handle1 = endOrientation * Vector3.back * Vector3.Distance(position0, position1) * PathRenderer.BezierHandleTangentScale;
            }
            else
            {
                // At an inner joint, the handle points from the point after the joint back toward
                // the segment start. Its length is 0.4 times the average of the two neighboring
                // chords. For points (0,0,0), (1,0,0), (2,0,0) this gives handle1 = (−0.4,0,0),
                // and the next segment's handle0 becomes (0.4,0,0).
                Vector3 position2 = controlPoints[i + 2];
                Vector3 normalOfPosition1 = Vector3.Normalize(position0 - position2);
                handle1 = normalOfPosition1 * (((position2 - position1).magnitude + (position1 - position0).magnitude) / 2.0f) * PathRenderer.BezierHandleTangentScale;
            }

            // The handles are offsets; a and b are the absolute inner Bézier control points built
            // from them.
            Vector3 a = position0 + handle0;
            Vector3 b = position1 + handle1;

            float length = 0;

            Vector3 pos = position0;
            float t = 0;

            // The length is estimated by adding the chords between successive samples. Math.Min
            // clamps t to exactly 1 on the last step, so the true end point is always sampled.
            while (true)
            {
                t = (float)Math.Min(1f, t + BezierPathPrecision);

                float t2 = t * t;
                float t3 = t2 * t;
                float i3 = 1 - t;
                float i2 = i3 * i3;
                float i1 = i2 * i3;

                // Cubic Bernstein form: (1−t)³·P0 + 3t(1−t)²·A + 3t²(1−t)·B + t³·P1.
                Vector3 p = i1 * position0 + 3 * t * i2 * a + 3 * t2 * i3 * b + t3 * position1;
                length += Vector3.Distance(p, pos);

                // The loop breaks only after the t = 1 sample has been added to the length.
                if (t >= 1)
                {
                    break;
                }

                pos = p;
            }

            // The service receives the relative handles, not a and b, along with the accumulated
            // distances, width and material index.
            CurvedLineToRender curvedLine = curvedLineRendererService.CreateLine(position0, cumulativeDistance, handle0, position1, cumulativeDistance + length, handle1, width, color0, color1, materialIndex);
            curvedLineToRenderToFill.Add(curvedLine);

            cumulativeDistance += length;
        }
    }

    /// <summary>
    /// Encodes the two GPU slots into a color.
    /// </summary>
    public static Color32 GetEncodedColor(int gpuColorSlot0, int gpuColorSlot1 = 65535)
    {
        // Each slot is split into a low byte and a high byte: slot 0 goes into red/green and slot
        // 1 into blue/alpha. For example, slot 0 = 300 (0x012C) gives red 44 and green 1, and the
        // default 65535 gives blue 255 and alpha 255. Bits above 16 are dropped.
        int red = 0xff;
        int green = 0xff00;

        int lowBitA = gpuColorSlot0 & red;
        int highBitA = (gpuColorSlot0 & green) >> 8;

        int lowBitB = gpuColorSlot1 & red;
        int highBitB = (gpuColorSlot1 & green) >> 8;

        return new Color32((byte)lowBitA, (byte)highBitA, (byte)lowBitB, (byte)highBitB);
    }
    #endregion

    #region View Element
    public override System.Collections.IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        // Base binding completes before this object registers itself as both the path renderer and
        // the trajectory computing service.
        yield return base.BindServices(serviceContainer);
        base.SetLastError(0, "Waiting for dependencies.");
        serviceContainer.AddService<IPathRendererService>(this);
        serviceContainer.AddService<IFleetTrajectoryComputingService>(this);
    }

    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        // Removes the services in reverse order of registration, then lets the base unbind.
        serviceContainer.RemoveService<IFleetTrajectoryComputingService>();
        serviceContainer.RemoveService<IPathRendererService>();
        base.UnbindServices(serviceContainer);
    }

    /// <summary>
    /// OnPreCullHook never consumes orders. This method or Unload is the only way to empty the
    /// list, and an empty list is what starts the fade-out.
    /// </summary>
    public void ClearPathData()
    {
        pathDatasToDisplay.Clear();
    }

    /// <summary>
    /// Clears all path rendering orders, and then render the given path.
    /// </summary>
    public void ClearPathDataAndRenderPath(Movement movement, GalaxyPath path, PathfindingRendererData overrideData, Empire otherEmpire = null)
    {
        // Clearing first makes the new path replace earlier orders instead of drawing on top of
        // them.
        ClearPathData();
        RenderPath(movement, path, overrideData, otherEmpire);
    }

    public override System.Collections.IEnumerator Load()
    {
        yield return base.Load();

        // Fills the type-to-prefab map that GetPathPointInstance instantiates from.
        if (this.pathPointPrefabDefinitions != null)
        {
            for (int i = 0; i < this.pathPointPrefabDefinitions.Length; i++)
            {
                pointPrefabsByType.Add(this.pathPointPrefabDefinitions[i].TypeName, this.pathPointPrefabDefinitions[i].Prefab);
            }
        }

        // Polls once per frame until the curved line service appears and logs a warning every 100
        // frames. There is no timeout, so Load does not finish until the service exists.
        int warnCount = 0;
        ICurvedLineRendererService curvedLineRendererService = null;
        while (curvedLineRendererService == null)
        {
            curvedLineRendererService = Cyrotor.Unity.Framework.Services.GetService<ICurvedLineRendererService>();
            if (curvedLineRendererService == null)
            {
                warnCount++;
                if (warnCount % 100 == 0)
                {
                    Diagnostics.LogWarning("Still waiting for service [{0}]", typeof(ICurvedLineRendererService));
                }

                yield return null;
            }
        }

        curveMaterialIndex = curvedLineRendererService.GetMaterialIndex(this.pathCurveMaterial);
        if (curveMaterialIndex < 0)
        {
            Diagnostics.LogError("The material [{0}] is not registered in the service [{1}]", this.pathCurveMaterial.name, typeof(ICurvedLineRendererService));
            curveMaterialIndex = 0;
        }

        // The service targets are captured once here. RenderPath asserts the wrappers are set and
        // DisplayMovement checks their targets.
        pathfindingService = new Cyrotor.WeakReference<IPathfindingService>(Cyrotor.Unity.Framework.Services.GetService<IPathfindingService>());
        positionningService = new Cyrotor.WeakReference<IPositioningService>(Cyrotor.Unity.Framework.Services.GetService<IPositioningService>());

        // Registers the "pre-render" hook.
        cameraPreRenderHookHandlerWhereHookIsRegistered = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(this.rendererContextIndex);
        if (cameraPreRenderHookHandlerWhereHookIsRegistered != null)
        {
            cameraPreRenderHookHandlerWhereHookIsRegistered.OnPreCullHook += this.OnPreCullHook;
        }

        // Retrieve the GPU slot.
        colorEvolutionService = Cyrotor.Unity.Graphics.Services.GetService<IGPUColorEvolutionService>(5);
        // Both slots start at hiddenColor, so the path and the portal stay invisible until
        // OnPreCullHook fades them in.
        this.gpuColorSlot = colorEvolutionService.RegisterColorSlot(hiddenColor);
        this.portalGPUColorSlot = colorEvolutionService.RegisterColorSlot(hiddenColor);

        // This must run before the portal is colored below, otherwise its materials would be set
        // through property ID −1.
        this.colorSlotPropertyID = Shader.PropertyToID(ColorSlotPropertyName);

        // Instantiate the portal instance
        if (this.portalInstance == null)
        {
            // The PathPortalInstance constructor leaves the portal Inactive and hidden. Here it is
            // parented under this object and tied to the portal color slot.
            View.AssertNotNull(this.portalPrefab);
            this.portalInstance = new PathPortalInstance(GameObject.Instantiate<GameObject>(this.portalPrefab));
            this.portalInstance.GameObject.transform.parent = base.gameObject.transform;
            this.ApplyColorInfoToGraphicComponent(this.portalInstance.GameObject, this.portalGPUColorSlot, false);
        }
    }

    /// <summary>
    /// Create display orders for all visual elements that could be necessary to represent a path.
    /// </summary>
    public void RenderPath(Movement movement, GalaxyPath path, PathfindingRendererData overrideData, Empire otherEmpire = null)
    {
        // Fails early if Load has not stored the services.
        View.AssertNotNull(this.positionningService);
        View.AssertNotNull(this.pathfindingService);

        PathfindingRendererData data;
        if (overrideData != null)
        {
            // The override is used as is, so the movement-point refills below write into the
            // caller's object.
            data = overrideData;
        }
        else
        {
            data = new PathfindingRendererData();
            if (path != null)
            {
                data.PathFindingData.Copy(path.Data);
            }
        }

        // Color precedence: the other empire's color, then portalColor when the path uses portals,
        // then visibleColor. DisplayMovement uses the same rule but never picks portalColor.
        Color color0;
        if (otherEmpire != null)
        {
            color0 = otherEmpire.Color;
        }
        else if (path != null && path.UsesPortals)
        {
            color0 = this.portalColor;
        }
        else
        {
            color0 = this.visibleColor;
        }

        // A running turn counter shared by every DisplayMovement call and passed by ref. The path
        // end marker shows the value after it plus one.
        int controlPointIndex = 0;

        // Draws the path drawn from the first fleet position to the current position.
        if (data.StartPosition != null)
        {
            // When a start position is recorded, a curve runs from it into the first hop.
            GalaxyPosition startPosition = data.StartPosition.Value;
            if (movement != null && movement.IsValid)
            {
                // A curve order uses Position0 as the node center, Position1 as the entry point
                // and Position2 as the exit point. Here the exit is offset from the start node
                // toward the goal by visualOrbitRetractation.
                GalaxyPosition visualGoalPosition = this.GetPathCurveVisualStartPosition(movement.Start, movement.Goal);

                GalaxyPosition visualPosition = positionningService.Target.Get3DPosition(movement.Start);

                this.pathDatasToDisplay.Add(new PathDataToDisplay
                                            {
                                                Type = PathCurveTypeName,
                                                Position0 = visualPosition,
                                                Position1 = startPosition,
                                                Position2 = visualGoalPosition,
                                                Bool0 = otherEmpire != null,
                                                Color0 = color0,
                                            });

                // Refills the movement points when the start node allows it.
                GameNode gameNode = positionningService.Target.GetGameNode(movement.Start);
                // Refilling at the start node means the first hop is costed from full movement
                // points.
                if (gameNode.RefillMovementPoints)
                {
                    data.PathFindingData.CurrentMovementPoints = data.PathFindingData.MaximumMovementPoints;
                }
            }
            else if (path != null && path.PathPositions != null && path.PathPositions.Length >= 2)
            {
                // If there is no fleet at the given position, we just assume that the path is oriented from the second position to the first.
                GameNode gameNode = positionningService.Target.GetGameNode(path.PathPositions[0]);
                Game.AssertNotNull(gameNode);

                // With no valid movement, the first two path positions take the roles of start and
                // goal.
                GalaxyPosition visualGoalPosition0 = this.GetPathCurveVisualStartPosition(path.PathPositions[0], path.PathPositions[1]);

                GalaxyPosition visualPosition = positionningService.Target.Get3DPosition(path.PathPositions[0]);

                this.pathDatasToDisplay.Add(new PathDataToDisplay
                                            {
                                                Type = PathCurveTypeName,
                                                Position0 = visualPosition,
                                                Position1 = startPosition,
                                                Position2 = visualGoalPosition0,
                                                Bool0 = otherEmpire != null,
                                                Color0 = color0,
                                            });

                // But we refill movement points if needed.
                if (gameNode.RefillMovementPoints)
                {
                    data.PathFindingData.CurrentMovementPoints = data.PathFindingData.MaximumMovementPoints;
                }
            }
        }

        // Draws the path from the movement.
        if (movement != null && movement.IsValid)
        {
            // The movement hop is drawn separately only when the path does not already begin with
            // the same start→goal pair; otherwise the path loop below draws it. Passing
            // movement.Progress keeps markers for the part already travelled from being drawn.
            if (path == null || path.PathPositions == null || path.PathPositions.Length <= 1 || path.PathPositions[0] != movement.Start || path.PathPositions[1] != movement.Goal)
            {
                this.DisplayMovement(data, movement.Start, movement.Goal, movement.Settings, ref controlPointIndex, movement.Progress, otherEmpire);

                if (path != null && path.PathPositions != null && path.PathPositions.Length > 1)
                {
                    // Adds a joint curve at movement.Goal that links the movement hop to the
                    // path's second position.
                    GalaxyPosition visualStartPosition = this.GetPathCurveVisualStartPosition(movement.Goal, movement.Start);
                    GalaxyPosition visualGoalPosition = this.GetPathCurveVisualStartPosition(movement.Goal, path.PathPositions[1]);

                    GalaxyPosition visualPosition = positionningService.Target.Get3DPosition(movement.Goal);

                    this.pathDatasToDisplay.Add(new PathDataToDisplay
                                                {
                                                    Type = PathCurveTypeName,
                                                    Position0 = visualPosition,
                                                    Position1 = visualStartPosition,
                                                    Position2 = visualGoalPosition,
                                                    Bool0 = otherEmpire != null,
                                                    Color0 = color0,
                                                });
                }
            }

            // When a fleet has total control of the path, we refill its movement points at each end node it passes through.
            GameNode gameNode = positionningService.Target.GetGameNode(movement.Goal);
            // A refill at the goal after the movement hop means the following hops start a new
            // count there.
            if (gameNode.RefillMovementPoints)
            {
                data.PathFindingData.CurrentMovementPoints = data.PathFindingData.MaximumMovementPoints;
            }
        }

        // Draws the path.
        if (path != null && path.PathPositions != null && path.PathPositions.Length >= 1)
        {
            // Each hop is drawn with progress 0, with a refill at each arrival node that allows
            // it. For example, 4 positions give 3 hops here and 2 inner curves below.
            if (path.PathPositions.Length >= 2)
            {
                // Draws movements for the whole path.
                for (int index = 0; index < path.PathPositions.Length - 1; index++)
                {
                    this.DisplayMovement(data, path.PathPositions[index], path.PathPositions[index + 1], path.Settings, ref controlPointIndex, 0f, otherEmpire);

                    // When a fleet has total control of the path, we refill its movement points at each end node it passes through.
                    GameNode gameNode = positionningService.Target.GetGameNode(path.PathPositions[index + 1]);
                    if (gameNode.RefillMovementPoints)
                    {
                        data.PathFindingData.CurrentMovementPoints = data.PathFindingData.MaximumMovementPoints;
                    }
                }
            }

            // Adds one curve at every node strictly between the first and last positions, entering
            // from the previous node and leaving toward the next.
            if (path.PathPositions.Length >= 3)
            {
                // Draws path inner curves.
                for (int index = 0; index < path.PathPositions.Length - 2; index++)
                {
                    GalaxyPosition visualGoalPosition = this.GetPathCurveVisualStartPosition(path.PathPositions[index + 1], path.PathPositions[index]);
                    GalaxyPosition visualGoalPosition2 = this.GetPathCurveVisualStartPosition(path.PathPositions[index + 1], path.PathPositions[index + 2]);

                    GalaxyPosition visualPosition = positionningService.Target.Get3DPosition(path.PathPositions[index + 1]);

                    this.pathDatasToDisplay.Add(new PathDataToDisplay
                                                {
                                                    Type = PathCurveTypeName,
                                                    Position0 = visualPosition,
                                                    Position1 = visualGoalPosition,
                                                    Position2 = visualGoalPosition2,
                                                    Bool0 = otherEmpire != null,
                                                    Color0 = color0,
                                                });
                }
            }
        }

        // The end marker uses the path when it has at least two positions, and the movement goal
        // otherwise. controlPointIndex is passed by value, so the end marker shows one more than
        // the last turn marker, capped at 99.
        if (path != null && path.PathPositions != null && path.PathPositions.Length >= 2)
        {
            GameNode endGameNode = positionningService.Target.GetGameNode(path.PathPositions[path.PathPositions.Length - 1]);
            GalaxyPosition visualEndPosition = endGameNode.GalaxyPosition;
            GalaxyPosition visualEndStartPosition = this.GetPathCurveVisualStartPosition(path.PathPositions[path.PathPositions.Length - 1], path.PathPositions[path.PathPositions.Length - 2]);
            this.DisplayPathEnd(visualEndStartPosition, visualEndPosition, controlPointIndex, color0, otherEmpire != null);
        }
        else if (movement != null && movement.IsValid)
        {
            GameNode endGameNode = positionningService.Target.GetGameNode(movement.Goal);
            GalaxyPosition visualEndPosition = endGameNode.GalaxyPosition;
            GalaxyPosition visualEndStartPosition = this.GetPathCurveVisualStartPosition(movement.Goal, movement.Start);
            this.DisplayPathEnd(visualEndStartPosition, visualEndPosition, controlPointIndex, color0, otherEmpire != null);

        }
    }

    /// <summary>
    /// Cleans everything.
    /// </summary>
    public override void Unload()
    {
        // Frees both color slots and marks them −1.
        if (this.colorEvolutionService != null)
        {
            this.colorEvolutionService.FreeColorSlot(this.gpuColorSlot);
            this.colorEvolutionService.FreeColorSlot(this.portalGPUColorSlot);
            this.gpuColorSlot = -1;
            this.portalGPUColorSlot = -1;
        }

        if (this.cameraPreRenderHookHandlerWhereHookIsRegistered != null)
        {
            // Unsubscribes so the camera hook stops calling into this unloaded instance.
            this.cameraPreRenderHookHandlerWhereHookIsRegistered.OnPreCullHook -= this.OnPreCullHook;
        }

        this.cameraPreRenderHookHandlerWhereHookIsRegistered = null;

        // Clearing the prefab map lets a later Load add the same type names again without
        // duplicate-key exceptions.
        this.pointPrefabsByType.Clear();
        this.pathDatasToDisplay.Clear();
        // Returns the displayed points to the pool and hands all curves back to the line service.
        this.ReleasePoints();
        this.ReleaseCurves();

        // Reset so the next portal object captures its own starting rotation.
        this.pathPortalInitialRotation = Quaternion.identity;

        this.portalInstance = null;
        base.Unload();
    }
    #endregion

    #region IFleetTrajectoryComputingService
    /// <summary>
    /// Returns three extra control points forming a small turn near the node when entry and exit
    /// are within uTurnMaxAngle of each other, meaning the path doubles back. Otherwise it returns
    /// an empty list and the curve bends directly.
    /// </summary>
    public List<Vector3> ComputeControlPointsForArcAroundNode(Vector3 nodePosition, Vector3 startPosition, Vector3 endPosition, Quaternion startOrientation, Quaternion endOrientation, float uTurnMaxAngle, float uTurnRadius, float angleMinPrecision)
    {
        List<Vector3> result = new List<Vector3>();

        Vector3 vector0 = startPosition - nodePosition;
        Vector3 vector1 = endPosition - nodePosition;
        // Vector3.Angle gives 0 to 180 degrees. The sign comes from the cross product's y
        // component, so a negative angle means the rotation from the entry arm to the exit arm has
        // a negative y cross.
        float angle = Vector3.Angle(vector0, vector1);
        if (Vector3.Cross(vector0, vector1).y < 0f)
        {
            angle = -angle;
        }

        // With the default 20°, a path that enters and leaves toward the same neighbor (angle near
        // 0) gets the extra points; a 90° bend does not.
        if (angle < uTurnMaxAngle && angle > -uTurnMaxAngle)
        {
            Vector3 pos;
            Vector3 normalOfPosition;
            Vector3 orthonormalVector;

            // The longer arm is reduced to the shorter arm's length by rotating the shorter arm
            // onto it. pos is the midpoint of that point and the other arm's end, and
            // normalOfPosition points from pos toward the node.
            if (vector0.sqrMagnitude > vector1.sqrMagnitude)
            {
                Vector3 middlePos = nodePosition + (Quaternion.AngleAxis(-angle, Vector3.up) * vector1);
                pos = (middlePos + endPosition) / 2.0f;
                normalOfPosition = nodePosition - pos;
                normalOfPosition.Normalize();
                orthonormalVector = middlePos - pos;
            }
            else
            {
                // Mirror case: the start arm is rotated onto the longer end arm, so the cross
                // vector again runs from pos toward the start side.
                Vector3 middlePos = nodePosition + (Quaternion.AngleAxis(angle, Vector3.up) * vector0);
                pos = (startPosition + middlePos) / 2.0f;
                normalOfPosition = nodePosition - pos;
                normalOfPosition.Normalize();
                orthonormalVector = startPosition - pos;
            }

            // Below angleMinPrecision the two arms nearly coincide and the cross vector is almost
            // zero. A vector perpendicular to the normal in the XZ plane is used instead.
            if (Mathf.Abs(angle) < angleMinPrecision)
            {
                orthonormalVector.x = -normalOfPosition.z;
                orthonormalVector.z = normalOfPosition.x;
            }
            else
            {
                orthonormalVector.Normalize();
            }

            // The turn is centered 2·uTurnRadius from pos toward the node. With the defaults, the
            // points sit 0.2 to either side of a center 0.4 inward, plus an apex 0.6 inward. The
            // first point is on the start side, so the curve runs start, side, apex, other side,
            // end.
            Vector3 p = (pos + (normalOfPosition * (uTurnRadius * 2.0f)));
            result.Add(p + (orthonormalVector * uTurnRadius));
            result.Add(p + (normalOfPosition * uTurnRadius));
            result.Add(p - (orthonormalVector * uTurnRadius));
        }

        return result;
    }
    #endregion

    #region Render
    /// <summary>
    /// The render method, manages the display of all elements to display for the pathes.
    /// Called near the end of the Rendering pipeline.
    /// </summary>
    private void OnPreCullHook(Camera camera)
    {
        // The removal timer below compares against this time.
        float currentTime = Time.time;

        // Work to do?
        if (this.pathDatasToDisplay.Count > 0)
        {
            // Stops any ongoing removal process.
            this.discardedElementsRemovalDate = -1f;

            // Releases all point and curve elements because they will be reallocated according to the latest orders.
            this.ReleasePoints();
            // All elements are released and rebuilt from the full order list every frame. Pooling
            // keeps this to reactivating existing objects rather than instantiating new ones.
            this.ReleaseCurves();

            bool showPortal = false;

            // After the loop this holds the last order's color. That one color drives the shared
            // path slot, so every point and curve fades toward the color of the final order.
            Color currentColor0 = this.visibleColor;

            // For all orders...
            for (int i = 0; i < this.pathDatasToDisplay.Count; i++)
            {
                PathDataToDisplay pathDataToDisplay = this.pathDatasToDisplay[i];

                currentColor0 = pathDataToDisplay.Color0;

                if (pathDataToDisplay.Type == PathControlPointTypeName || pathDataToDisplay.Type == PathEndControlPointTypeName)
                {
                    // Turn and end markers are looked up by index, because their quad width was
                    // fixed from the index when they were created.
                    PathPointInstance pointInstance = GetPathPointInstance(pathDataToDisplay.Type, pathDataToDisplay.Bool0, pathDataToDisplay.Index0);
                    pointInstance.Position = pathDataToDisplay.Position0;
                    this.displayedPoints.Add(pointInstance);
                }
                else if (pathDataToDisplay.Type == PathPointTypeName)
                {
                    PathPointInstance pointInstance = GetPathPointInstance(pathDataToDisplay.Type, pathDataToDisplay.Bool0);
                    pointInstance.Position = pathDataToDisplay.Position0;
                    this.displayedPoints.Add(pointInstance);
                }
                else if (pathDataToDisplay.Type == PathNodeTypeName)
                {
                    PathPointInstance pointInstance = GetPathPointInstance(pathDataToDisplay.Type, pathDataToDisplay.Bool0);
                    pointInstance.Position = pathDataToDisplay.Position0;
                    this.displayedPoints.Add(pointInstance);
                }
                else if (pathDataToDisplay.Type == PathCurveTypeName)
                {
                    GalaxyPosition p0 = pathDataToDisplay.Position0;
                    GalaxyPosition p1 = pathDataToDisplay.Position1;
                    GalaxyPosition p2 = pathDataToDisplay.Position2;

                    Quaternion q0;
                    Quaternion q1;
                    // v0 runs from the entry point to the node center and v1 from the center to
                    // the exit point.
                    Vector3 v0 = (Vector3)(p0 - p1);
                    Vector3 v1 = (Vector3)(p2 - p0);

                    List<Vector3> additionalControlPoints;

                    // v1 is zero when the exit is the node center itself, as with a path end drawn
                    // at center. The curve then goes straight, with the entry direction at both
                    // ends and no extra points.
                    if (v1 == Vector3.zero)
                    {
                        q0 = Quaternion.FromToRotation(Vector3.forward, v0);
                        q1 = q0;
                        additionalControlPoints = new List<Vector3>();
                    }
                    else
                    {
                        // A longer entry arm is shortened to the exit arm's length along the same
                        // direction, so entry and exit are symmetric. For example, an entry 3
                        // units out and an exit 1.8 out move the entry to 1.8.
                        if (v0.sqrMagnitude > v1.sqrMagnitude)
                        {
                            v0 *= v1.magnitude / v0.magnitude;
                            p1 = p0 - v0;
                        }

                        q0 = Quaternion.FromToRotation(Vector3.forward, v0);
                        q1 = Quaternion.FromToRotation(Vector3.forward, v1);

                        additionalControlPoints = this.ComputeControlPointsForArcAroundNode((Vector3)p0, (Vector3)p1, (Vector3)p2, q0, q1, this.uTurnMaxAngle, this.uTurnRadius, this.angleMinPrecision);
                    }

                    // Each curve runs from entry to exit with width 10, colored through the shared
                    // path slot.
                    PathRenderer.FillCurvedLineToRender((Vector3)p1, q0, (Vector3)p2, q1, this.gpuColorSlot, 10f, this.curveMaterialIndex, additionalControlPoints, this.displayedCurves, ref this.controlPointsCache);
                }
                else if (pathDataToDisplay.Type == PathPortalTypeName)
                {
                    // There is a single portal object, so when several portal orders exist, the
                    // last one decides where it is placed.
                    showPortal = true;
                    GameObject gameObject = this.portalInstance.GameObject;

                    // Identity means "not captured yet". The prefab's first displayed rotation is
                    // stored and composed with each hop's direction.
                    if (pathPortalInitialRotation == Quaternion.identity)
                    {
                        pathPortalInitialRotation = gameObject.transform.rotation;
                    }

                    // The portal sits at the hop midpoint, faces along the hop, and is as tall as
                    // the hop length plus pathPortalHeightMargin.
                    Vector3 pos = (Vector3)((pathDataToDisplay.Position0 + pathDataToDisplay.Position1) * 0.5f);
                    Vector3 diff = (Vector3)(pathDataToDisplay.Position1 - pathDataToDisplay.Position0);
                    float mag = diff.magnitude;
                    Quaternion rotation = Quaternion.FromToRotation(Vector3.forward, diff / mag) * pathPortalInitialRotation;

                    gameObject.transform.position = pos;
                    gameObject.transform.rotation = rotation;
                    gameObject.transform.localScale = new Vector3(this.pathPortalWidth, mag + this.pathPortalHeightMargin, 0f);
                }
            }

            ICurvedLineRendererService curvedLineRendererService = Cyrotor.Unity.Framework.Services.GetService<ICurvedLineRendererService>();
            // Curves are shown only after all orders have been turned into segments.
            for (int i = 0, count = displayedCurves.Count; i < count; i++)
            {
                CurvedLineToRender l = displayedCurves[i];
                curvedLineRendererService.ShowLine(l);
            }

            // State changes happen only on a transition, so a fade is not restarted every frame
            // while the portal need stays the same.
            if (!showPortal && portalInstance != null && portalInstance.State != PathPortalInstance.PortalState.FadingOut)
            {
                portalInstance.SetState(PathPortalInstance.PortalState.FadingOut);
                if (colorEvolutionService != null)
                {
                    colorEvolutionService.ChangeColorSlot(portalGPUColorSlot, hiddenColor, portalFadeOutSpeed);
                }
            }
            else if (showPortal && portalInstance != null && portalInstance.State != PathPortalInstance.PortalState.Active)
            {
                portalInstance.SetState(PathPortalInstance.PortalState.Active);
                if (colorEvolutionService != null)
                {
                    colorEvolutionService.ChangeColorSlot(portalGPUColorSlot, visibleColor, portalFadeInSpeed);
                }
            }

            if (colorEvolutionService != null)
            {
                // While orders exist, the path slot is driven toward the last order's color at
                // fadeInColorEvolutionSpeed.
                this.colorEvolutionService.ChangeColorSlot(this.gpuColorSlot, currentColor0, fadeInColorEvolutionSpeed);
            }
        }
        else
        {
            // Fades out path and portal.
            portalInstance.SetState(PathPortalInstance.PortalState.FadingOut);
            // With no orders, both slots fade to hidden while the objects stay active, so the fade
            // stays visible.
            if (colorEvolutionService != null)
            {
                this.colorEvolutionService.ChangeColorSlot(this.gpuColorSlot, this.hiddenColor, fadeOutColorEvolutionSpeed);
                colorEvolutionService.ChangeColorSlot(this.portalGPUColorSlot, this.hiddenColor, portalFadeOutSpeed);
            }

            // When a path element is displayed
            if (this.displayedPoints.Count > 0 || this.displayedCurves.Count > 0)
            {
                // The removal is delayed.
                if (this.discardedElementsRemovalDate < 0f)
                {
                    // The removal date is set once per empty stretch; new orders reset it to −1.
                    // With the default 3 seconds, clearing at t = 10 releases the elements at t ≥
                    // 13.
                    this.discardedElementsRemovalDate = currentTime + this.discardDuration;
                }
            }
        }

        // Time to remove path elements?
        if ((this.discardedElementsRemovalDate >= 0f) && (this.discardedElementsRemovalDate <= currentTime))
        {
            // Releases every point and curve and deactivates the portal once the delay has passed.
            this.discardedElementsRemovalDate = -1f;
            this.ReleasePoints();
            this.ReleaseCurves();

            if (this.portalInstance != null)
            {
                this.portalInstance.SetState(PathPortalInstance.PortalState.Inactive);
            }
        }
    }
    #endregion

    #region Instance displaying
    private void DisplayMovement(PathfindingRendererData data, NodePosition start, NodePosition end, PathfindingRequestSettings settings, ref int controlPointIndex, float currentProgress, Empire otherEmpire = null)
    {
        // Throws rather than asserting when a service target is missing.
        if (positionningService == null || positionningService.Target == null)
        {
            throw new Cyrotor.Diagnostics.Exception("Positionning service not available.");
        }

        if (pathfindingService == null || pathfindingService.Target == null)
        {
            throw new Cyrotor.Diagnostics.Exception("Pathfinding service not available.");
        }

        PathfindingData pathfindingData = data.PathFindingData;

        Color color0;
        if (otherEmpire != null)
        {
            color0 = otherEmpire.Color;
        }
        else
        {
            color0 = this.visibleColor;
        }

        // Each visual endpoint is offset from its node toward the other node, as reported by the
        // positioning service.
        GalaxyPosition visualStartPosition = positionningService.Target.GetMovementStartPosition(start, end);
        GalaxyPosition visualEndPosition = positionningService.Target.GetMovementStartPosition(end, start);

        GalaxyPosition visualMovementDirection = visualEndPosition - visualStartPosition;

        // Refills the movement points when needed and display the control points (turn number).
        if (pathfindingData.CurrentMovementPoints <= float.Epsilon)
        {
            // Exhausted points at hop start begin a new turn. The points are refilled and, for a
            // hop not yet started, a turn marker with the next index goes at the hop start.
            pathfindingData.CurrentMovementPoints += pathfindingData.MaximumMovementPoints;

            // An in-progress hop has already left its start, so no marker is placed there.
            if (currentProgress == 0f)
            {
                controlPointIndex = (int)System.Math.Min(controlPointIndex + 1, MaxTurnDisplayable);
                this.pathDatasToDisplay.Add(new PathDataToDisplay
                                            {
                                                Type = PathControlPointTypeName,
                                                Position0 = visualStartPosition,
                                                Index0 = controlPointIndex,
                                                Bool0 = otherEmpire != null,
                                                Color0 = color0,
                                            });
            }
        }

        // The transition method chooses the branch below, and its cost is spent from
        // CurrentMovementPoints.
        var transitionCost = pathfindingService.Target.GetTransitionCost(pathfindingData, start, end, settings);

        float cost = transitionCost.Cost;

        switch (transitionCost.Method)
        {
            case PathfindingTransitionMethod.Wormhole:
                {
                    // An in-progress wormhole hop restarts from the points recorded at move start.
                    // The cost is then deducted in one piece and no points are drawn.
                    if (currentProgress > 0f)
                    {
                        pathfindingData.CurrentMovementPoints = data.MovementPointAtMoveStart;
                    }
                    else if (pathfindingData.CurrentMovementPoints <= float.Epsilon)
                    {
                        pathfindingData.CurrentMovementPoints += pathfindingData.MaximumMovementPoints;
                    }

                    // A zero, negative or infinite cost leaves the points untouched.
                    if (cost <= 0f || cost == float.PositiveInfinity)
                    {
                        break;
                    }

                    pathfindingData.CurrentMovementPoints -= cost;
                }
                break;

            case PathfindingTransitionMethod.Portal:
                {
                    // Same point handling as the wormhole case but with no cost guard. A portal
                    // order from start to end is added in portalColor.
                    if (currentProgress > 0f)
                    {
                        pathfindingData.CurrentMovementPoints = data.MovementPointAtMoveStart;
                    }
                    else if (pathfindingData.CurrentMovementPoints <= float.Epsilon)
                    {
                        pathfindingData.CurrentMovementPoints += pathfindingData.MaximumMovementPoints;
                    }

                    pathfindingData.CurrentMovementPoints -= cost;

                    this.pathDatasToDisplay.Add(new PathDataToDisplay
                                                {
                                                    Type = PathPortalTypeName,
                                                    Position0 = visualStartPosition,
                                                    Position1 = visualEndPosition,
                                                    Bool0 = otherEmpire != null,
                                                    Color0 = portalColor,
                                                });
                }
                break;

            default:
                {
                    // Markers are only placed for a finite, positive cost.
                    if (cost <= 0f || cost == float.PositiveInfinity)
                    {
                        break;
                    }

                    // Starting from progress × cost places markers only on the remaining part. For
                    // example, progress 0.5 with cost 4 starts at spent 2 and walks the last 2.
                    float spent = currentProgress * cost;

                    while (true)
                    {
                        float diff;
                        // Each step spends the fractional part of the points first, then whole
                        // points. Example: 2.5 points with cost 3 gives steps of 0.5, 1 and 1,
                        // which reach 0 and refill to the maximum with a turn marker at 2.5/3,
                        // then a final 0.5 ends the hop.
                        float fraction = pathfindingData.CurrentMovementPoints - (float)System.Math.Floor(pathfindingData.CurrentMovementPoints);
                        if (fraction >= float.Epsilon)
                        {
                            diff = System.Math.Min(fraction, cost - spent);
                        }
                        else
                        {
                            diff = System.Math.Min(1f, cost - spent);
                        }

                        pathfindingData.CurrentMovementPoints -= diff;
                        spent += diff;

                        // We stop when the path ends.
                        if (System.Math.Abs(spent - cost) <= 0.001f)
                        {
                            break;
                        }

                        StaticString pointType = PathPointTypeName;
                        // Reaching zero starts a new turn: refill, switch to a turn marker, and
                        // raise the index up to the cap.
                        if (pathfindingData.CurrentMovementPoints <= float.Epsilon)
                        {
                            pathfindingData.CurrentMovementPoints += pathfindingData.MaximumMovementPoints;
                            pointType = PathControlPointTypeName;
                            controlPointIndex = (int)System.Math.Min(controlPointIndex + 1, MaxTurnDisplayable);
                        }

                        // Markers are placed linearly along the straight segment between the two
                        // visual endpoints.
                        float completion = spent / cost;

                        this.pathDatasToDisplay.Add(new PathDataToDisplay
                                                    {
                                                        Type = pointType,
                                                        Position0 = visualStartPosition + (completion * visualMovementDirection),
                                                        Index0 = controlPointIndex,
                                                        Bool0 = otherEmpire != null,
                                                        Color0 = color0,
                                                    });
                    }
                }
                break;
        }
    }

    private void DisplayPathEnd(GalaxyPosition endMovementPosition, GalaxyPosition lastNodePosition, int controlPointIndex, Color color0, bool alternativeShape)
    {
        // The slot angle is used only when the end is not drawn at the node center.
        float endSlotAngle = FleetDockingController_DiplomaticState.FirstAlliedSlotAngle;
        GalaxyPosition visualPosition = endMovementPosition;

        GalaxyPosition pathEndPosition;
        // Placing the end at the center makes the end curve's exit equal the node, which is the
        // zero-v1 straight case in OnPreCullHook.
        if (this.showPathEndAtCenter)
        {
            pathEndPosition = lastNodePosition;
        }
        else
        {
            // Otherwise the end point is placed at the entry's distance from the node, rotated by
            // the slot angle around the y axis.
            pathEndPosition = Quaternion.AngleAxis(endSlotAngle, Vector3.up) * Vector3.back * (lastNodePosition - visualPosition).Magnitude;
            pathEndPosition += lastNodePosition;
        }

        // The increment only affects this local copy; the end marker shows the turn after the last
        // one counted.
        controlPointIndex = (int)System.Math.Min(controlPointIndex + 1, MaxTurnDisplayable);

        // Curve from the entry point around the last node to the end point.
        this.pathDatasToDisplay.Add(new PathDataToDisplay
                                    {
                                        Type = PathCurveTypeName,
                                        Position0 = lastNodePosition,
                                        Position1 = visualPosition,
                                        Position2 = pathEndPosition,
                                        Bool0 = alternativeShape,
                                        Color0 = color0,
                                    });

        // End marker at the end point, carrying the turn number.
        this.pathDatasToDisplay.Add(new PathDataToDisplay
                                    {
                                        Type = PathEndControlPointTypeName,
                                        Position0 = pathEndPosition,
                                        Index0 = controlPointIndex,
                                        Bool0 = alternativeShape,
                                        Color0 = color0,
                                    });
    }

    /// <summary>
    /// Gets an instance of the path point at the given position for the specified type and index.
    /// </summary>
    private PathPointInstance GetPathPointInstance(StaticString type, bool alternativeShape, int controlPointIndex = -1)
    {
        if (StaticString.IsNullOrEmpty(type))
        {
            throw new ArgumentNullException("type");
        }

        PathPointInstance instance = null;

        // We search in available instances.
        int count = this.pointInstancesPool.Count;
        // Linear search for a pooled instance with the same type and index. The match is swapped
        // with the last entry and the last slot removed, which avoids shifting but does not keep
        // pool order.
        for (int i = 0; i < count; i++)
        {
            PathPointInstance current = this.pointInstancesPool[i];
            if (current.Type == type && current.ControlPointIndex == controlPointIndex)
            {
                instance = current;

                this.pointInstancesPool[i] = this.pointInstancesPool[count - 1];
                this.pointInstancesPool.RemoveAt(count - 1);

                break;
            }
        }

        // No instance available?
        if (instance == null)
        {
            // An unknown type yields null and creates nothing.
            if (!pointPrefabsByType.ContainsKey(type))
            {
                return null;
            }

            // We create a new one from the corresponding prefab.
            GameObject gameObject = (GameObject)GameObject.Instantiate((UnityEngine.Object)pointPrefabsByType[type]);
            gameObject.transform.parent = base.gameObject.transform;

            // Marker quads are sized once at creation to 1 + index wide; for example, index 3
            // gives 4 × 1. This is why pool reuse must match the index.
            if (type == PathControlPointTypeName || type == PathEndControlPointTypeName)
            {
                QuadRenderer quadRenderer = gameObject.GetComponent<QuadRenderer>();
                quadRenderer.Size = new Vector2(1 + controlPointIndex, 1f);
            }

            instance = new PathPointInstance(type, gameObject, controlPointIndex);
        }

        // Sets the right color.
        ApplyColorInfoToGraphicComponent(instance.GameObject, this.gpuColorSlot, alternativeShape);
        // Activating also marks it NotAvailable, which is the state ReleasePathPointInstance
        // requires to pool it.
        instance.SetActive(true);

        return instance;
    }

    /// <summary>
    /// Given a start and goal position, will give the visual GalaxyPosition, taking in account the visual retractation of the galaxy.
    /// </summary>
    private GalaxyPosition GetPathCurveVisualStartPosition(NodePosition start, NodePosition goal)
    {
        // Moves visualOrbitRetractation units from the start node toward the goal. Start (0,0,0)
        // and goal (10,0,0) give (1.8,0,0).
        GalaxyPosition startGalaxyPosition = positionningService.Target.Get3DPosition(start);
        GalaxyPosition goalGalaxyPosition = positionningService.Target.Get3DPosition(goal);
        GalaxyPosition direction = (goalGalaxyPosition - startGalaxyPosition).Normalized;
        return startGalaxyPosition + (this.visualOrbitRetractation * direction);
    }
    #endregion

    #region Point and Curve Releasing and Applying methods
    /// <summary>
    /// Makes the given point available for usage.
    /// </summary>
    private void ReleasePathPointInstance(PathPointInstance instance)
    {
        // Only NotAvailable instances are pooled and then set Available, so releasing the same
        // instance twice does not add it twice.
        if ((instance != null) && (instance.State == PathPointInstance.InstanceState.NotAvailable))
        {
            this.pointInstancesPool.Add(instance);
            instance.SetActive(false);
        }
    }

    /// <summary>
    /// Releases all point instances.
    /// </summary>
    private void ReleasePoints()
    {
        for (int i = 0; i < displayedPoints.Count; i++)
        {
            ReleasePathPointInstance(displayedPoints[i]);
        }

        displayedPoints.Clear();
    }

    /// <summary>
    /// Releases all curve instances
    /// </summary>
    private void ReleaseCurves()
    {
        // Each curve is hidden and then released back to the line service, and the list is emptied
        // for the next rebuild.
        ICurvedLineRendererService curvedLineRendererService = Cyrotor.Unity.Framework.Services.GetService<ICurvedLineRendererService>();
        for (int i = 0, count = displayedCurves.Count; i < count; i++)
        {
            CurvedLineToRender l = displayedCurves[i];
            curvedLineRendererService.HideLine(l);
            curvedLineRendererService.ReleaseLine(l);
        }

        displayedCurves.Clear();
    }

    /// <summary>
    /// Applies the color slot information to a given gameobject.
    /// </summary>
    private void ApplyColorInfoToGraphicComponent(GameObject gameObject, int gpuColorSlot, bool alternativeShape)
    {
        // alternativeShape puts 65535 in the second slot (blue and alpha 255); otherwise 0 (blue
        // and alpha 0).
        Color32 encodedColor = GetEncodedColor(gpuColorSlot, alternativeShape ? 65535 : 0);

        // Every supported renderer present on the object gets the encoded color; missing
        // components are skipped.
        QuadRenderer quadRenderer = gameObject.GetComponent<QuadRenderer>();
        if (quadRenderer != null)
        {
            quadRenderer.Color = encodedColor;
        }

        CircleRenderer circleRenderer = gameObject.GetComponent<CircleRenderer>();
        if (circleRenderer != null)
        {
            circleRenderer.Color = encodedColor;
        }

        MeshRenderer meshRenderer = gameObject.GetComponent<MeshRenderer>();
        if ((meshRenderer != null) && (meshRenderer.materials != null))
        {
            // Renderer.materials returns per-renderer material instances, so setting the property
            // here affects only this object.
            for (int j = 0; j < meshRenderer.materials.Length; j++)
            {
                var material = meshRenderer.materials[j];
                material.SetColor(colorSlotPropertyID, encodedColor);
            }
        }
    }
    #endregion

    #region Auxiliary classes
    [Serializable]
    public struct PathPointPrefabDefinition
    {
        /// <summary>
        /// Must equal one of the point type names for its prefab to be found.
        /// </summary>
        [SerializeField]
        public string TypeName;
        [SerializeField]
        public GameObject Prefab;
    }

    /// <summary>
    /// One render order. Curves use Position0 as the node center, Position1 as entry and Position2
    /// as exit. Points use Position0 and Index0. Portals use Position0 to Position1. Bool0 selects
    /// the alternative shape encoding.
    /// </summary>
    public struct PathDataToDisplay
    {
        public StaticString Type;
        public GalaxyPosition Position0;
        public GalaxyPosition Position1;
        public GalaxyPosition Position2;
        public int Index0;
        public bool Bool0;
        public Color Color0;
    }

    /// <summary>
    /// Class used to store and manage dynamically-allocated information to rendering the path.
    /// </summary>
    public class PathPointInstance
    {
        /// <summary>
        /// New instances start Available until GetPathPointInstance activates them.
        /// </summary>
        public PathPointInstance(StaticString type, GameObject gameObject, int controlPointIndex = -1)
        {
            this.State = InstanceState.Available;
            this.Type = type;
            this.GameObject = gameObject;
            this.ControlPointIndex = controlPointIndex;
            // Scans the child mesh renderers and keeps the material of the last one that has a
            // non-null material.
            var meshRenderers = this.GameObject.GetComponentsInChildren<MeshRenderer>();
            if (meshRenderers != null)
            {
                for (int i = 0; i < meshRenderers.Length; i++)
                {
                    MeshRenderer meshRenderer = meshRenderers[i];
                    if (meshRenderer == null)
                    {
                        continue;
                    }

                    Material material = meshRenderer.material;
                    if (material == null)
                    {
                        continue;
                    }

                    this.Material = material;
                }
            }
        }

        /// <summary>
        /// The states an instance can have.
        /// </summary>
        public enum InstanceState
        {
            Available,
            NotAvailable
        }

        public GameObject GameObject { get; private set; }

        public Material Material { get; private set; }

        public Vector3 Position
        {
            get
            {
                View.AssertNotNull(this.GameObject);
                return this.GameObject.transform.position;
            }
            set
            {
                View.AssertNotNull(this.GameObject);
                this.GameObject.transform.position = value;
            }
        }

        public InstanceState State { get; set; }
        public StaticString Type { get; private set; }
        public int ControlPointIndex { get; private set; }

        /// <summary>
        /// Keeps activation and pool state in step: active means NotAvailable, inactive means
        /// Available.
        /// </summary>
        public void SetActive(bool active)
        {
            this.GameObject.SetActive(active);
            this.State = active ? InstanceState.NotAvailable : InstanceState.Available;
        }
    }

    /// <summary>
    /// Portal on destination node to show where the fleet can easely jump.
    /// </summary>
    public class PathPortalInstance
    {
        /// <summary>
        /// Checked in the constructor to exist with at least one material.
        /// </summary>
        private MeshRenderer meshRenderer;
        public PathPortalInstance(GameObject gameObject)
        {
            this.GameObject = gameObject;
            View.AssertNotNull(this.GameObject);

            this.meshRenderer = this.GameObject.GetComponent<MeshRenderer>();
            View.Assert(this.meshRenderer != null && this.meshRenderer.materials.Length > 0);

            this.State = PortalState.Inactive;
            // Starts hidden and Inactive, and becomes visible only through SetState.
            this.GameObject.SetActive(false);
        }

        public enum PortalState
        {
            Inactive,
            FadingOut,
            Active,
        }

        public GameObject GameObject { get; private set; }
        public PortalState State { get; private set; }

        public void SetState(PortalState state)
        {
            // Setting the current state again does nothing. FadingOut and Active both keep the
            // object visible so the color fade can be seen, and only Inactive hides it.
            if (state != this.State)
            {
                this.State = state;
                switch (state)
                {

                    case PortalState.Inactive:
                        this.GameObject.SetActive(false);
                        break;

                    case PortalState.FadingOut:
                    case PortalState.Active:
                        this.GameObject.SetActive(true);
                        break;
                }
            }
        }
    }
    #endregion
}
