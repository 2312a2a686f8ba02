/*
 * Binds a scene object to a simulated encounter ship and keeps the two in step. Ignite is a
 * coroutine and must finish before anything else works. It links the ship to its flotilla through
 * a motion follower, builds the visual prefab, gathers the child modules, and creates and ignites
 * one section component per simulated section. It then waits for two graphics services and runs
 * the remaining setup. Only after that does it set isIgnited, which lets UpdateEntity copy the
 * pose to the transform and redraw the selection box. Damage records per target feed every own
 * hull in a start/add/end pass, and destruction is spread over the remaining sections at even
 * intervals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.InteropServices;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.View;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GalaxyEncounterShip : GalaxyEncounterEntity, ISquadronMotionTarget, IGalaxySquadronTrajectoryHolder, IEncounterEntityShip, IAnimatorsHandler, IGuiBattleCardHolder, IGalaxyEncounterObstacle
{
    /// <summary>
    /// Name of the section visual whose health proportion OnDestructionComplete forces to zero
    /// before the visuals are hidden.
    /// </summary>
    private static string hullSectionVisualName = "Hull";

    /// <summary>
    /// The next four fields are written by OnDestruction and read by UpdateDestruction to pace the
    /// destruction of the remaining sections.
    /// </summary>
    private double destructionDuration;
    private int sectionsToDestroyCount;
    private double remainingDurationBeforeNextSectionDestruction;
    private double delayBetweenSectionsDestruction;

    /// <summary>
    /// Selection box state: InitFeeback creates the renderer and fills the eight corners of the
    /// cube spanning -1..1 on each axis. UpdateSelectionFeeback turns them into the twelve edge
    /// lines, and SetSelected flips visible.
    /// </summary>
    private ProceduralGeometryRenderer<LineInfo> lineRenderer;
    private Vector3[] unitCubeCorners = new Vector3[8];
    private LineInfo[] lines = new LineInfo[12];
    private bool visible;

    /// <summary>
    /// Recomputed in InitFeeback and written into every selection line as 1 or 0, so the shader can
    /// tell own ships from others.
    /// </summary>
    private bool isPlayerEmpire = true;
    /// <summary>
    /// Time.timeSinceLevelLoad captured when the ship becomes selected; copied into each line's
    /// StartTime.
    /// </summary>
    private float visibleStartTime;

    [NonSerialized]
    private MaterialPropertyBlock invisibilityMaterialPropertyBlock;
    /// <summary>
    /// Shader names for the invisibility effect. The static IDs below stay -1 until an Ignite call
    /// that produced a visual object resolves them, and they are then shared by every ship.
    /// </summary>
    private static readonly string InvisibilityOnKeyword = "_INVISIBILITY_ON";
    private static readonly string InvisibilityStatusPropertyName = "_InvisibilityStatus";
    private static readonly string InvisibilityBoundsPropertyName = "_InvisibilityBoundsSize";
    private static readonly string ShipLocalPosPropertyName = "_ShipLocalPos";
    private static int InvisibilityStatusPropertyId = -1;
    private static int InvisibilityBoundsPropertyId = -1;
    private static int ShipLocalPosPropertyId = -1;

    /// <summary>
    /// Packed invisibility transition, as SetInvisibility writes it: x is the start time, y the
    /// value at that start, z the end time and w the target value (0 visible, 1 invisible).
    /// </summary>
    [NonSerialized]
    private Vector4 invisibilityStatus = Vector4.zero;

    /// <summary>
    /// Pose before the latest UpdatePositionAndRotation; the deltas and the selection box corners
    /// are computed from these.
    /// </summary>
    private Vector3 lastPosition;
    private Quaternion lastRotation;

    /// <summary>
    /// The same list is returned by DamagesRecords; one entry per target GUID.
    /// </summary>
    public List<DamagesRecordsOnTarget> damagesRecords = new List<DamagesRecordsOnTarget>();

    /// <summary>
    /// Taken from the first hull in BuildAvailableHulls; stays 0 when the ship has no hull.
    /// </summary>
    private double disappearanceDelayAfterDestruction;

    private IGalaxyModule[] visuals;

    private const string AvoidanceColliderObjectName = "AvoidanceCollider";

    /// <summary>
    /// Set only at the very end of Ignite and cleared by Release; UpdateEntity does nothing while
    /// it is false.
    /// </summary>
    private bool isIgnited;
    private EncounterShip encounterShip;

    /// <summary>
    /// Filled by tag in BuildSubParts: Hull-tagged shooters are switched off by OnDeactivation, and
    /// ShieldDeactivation-tagged ones follow OnShieldDeactivation.
    /// </summary>
    private List<HxFxParticleShooter> particleShootersToStopOnDeactivation = new List<HxFxParticleShooter>();
    private List<HxFxParticleShooter> particleShootersShieldDeactivation = new List<HxFxParticleShooter>();
    private List<GalaxyEncounterModule_Squadron> ownedSquadrons = new List<GalaxyEncounterModule_Squadron>();
    private List<GalaxyEncounterShipSection> sections = new List<GalaxyEncounterShipSection>();
    /// <summary>
    /// Created on first access to Sections.
    /// </summary>
    private ReadOnlyCollection<GalaxyEncounterShipSection> sectionsReadOnly;
    private SkinnedMeshRenderer[] skinnedMeshRenderers;
    private MeshRenderer[] meshRenderers;
    /// <summary>
    /// First meta formation definition whose prerequisites the ship meets; found in
    /// InitAssociatedMetaFormation.
    /// </summary>
    private SquadronMetaFormationDefinition associatedMetaFormationDefinition;

    /// <summary>
    /// Both services are obtained by polling loops in Ignite; SetInvisibility needs them.
    /// </summary>
    private GPUGlobalTimeManager gpuGlobalTimeManager;
    private ShipInvisibilityRenderer shipInvisbilityRenderer;

    /// <summary>
    /// FollowMotionBehaviour copies the follower's rotation; LookAtDirection turns the ship along
    /// its movement, keeping world up.
    /// </summary>
    public enum FacingType
    {
        FollowMotionBehaviour,
        LookAtDirection
    }

    public GalaxyEncounterShip()
    {
    }

    /// <summary>
    /// Vertex data handed to the procedural line renderer: two Vector3 (12 bytes each) and two
    /// floats, 32 bytes in this field order, so the layout must match what the renderer's shader
    /// reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    private struct LineInfo
    {
        public Vector3 Start;
        public Vector3 End;
        public float StartTime;
        public float IsPlayer;
    }

    /// <summary>
    /// Damage dealt by this ship to one target: a rolling recorder built with a 10.0 span, plus a
    /// lifetime total that the recorder never reduces.
    /// </summary>
    public class DamagesRecordsOnTarget : IDisposable
    {
        public DamagesRecordsOnTarget(GameEntityGUID targetGUID, GalaxyModuleHull[] moduleHulls)
        {
            this.TargetGUID = targetGUID;
            this.TargetModuleHulls = moduleHulls;
            this.DamagesRecorder = new TimeSpanValuesRecorder(10.0);
            this.totalDamageDone = 0f;
        }

        public GameEntityGUID TargetGUID { get; private set; }

        public GalaxyModuleHull[] TargetModuleHulls { get; private set; }

        public TimeSpanValuesRecorder DamagesRecorder { get; private set; }

        public float TotalDamageDone { get { return this.totalDamageDone; } }

        #region IDisposable implementation

        private bool disposed;
        private float totalDamageDone;

        public void Dispose()
        {
            this.Dispose(true);
        }

        /// <summary>
        /// The total only grows, while the recorder's accumulated value can fall as old samples age
        /// out; UpdateDamagesRecords uses both.
        /// </summary>
        public void RecordDamages(double time, float damagesValue)
        {
            this.totalDamageDone += damagesValue;
            this.DamagesRecorder.RecordValue(time, damagesValue);
        }

        public override string ToString()
        {
            return string.Format("Damages against {0}: {1}", this.TargetGUID, this.DamagesRecorder.AccumulatedValue);
        }

        /// <summary>
        /// Runs once: the disposed flag is set only in the disposing branch. Nulling
        /// TargetModuleHulls makes GetDamagesRecorderForTarget skip a disposed record.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            if (disposing)
            {
                this.DamagesRecorder.Dispose();
                this.TargetModuleHulls = null;

                this.disposed = true;
            }
        }

        #endregion
    }

    public FacingType FacingUpdateType { get; set; }

    /// <summary>
    /// Rotation from the previous pose to the current one: lastRotation * RotationDelta equals
    /// Rotation.
    /// </summary>
    public Quaternion RotationDelta
    {
        get { return Quaternion.Inverse(lastRotation) * this.Rotation; }
    }

    /// <summary>
    /// Updated only when the position actually changes, so a stationary ship keeps reporting its
    /// last non-zero step.
    /// </summary>
    public Vector3 LastMove { get; private set; }

    private const float AlmostZeroMotionMagnitude = 0.00001f;

    public Vector3 PositionDelta
    {
        get { return this.Position - this.lastPosition; }
    }

    public EncounterEntityMotionFollower MotionFollower { get; private set; }

    /// <summary>
    /// Uses the flotilla follower once Ignite has created it; the actionId argument is not passed
    /// to the follower.
    /// </summary>
    public override void GetPositionAndRotationAtTime(double time, out Vector3 position, out Quaternion rotation, bool ignoreAlterations = false, uint actionId = 0)
    {
        if (this.MotionFollower != null)
        {
            this.MotionFollower.GetPositionAndRotationAtTime(time, out position, out rotation, ignoreAlterations);
        }
        else
        {
            base.GetPositionAndRotationAtTime(time, out position, out rotation, ignoreAlterations, actionId:0);
        }
    }

    public override void GetPositionAndRotationAtTimeWithOffset(double time, Vector3 offset, out Vector3 position, out Quaternion rotation)
    {
        if (this.MotionFollower != null)
        {
            this.MotionFollower.GetPositionAndRotationAtTime(time, offset, out position, out rotation, false);
        }
        else
        {
            base.GetPositionAndRotationAtTimeWithOffset(time, offset, out position, out rotation);
        }
    }

    /// <summary>
    /// Needs MotionFollower, so call only between Ignite and Release. With LookAtDirection, a step
    /// of (0.002, 0, 0) has a squared length of 4e-6, which is under 1e-5, so the rotation is kept
    /// and tiny jitter cannot spin the ship.
    /// </summary>
    public override void UpdatePositionAndRotation(double currentTime)
    {
        var newPosition = this.MotionFollower.Position;
        this.lastPosition = this.Position;
        this.lastRotation = this.Rotation;

        if (this.FacingUpdateType == FacingType.FollowMotionBehaviour)
        {
            this.Rotation = this.MotionFollower.Rotation;
        }
        else
        {
            // Position still holds the old value here because it is assigned only below, so this
            // is the direction of the step being taken.
            var direction = newPosition - Position;
            if (direction.sqrMagnitude > AlmostZeroMotionMagnitude)
            {
                direction = direction.normalized;
                this.Rotation = Quaternion.LookRotation(direction, Vector3.up);
            }
        }

        this.Position = newPosition;

        if (this.Position != this.lastPosition)
        {
            this.LastMove = this.Position - this.lastPosition;
        }
    }

    /// <summary>
    /// Rotates the ship's formation offset by the flotilla's rotation and adds the flotilla's
    /// position. Example: flotilla at (10,0,0) turned 90 degrees about Y with offset (0,0,1) gives
    /// a local (1,0,0) and a result of (11,0,0).
    /// </summary>
    private Vector3 GetPositionInFormation()
    {
        Vector3 localPos = this.GalaxyEncounterFlotilla.transform.rotation*this.encounterShip.FormationPosition;
        return this.GalaxyEncounterFlotilla.transform.position + localPos;
    }

    public GalaxySquadronMatchTrajectory[] Trajectories { get; private set; }

    /// <summary>
    /// Uses the default GetComponentsInChildren, so only active trajectory components are
    /// collected.
    /// </summary>
    public void InitAssaultTrajectories()
    {
        this.Trajectories = this.GetComponentsInChildren<GalaxySquadronMatchTrajectory>();
    }

    public List<DamagesRecordsOnTarget> DamagesRecords { get { return this.damagesRecords; } }

    /// <summary>
    /// Finds or creates the record for the target's GUID; a new record captures the target's hull
    /// array as it is at that moment. A null target is ignored.
    /// </summary>
    public void RecordDamagesAgainstTarget(double time, float damagesValue, GalaxyEncounterShip target)
    {
        if (target == null)
        {
            return;
        }

        DamagesRecordsOnTarget record = this.GetDamagesRecordsOnTarget(target.EncounterEntityGUID);

        if (record == null)
        {
            record = new DamagesRecordsOnTarget(target.EncounterEntityGUID, target.AvailableHulls);
            this.damagesRecords.Add(record);
        }

        record.RecordDamages(time, damagesValue);
    }

    /// <summary>
    /// Linear search returning the first record with this GUID, or null.
    /// </summary>
    public DamagesRecordsOnTarget GetDamagesRecordsOnTarget(GameEntityGUID targetGUID)
    {
        var count = this.damagesRecords.Count;
        for (var i = 0; i < count; i++)
        {
            if (this.damagesRecords[i].TargetGUID == targetGUID)
            {
                return this.damagesRecords[i];
            }
        }

        return null; 
    }

    /// <summary>
    /// Returns the recorder of the first record whose captured hulls include this hull; records
    /// already disposed have null hulls and are skipped.
    /// </summary>
    public TimeSpanValuesRecorder GetDamagesRecorderForTarget(GalaxyModuleHull moduleHull)
    {
        var count = this.damagesRecords.Count;
        for (var i = 0; i < count; i++)
        {
            DamagesRecordsOnTarget record = this.damagesRecords[i];
            var targetModuleHulls = record.TargetModuleHulls;
            if (targetModuleHulls == null)
            {
                continue;
            }

            for (var j = 0; j < targetModuleHulls.Length; j++)
            {
                if (targetModuleHulls[j] == moduleHull)
                {
                    return record.DamagesRecorder;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Three passes over every own hull: StartTargetPass, then AddTarget once for each surviving
    /// record, then EndTargetPass. Records whose recorder reports true on Update and whose value
    /// has decayed to at most 0.0001 are disposed and removed during the pass.
    /// </summary>
    public void UpdateDamagesRecords(double time)
    {
        int damagesRecordsCount = this.damagesRecords.Count;
        int hullsCount = this.AvailableHulls != null ? this.AvailableHulls.Length : 0;
        
        for (int h = 0; h < hullsCount; h++)
        {
            this.AvailableHulls[h].StartTargetPass();
        }

        for (int i = 0; i < damagesRecordsCount; i++)
        {
            DamagesRecordsOnTarget record = this.damagesRecords[i];
            TimeSpanValuesRecorder recorder = record.DamagesRecorder;

            // After a removal, i and the count are both decremented so the record that shifts into
            // slot i is not skipped. Example: with [A,B,C], removing A at i=0 makes i -1, and the
            // loop moves on to B at index 0.
            if (recorder.Update(time) && recorder.AccumulatedValue <= 0.0001f)
            {
                record.Dispose();
                record = null;
                recorder = null;

                this.damagesRecords.RemoveAt(i);
                i--;
                damagesRecordsCount--;
            }

            if (record != null)
            {
                for (int h = 0; h < hullsCount; h++)
                {
                    // Uses the target's first captured hull, so every kept record must have been
                    // created with a non-empty hull array.
                    this.AvailableHulls[h].AddTarget(record.TargetModuleHulls[0], recorder.AccumulatedValuePerSecond, record.TotalDamageDone);
                }
            }
        }

        for (int h = 0; h < hullsCount; h++)
        {
            this.AvailableHulls[h].EndTargetPass();
        }
    }

    /// <summary>
    /// Each record is disposed before the list is cleared so their recorders are released.
    /// </summary>
    private void ClearDamagesRecords()
    {
        int damagesRecordsCount = this.damagesRecords.Count;
        for (int i = 0; i < damagesRecordsCount; i++)
        {
            this.damagesRecords[i].Dispose();
        }

        this.damagesRecords.Clear();
    }

    public IGalaxyModule[] Visuals { get { return this.visuals; } }

    public GalaxyModuleTurret[] AvailableTurrets { get; private set; }

    public GalaxyModuleShipSection[] AvailableShipSections { get; private set; }

    public GalaxyModuleShield[] AvailableShields { get; private set; }

    public GalaxyModuleHull[] AvailableHulls { get; private set; }

    public List<GalaxyEncounterModule_Squadron> OwnedSquadrons { get { return this.ownedSquadrons; } }

    /// <summary>
    /// Linear Contains check keeps each squadron registered at most once.
    /// </summary>
    public void RegisterSquadron(GalaxyEncounterModule_Squadron squadron)
    {
        if (!this.ownedSquadrons.Contains(squadron))
        {
            this.ownedSquadrons.Add(squadron);
        }
    }

    /// <summary>
    /// Returns the first turret with this Name, or null before BuildSubParts or when there is no
    /// match.
    /// </summary>
    public GalaxyModuleTurret GetTurretByName(string turretName)
    {
        if (this.AvailableTurrets == null)
        {
            return null;
        }

        for (int i = 0; i < this.AvailableTurrets.Length; i++)
        {
            if (this.AvailableTurrets[i].Name == turretName)
            {
                return this.AvailableTurrets[i];
            }
        }

        return null;
    }

    public GalaxyModuleShipSection GetSectionVisualByName(string sectionVisualName)
    {
        if (this.AvailableShipSections == null)
        {
            return null;
        }

        for (int i = 0; i < this.AvailableShipSections.Length; i++)
        {
            if (this.AvailableShipSections[i].SectionName == sectionVisualName)
            {
                return this.AvailableShipSections[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Shooters are turned on while the shield is down and off when it is back.
    /// </summary>
    public void OnShieldDeactivation(bool deactivated)
    {
        for (int i = 0; i < this.particleShootersShieldDeactivation.Count; i++)
        {
            this.particleShootersShieldDeactivation[i].On = deactivated;
        }
    }

    /// <summary>
    /// Needs visuals built by BuildSubParts; every visual is asked to deactivate after 2 seconds.
    /// </summary>
    public void OnDeactivation()
    {
        for (int i = 0; i < this.particleShootersToStopOnDeactivation.Count; i++)
        {
            this.particleShootersToStopOnDeactivation[i].On = false;
        }

        IGalaxyModule[] _visuals = this.Visuals;
        foreach (IGalaxyModule visual in _visuals)
        {
            visual.DeactivateIn(2.0f);
        }
    }

    /// <summary>
    /// The builders below pass true, so modules on inactive children are included too.
    /// </summary>
    private void BuildAvailableTurrets()
    {
        this.AvailableTurrets = this.GetComponentsInChildren<GalaxyModuleTurret>(true);
    }

    private void BuildAvailableShipSections()
    {
        this.AvailableShipSections = this.GetComponentsInChildren<GalaxyModuleShipSection>(true);
    }

    private void BuildAvailableShields()
    {
        this.AvailableShields = this.GetComponentsInChildren<GalaxyModuleShield>(true);
    }

    private void BuildAvailableHulls()
    {
        this.AvailableHulls = this.GetComponentsInChildren<GalaxyModuleHull>(true);
        if (this.AvailableHulls != null && this.AvailableHulls.Length > 0)
        {
            this.disappearanceDelayAfterDestruction = this.AvailableHulls[0].DisappearanceDelayAfterDestruction;
        }
    }

    private void BuildAvailableVisuals()
    {
        this.visuals = this.GetComponentsInChildren<IGalaxyModule>(true);
    }

    /// <summary>
    /// A shooter tagged Destruction is skipped even if it carries other tags. One tagged both Hull
    /// and ShieldDeactivation goes into both lists. Hulls are built first so the disappearance
    /// delay is known.
    /// </summary>
    private void BuildSubParts()
    {
        HxFxParticleShooter[] shooters = this.GetComponentsInChildren<HxFxParticleShooter>(true);
        if (shooters != null)
        {
            for (int i = 0; i < shooters.Length; ++i)
            {
                if (shooters[i].ContainsTag("Destruction"))
                {
                    continue;
                }

                if (shooters[i].ContainsTag("Hull"))
                {
                    this.particleShootersToStopOnDeactivation.Add(shooters[i]);
                }

                if (shooters[i].ContainsTag("ShieldDeactivation"))
                {
                    this.particleShootersShieldDeactivation.Add(shooters[i]);
                }
            }
        }

        this.BuildAvailableHulls();
        this.BuildAvailableTurrets();
        this.BuildAvailableShipSections();
        this.BuildAvailableShields();
        this.BuildAvailableVisuals();
    }

    /// <summary>
    /// Only the module arrays are dropped; the shooter lists are left as they are.
    /// </summary>
    private void ReleaseSubParts()
    {
        this.visuals = null;
        this.AvailableHulls = null;
        this.AvailableShields = null;
        this.AvailableShipSections = null;
        this.AvailableTurrets = null;
    }

    /// <summary>
    /// Each visual leaves after the delay, narrowed to float.
    /// </summary>
    private void HideAllVisuals(double delay)
    {
        for (int i = 0; i < this.visuals.Length; ++i)
        {
            this.visuals[i].LeaveIn((float)delay);
        }
    }

    public override void OnUpdateHealth (float newHealth, float deltaHealth, float newHealthRatio)
    {
        base.OnUpdateHealth (newHealth, deltaHealth, newHealthRatio);
    }

    /// <summary>
    /// Ignored while destruction is running or already done. The duration is divided evenly among
    /// sections that are neither destroyed nor being destroyed. Example: 3.0 seconds over 4
    /// sections gives 0.75 seconds each. With zero sections the division is floating point and does
    /// not throw.
    /// </summary>
    public override void OnDestruction(double destructionDuration)
    {
        if (this.HasBeenDestroyed)
        {
            return;
        }

        if (this.IsBeingDestroyed)
        {
            return;
        }

        this.sectionsToDestroyCount = 0;
        for (int i = 0; i < this.sections.Count; i++)
        {
            if (!sections[i].HasBeenDestroyed && !this.sections[i].IsBeingDestroyed)
            {
                this.sectionsToDestroyCount++;
            }
        }

        this.destructionDuration = destructionDuration;
        // Zero so the first UpdateDestruction call destroys a section right away.
        this.remainingDurationBeforeNextSectionDestruction = 0.0;
        this.delayBetweenSectionsDestruction = this.destructionDuration / this.sectionsToDestroyCount;

        base.OnDestruction(destructionDuration);
    }

    /// <summary>
    /// Skipped once destroyed. The hull section visual is shown at zero health, then every visual
    /// leaves after the delay read from the first hull.
    /// </summary>
    public override void OnDestructionComplete()
    {
        if (this.HasBeenDestroyed)
        {
            return;
        }

        IGalaxyModuleSection galaxySection = this.GetSectionVisualByName(hullSectionVisualName);
        if (galaxySection != null)
        {
            galaxySection.HealthProportion = 0.0f;
        }
        HideAllVisuals(this.disappearanceDelayAfterDestruction);

        base.OnDestructionComplete();
    }

    /// <summary>
    /// When the timer runs out, the first remaining section gets both Destruction and
    /// DestructionComplete in the same step, and only one section is handled per expiry. The delay
    /// is added rather than reset so frame overshoot does not drift. With 4 sections over 3 s they
    /// fall at about 0, 0.75, 1.5 and 2.25 s.
    /// </summary>
    protected override void UpdateDestruction()
    {
        remainingDurationBeforeNextSectionDestruction -= Time.deltaTime;
        if (remainingDurationBeforeNextSectionDestruction <= 0.0)
        {
            for (int i = 0; i < this.sections.Count; ++i)
            {
                if (!sections[i].HasBeenDestroyed && !this.sections[i].IsBeingDestroyed)
                {
                    this.sections[i].AlterationController.HandleEvent(global::AlterationController.Events.Destruction);
                    this.sections[i].AlterationController.HandleEvent(global::AlterationController.Events.DestructionComplete);

                    break;
                }
            }

            remainingDurationBeforeNextSectionDestruction += delayBetweenSectionsDestruction;
        }
    }

    /// <summary>
    /// Acts only on a change of state, so repeated calls with the same value do not register the
    /// writer twice.
    /// </summary>
    public void SetSelected(bool value)
    {
        if (this.visible != value)
        {
            this.visible = value;
            if (this.visible)
            {
                this.visibleStartTime = Time.timeSinceLevelLoad;

                this.lineRenderer.RegisterWriter(new ProceduralGeometryWriter<LineInfo>(this.Draw));
            }
            else
            {
                this.lineRenderer.UnRegisterWriter(new ProceduralGeometryWriter<LineInfo>(this.Draw));
            }
        }
    }

    /// <summary>
    /// Writes the twelve lines exactly as UpdateSelectionFeeback last left them.
    /// </summary>
    private void Draw(ProceduralGeometryRenderer<LineInfo> renderer)
    {
        renderer.Write(this.lines);
    }

    /// <summary>
    /// Gets the shared "ShipSelection" line renderer from graphics context 1. Corners 0-3 form the
    /// bottom face (y = -1) going around, and 4-7 form the top face in the same order, which is
    /// what the edge loop relies on.
    /// </summary>
    private void InitFeeback()
    {
        ProceduralGeometryRendererManager proceduralGeometryRendererManager = Cyrotor.Unity.Graphics.Services.GetService<ProceduralGeometryRendererManager>(1);
        this.lineRenderer = proceduralGeometryRendererManager.GetOrCreateRenderer<LineInfo>("ShipSelection", null);

        this.unitCubeCorners[0] = new Vector3(-1f, -1f, -1f);
        this.unitCubeCorners[1] = new Vector3(+1f, -1f, -1f);
        this.unitCubeCorners[2] = new Vector3(+1f, -1f, +1f);
        this.unitCubeCorners[3] = new Vector3(-1f, -1f, +1f);
        this.unitCubeCorners[4] = new Vector3(-1f, +1f, -1f);
        this.unitCubeCorners[5] = new Vector3(+1f, +1f, -1f);
        this.unitCubeCorners[6] = new Vector3(+1f, +1f, +1f);
        this.unitCubeCorners[7] = new Vector3(-1f, +1f, +1f);

        int playerEmpireIndex = this.GetPlayerEmpireIndex();
        this.isPlayerEmpire = this.Empire != null && this.Empire.Index == playerEmpireIndex;
    }

    /// <summary>
    /// Maps a unit-cube point to world space: scale by the bounds extents, offset by the bounds
    /// center, rotate, then translate, using the pose saved before the latest move. Example: corner
    /// (1,1,1) with center (0,1,0) and extents (2,1,4) becomes local (2,2,4) before rotation.
    /// </summary>
    private Vector3 WorldPosition(Vector3 localPosition)
    {
        var center = this.lastPosition;
        var bounds = this.LocalBounds;
        var rotation = this.lastRotation;
        var position = localPosition;
        position.Scale(bounds.extents);
        position += bounds.center;
        position = rotation * position;
        position += center;

        return position;
    }

    /// <summary>
    /// Falls back to 0 when the service or the active player's empire is missing, so a ship whose
    /// empire has index 0 then counts as the player's.
    /// </summary>
    private int GetPlayerEmpireIndex()
    {
        int playerEmpireIndex = 0;
        IPlayerControllerRepositoryService playerControllerRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
        if (playerControllerRepositoryService != null)
        {
            var empire = playerControllerRepositoryService.ActivePlayerController.Empire as Empire;
            if (empire != null)
            {
                playerEmpireIndex = empire.Index;
            }
        }

        return playerEmpireIndex;
    }

    private void UpdateSelectionFeeback()
    {
        if (!this.visible)
        {
            return;
        }

        for (int i = 0; i < 4; i++)
        {
            this.lines[i].Start = this.unitCubeCorners[i];
            this.lines[i].End = this.unitCubeCorners[((i + 1) % 4) + 0];

            this.lines[i + 4].Start = this.unitCubeCorners[i + 4];
            this.lines[i + 4].End = this.unitCubeCorners[((i + 1) % 4) + 4];

            this.lines[i + 8].Start = this.lines[i].Start;
            this.lines[i + 8].End = this.lines[i + 4].Start;
        }

        for (int i = 0; i < lines.Length; i++)
        {
            this.lines[i].Start = this.WorldPosition(this.lines[i].Start);
            this.lines[i].End = this.WorldPosition(this.lines[i].End);
            this.lines[i].StartTime = this.visibleStartTime;
            this.lines[i].IsPlayer = this.isPlayerEmpire ? (float)1 : (float)0;
        }
    }

    /// <summary>
    /// Needs both services found in Ignite. The current value is computed first, so a reversal
    /// mid-fade starts from where the fade is. Example: a fade from 0 to 1 over times 10 to 12,
    /// reversed at 11, stores y = 0.5, w = 0, x = 11 and z = 11 + duration. Before any call, z is
    /// 0, so y becomes w.
    /// </summary>
    public void SetInvisibility(bool invisible)
    {
        float invisibilityTarget = invisible ? (float)1 : (float)0;
        float currentTime = this.gpuGlobalTimeManager.CurrentTime;
        this.invisibilityStatus.y = currentTime >= this.invisibilityStatus.z ? this.invisibilityStatus.w : Mathf.Lerp(this.invisibilityStatus.y, this.invisibilityStatus.w, (currentTime - this.invisibilityStatus.x) / (this.invisibilityStatus.z - this.invisibilityStatus.x));
        this.invisibilityStatus.w = invisibilityTarget;
        this.invisibilityStatus.x = currentTime;
        this.invisibilityStatus.z = currentTime + this.shipInvisbilityRenderer.AnimationDuration;

        var shipPosition = this.transform.position;

        var skinnedRenderersCount = this.skinnedMeshRenderers != null ? this.skinnedMeshRenderers.Length : 0;
        for (var j = 0; j < skinnedRenderersCount; j++)
        {
            var meshPosition = this.skinnedMeshRenderers[j].transform.position;
            // World-space offset of the renderer from the ship's origin; it is not rotated into
            // ship space.
            var localMeshPosition = meshPosition - shipPosition;
            var skinnedRenderer = this.skinnedMeshRenderers[j];
            var skinnedMaterialsCount = skinnedRenderer.materials != null ? skinnedRenderer.materials.Length : 0;
            for (var k = 0; k < skinnedMaterialsCount; k++)
            {
                var skinnedMat = skinnedRenderer.materials[k];
                this.ApplyInvisibilityToMaterial(skinnedMat, localMeshPosition);
            }
        }

        var normalRenderersCount = this.meshRenderers != null ? this.meshRenderers.Length : 0;
        for (var j = 0; j < normalRenderersCount; j++)
        {
            var meshPosition = this.meshRenderers[j].transform.position;
            var localMeshPosition = meshPosition - shipPosition;
            var normalRenderer = this.meshRenderers[j];
            var normalMaterialsCount = normalRenderer.materials != null ? normalRenderer.materials.Length : 0;
            for (var k = 0; k < normalMaterialsCount; k++)
            {
                var normalMat = normalRenderer.materials[k];
                this.ApplyInvisibilityToMaterial(normalMat, localMeshPosition);
            }
        }
    }

    /// <summary>
    /// Relies on the property IDs resolved in Ignite; the keyword, the packed status, the bounds
    /// size and the renderer offset are set on every material.
    /// </summary>
    private void ApplyInvisibilityToMaterial(Material material, Vector3 shipLocalPosition)
    {
        material.EnableKeyword(InvisibilityOnKeyword);
        material.SetVector(InvisibilityStatusPropertyId, this.invisibilityStatus);
        material.SetVector(InvisibilityBoundsPropertyId, this.LocalBounds.size);
        material.SetVector(ShipLocalPosPropertyId, shipLocalPosition);
    }

    /// <summary>
    /// Needs the ship's empire and its faction; every hull gets the same affinity name, color and
    /// index for its logo.
    /// </summary>
    protected void InitLivery()
    {
        Empire empire = this.Empire;
        Color empireColor = empire.Color;
        int empireIndex = empire.Index;
        string affinityMappingName = (string)empire.Faction.AffinityMapping.Name;
        int hullsCount = this.AvailableHulls != null ? this.AvailableHulls.Length : 0;
        for (int i = 0; i < hullsCount; i++)
        {
            this.AvailableHulls[i].SetMainLogoInformation(affinityMappingName, empireColor, empireIndex);
        }
    }

    /// <summary>
    /// The resolved asset paths are only logged (the first one). The scan view prefab goes to the
    /// first hull only, and only when both exist.
    /// </summary>
    protected void InitScanView(IGalaxyEntityMappingService mappingService, InterpreterContext context)
    {
        List<string> assetPaths = new List<string>();
        mappingService.FillAssetPath(this.encounterShip.Ship, "EncounterShipScanViewIcon", context, assetPaths);
        if (assetPaths.Count > 0)
        {
            Debug.Log(assetPaths[0]);
        }

        GameObject scanViewIconPrefab = mappingService.GetPrefab(this.encounterShip.Ship, "EncounterShipScanViewIcon", context);
        if (scanViewIconPrefab != null)
        {
            int hullsCount = this.AvailableHulls != null ? this.AvailableHulls.Length : 0;
            if (hullsCount > 0)
            {
                this.AvailableHulls[0].SetScanViewIcon(scanViewIconPrefab);
            }
        }
    }

    /// <summary>
    /// Raised by OnDocked with the docking details.
    /// </summary>
    public event EventHandler<GuiBattleCardHolderDockedEventArgs> Docked;

    public EncounterShip EncounterShip
    {
        get { return this.encounterShip; }
    }

    public override EncounterEntity EncounterEntity
    {
        get { return encounterShip; }
    }

    public GalaxyEncounterFlotilla GalaxyEncounterFlotilla { get; private set; }

    public override IEncounterEntity Parent
    {
        get { return this.GalaxyEncounterFlotilla; }
    }

    /// <summary>
    /// Yields sections lazily in creation order.
    /// </summary>
    public override IEnumerable<IEncounterEntity> SubEntities
    {
        get
        {
            for (int i = 0; i < this.sections.Count; i++)
            {
                yield return this.sections[i];
            }
        }
    }

    public ReadOnlyCollection<GalaxyEncounterShipSection> Sections
    {
        // AsReadOnly wraps the list without copying, so later additions and Release clearing are
        // visible through it.
        get { return this.sectionsReadOnly ?? (this.sectionsReadOnly = this.sections.AsReadOnly()); }
    }

    /// <summary>
    /// GameEntityGUID.Zero before Ignite or after Release.
    /// </summary>
    public GameEntityGUID FlotillaEncounterGUID
    {
        get 
        {
            if (this.encounterShip != null)
            {
                return this.encounterShip.FlotillaEncounterGUID;
            }

            return GameEntityGUID.Zero;
        }
    }

    public GameEntityGUID ShipEncounterGUID
    {
        get { return this.EncounterEntityGUID; }
    }

    public override bool CanOccludeCameraVision
    {
        get { return true; }
    }

    public List<Animator> Animators { get; private set; }

    /// <summary>
    /// Defaults to 1 when no encounter ship is bound.
    /// </summary>
    public float GuiBattleCardScaleFactor
    {
        get
        {
            if (this.encounterShip != null)
            {
                return this.encounterShip.GetPropertyValue(SimulationProperties.EncounterShip.GuiBattleCardScaleFactor);
            }

            return 1.0f;
        }
    }

    public bool CheckOcclusionForGuiBattleCard
    {
        get { return true; }
    }

    public bool CanOccludeOtherGuiBattleCards
    {
        get { return true; }
    }

    public bool IsActive
    {
        get { return this.Status == EncounterEntityStatus.Alive; }
    }

    /// <summary>
    /// These three read EncounterShip without a null check, so they are valid only between Ignite
    /// and Release.
    /// </summary>
    public float VisibilityDistanceMin
    {
        get { return this.EncounterShip.GetPropertyValue(SimulationProperties.EncounterShip.GuiBattleCardDistanceMin); }
    }

    public float VisibilityDistanceMax
    {
        get { return this.EncounterShip.GetPropertyValue(SimulationProperties.EncounterShip.GuiBattleCardDistanceMax); }
    }

    public float VisibilityDistanceSimplified
    {
        get { return this.EncounterShip.GetPropertyValue(SimulationProperties.EncounterShip.GuiBattleCardDistanceSimplified); }
    }

    public Empire Empire
    {
        get { return this.encounterShip.Empire; }
    }

    /// <summary>
    /// Excluded from avoidance when the simulation object carries the IgnoreAsObstacle tag or the
    /// ship is destroyed; needs a bound encounter ship.
    /// </summary>
    public bool ConsiderForAvoidance 
    { 
        get
        {
            if (this.encounterShip.SimulationObject.Tags.Contains(IgnoreAsObstacleTag))
            {
                return false;
            }

            return !this.HasBeenDestroyed;
        }
    }

    public CapsuleCollider AvoidanceCollider { get; private set; }

    private static readonly StaticString IgnoreAsObstacleTag = new StaticString("IgnoreAsObstacle");

    /// <summary>
    /// Coroutine whose steps run in order, each step relying on earlier ones. It throws on a null
    /// ship or a missing mapping service. The flotilla argument is used without a check. Position
    /// and rotation come from the follower before any visual exists.
    /// </summary>
    public IEnumerator Ignite(EncounterShip encounterShip, GalaxyEncounterFlotilla galaxyEncounterFlotilla, IGalaxyEncounterEntityRepository entityRepository)
    {
        if (encounterShip == null)
        {
            throw new ArgumentNullException("encounterShip");
        }

        this.EncounterEntityGUID = encounterShip.EncounterEntityGUID;
        this.encounterShip = encounterShip;
        this.GalaxyEncounterFlotilla = galaxyEncounterFlotilla;
        this.MotionFollower = new EncounterEntityMotionFollower(this.encounterShip.FormationPosition, 0);
        this.GalaxyEncounterFlotilla.MotionController.RegisterFollower(this.MotionFollower, false);

        Position = this.MotionFollower.Position;
        Rotation = this.MotionFollower.Rotation;
        transform.position = Position;
        transform.rotation = Rotation;

        this.Animators = new List<Animator>();
        IGalaxyEntityMappingService mappingService = Cyrotor.Unity.Framework.Services.GetService<IGalaxyEntityMappingService>();
        if (mappingService == null)
        {
             throw new Cyrotor.Diagnostics.Exception("The IGalaxyEntityMappingService could not be found...");
        }
        GameObject visualGameObject = null;
        InterpreterContext context = null;
        // The context filled here is reused later by InitScanView.
        this.encounterShip.Ship.AddMappingInfo(ref context, this.encounterShip.Empire);
        visualGameObject = mappingService.Instantiate("EncounterShip", this.encounterShip.Ship.SimulationObject, context);
        if (visualGameObject != null)
        {
            // Shader IDs are resolved only when a visual was instantiated; otherwise they keep
            // their previous value, -1 until some ship resolves them.
            InvisibilityStatusPropertyId = Shader.PropertyToID(InvisibilityStatusPropertyName);
            InvisibilityBoundsPropertyId = Shader.PropertyToID(InvisibilityBoundsPropertyName);
            ShipLocalPosPropertyId = Shader.PropertyToID(ShipLocalPosPropertyName);
            this.invisibilityMaterialPropertyBlock = new MaterialPropertyBlock();
            
            // Parented with an identity local pose so the visual moves with this object.
            visualGameObject.transform.parent = transform;
            visualGameObject.transform.localPosition = Vector3.zero;
            visualGameObject.transform.localRotation = Quaternion.identity;

            // Get bounds from either the BoundsHolder.
            BoundsHolder boundsHolder = visualGameObject.GetComponentInChildren<BoundsHolder>();
            if (boundsHolder != null)
            {
                LocalBounds = boundsHolder.Bounds;
            }
            else
            {
                // Or the SkinnedMeshRenderer
                SkinnedMeshRenderer firstSkinnedMeshRendererFoundInVisualGameObject = visualGameObject.GetComponentInChildren<SkinnedMeshRenderer>();
                if (firstSkinnedMeshRendererFoundInVisualGameObject != null)
                {
                    LocalBounds = firstSkinnedMeshRendererFoundInVisualGameObject.localBounds;
                }
            }

            // Find the colliders
            Transform avoidanceColliderTransform = visualGameObject.transform.FindChild(AvoidanceColliderObjectName);
            if (avoidanceColliderTransform != null)
            {
                this.AvoidanceCollider = avoidanceColliderTransform.GetComponent<CapsuleCollider>();
            }

            this.Animators.AddRange(visualGameObject.GetComponentsInChildren<Animator>());
        }

        // Runs after the visual is parented so the prefab's modules, hulls and shooters are found.
        this.BuildSubParts();

        // Each section is parented to this ship and its Ignite is yielded before the section is
        // registered with the repository and added to sections.
        for (int i = 0; i < encounterShip.Sections.Length; i++)
        {
            GameObject sectionGameObject = new GameObject("Section#" + i);
            GalaxyEncounterShipSection galaxyShipSection = sectionGameObject.AddComponent<GalaxyEncounterShipSection>();
            if (galaxyShipSection != null)
            {
                galaxyShipSection.transform.parent = this.myTransform;
                galaxyShipSection.transform.localPosition = Vector3.zero;
                galaxyShipSection.transform.localRotation = Quaternion.identity;
                yield return galaxyShipSection.Ignite(encounterShip.Sections[i], this, entityRepository);
                entityRepository.Register(galaxyShipSection);

                this.sections.Add(galaxyShipSection);
            }
        }

        // Sized from LocalBounds, which keeps its earlier value when neither a BoundsHolder nor a
        // skinned renderer was found.
        BoxCollider collider = GetComponent<BoxCollider>();
        if (collider != null)
        {
            collider.size = LocalBounds.size;
        }

        // Busy waiting...
        for (int warnIndex = 0, warnLoopWarning = 100; this.gpuGlobalTimeManager == null; )
        {
            this.gpuGlobalTimeManager = Cyrotor.Unity.Graphics.Services.GetService<GPUGlobalTimeManager>(0);
            if (this.gpuGlobalTimeManager == null)
            {
                warnIndex++;
                if (warnIndex % warnLoopWarning == 0)
                {
                    warnLoopWarning *= 2;
                    Diagnostics.LogWarning("Still waiting service {0} with context {1} by component {2} in {3} for {4} iterations.", typeof(GPUGlobalTimeManager).ToString(), RendererContext.ToString(0), this.GetType().ToString(), this.gameObject.name, warnIndex);
                }

                yield return null;
            }
        }

        // Same polling for the invisibility renderer, from graphics context 1.
        for (int warnIndex = 0, warnLoopWarning = 100; this.shipInvisbilityRenderer == null; )
        {
            this.shipInvisbilityRenderer = Cyrotor.Unity.Graphics.Services.GetService<ShipInvisibilityRenderer>(1);
            if (this.shipInvisbilityRenderer == null)
            {
                warnIndex++;
                if (warnIndex % warnLoopWarning == 0)
                {
                    warnLoopWarning *= 2;
                    Diagnostics.LogWarning("Still waiting service {0} with context {1} by component {2} in {3} for {4} iterations.", typeof(ShipInvisibilityRenderer).ToString(), RendererContext.ToString(1), this.GetType().ToString(), this.gameObject.name, warnIndex);
                }

                yield return null;
            }
        }

        // Alterations and the galaxy target are set up before the livery, hatches and feedback
        // that follow.
        yield return this.BuildAlterationController();

        yield return this.InitGalaxyTarget();

        this.InstanciateTurretHatches(mappingService);
        this.InitLivery();
        this.InitScanView(mappingService, context);
        this.InitFeeback();
        this.InitAssaultTrajectories();

        this.InitAssociatedMetaFormation();

        // Collected last so meshes added by sections and hatches are included; only active
        // renderers are found.
        this.skinnedMeshRenderers = this.GetComponentsInChildren<SkinnedMeshRenderer>();
        this.meshRenderers = this.GetComponentsInChildren<MeshRenderer>();
        // Set last so UpdateEntity skips the ship until setup is complete.
        this.isIgnited = true;
        
        yield break;
    }
    
    /// <summary>
    /// For each turret without an instantiated turret, one reused context is cleared and filled
    /// with the turret type, the faction descriptor name minus its "ShipFaction" prefix (e.g.
    /// "ShipFactionAlpha" gives "Alpha") and the custom skin name. It then asks for the hatch
    /// prefab. Needs AvailableTurrets built.
    /// </summary>
    private void InstanciateTurretHatches(IGalaxyEntityMappingService mappingService )
    {
        var ctx = new InterpreterContext();
        var turrets = this.AvailableTurrets;
        foreach (var turret in turrets)
        {
            if (turret.InstanciedTurret == null)
            {
                ctx.Clear();
                ctx.Register("TurretType", turret.TurretType);

                string shipFactionName = (string)this.EncounterShip.Ship.GetDescriptorNameFromType("ShipFaction");
                string baseFactionName = "ShipFaction";
                View.Assert(shipFactionName.StartsWith(baseFactionName));
                string short_affinity_mapping = shipFactionName.Substring(baseFactionName.Length); 
                ctx.Register("ShortAffinityMapping", short_affinity_mapping);
                
                ctx.Register("SpecialType", this.EncounterShip.Ship.ShipDesign.CustomSkinName);

                GameObject hatch_game_object = mappingService.GetPrefab(null, "EncounterShipHatch", ctx);
                turret.SpawnHatchIFN(hatch_game_object);
            }
        }
    }

    /// <summary>
    /// Undoes Ignite. Sections are released and their objects destroyed immediately, then the
    /// module arrays, damage records, follower and cached renderers are dropped. isIgnited is
    /// cleared so UpdateEntity stops.
    /// </summary>
    public override void Release()
    {
        base.Release();

        this.encounterShip = null;
        this.GalaxyEncounterFlotilla = null;
        for (int i = 0; i < this.sections.Count; i++)
        {
            this.sections[i].Release();
            DestroyImmediate(this.sections[i].gameObject);
        }

        this.sections.Clear();

        this.ReleaseSubParts();
        this.ClearDamagesRecords();

        if (this.MotionFollower != null)
        {
            this.MotionFollower.Dispose();
            this.MotionFollower = null;
        }

        this.ownedSquadrons.Clear();
        this.skinnedMeshRenderers = null;
        this.meshRenderers = null;

        this.invisibilityMaterialPropertyBlock = null;
        this.isIgnited = false;
    }

    /// <summary>
    /// Raised only when there are subscribers; the args repeat every parameter.
    /// </summary>
    public void OnDocked(bool docked, GuiBattleCardHolderDockingRole role, IGuiBattleCardHolder dockHolder, Vector3 dockInitialPosition, GameEntityGUID matchGUID)
    {
        if (this.Docked != null)
        {
            this.Docked(this, new GuiBattleCardHolderDockedEventArgs(this, docked, role, dockHolder, dockInitialPosition, matchGUID));
        }
    }

    public float GetPropertyValue(StaticString propertyName)
    {
        return this.EncounterShip.GetPropertyValue(propertyName);
    }

    /// <summary>
    /// After the base update, the transform takes the logical pose and the selection box is
    /// rebuilt.
    /// </summary>
    public override void UpdateEntity(double currentTime)
    {
        if (!isIgnited)
        {
            return;
        }

        base.UpdateEntity(currentTime);

        if (this.myTransform != null)
        {
            this.myTransform.position = this.Position;
            this.myTransform.rotation = this.Rotation;
        }

        this.UpdateSelectionFeeback();
    }

    /// <summary>
    /// The base alterations are added first, then the ship-specific ones in this order.
    /// </summary>
    protected override void BuildAlterations()
    {
        base.BuildAlterations();

        this.AlterationController.AddAlteration(new Alteration_Arrival());
        this.AlterationController.AddAlteration(new Alteration_FX());
        this.AlterationController.AddAlteration(new Alteration_Destruction());
        this.AlterationController.AddAlteration(new Alteration_Stall());
        this.AlterationController.AddAlteration(new Alteration_PositionDamping());
        this.AlterationController.AddAlteration(new Alteration_RotationDamping());
        this.AlterationController.AddAlteration(new Alteration_RollUpdate());
        this.AlterationController.AddAlteration(new Alteration_UpdateProperty());
        this.AlterationController.AddAlteration(new Alteration_UpdateDescriptor());
        this.AlterationController.AddAlteration(new Alteration_UpdateShield());
        this.AlterationController.AddAlteration(new Alteration_UpdateInvisibility());
        this.AlterationController.AddAlteration(new Alteration_UpdateFormationOffset());
    }

    /// <summary>
    /// Takes the first definition in database order whose prerequisites are valid for this ship. If
    /// none is valid, no meta formation is created.
    /// </summary>
    private void InitAssociatedMetaFormation()
    {
        var db = Databases.GetDatabase<SquadronMetaFormationDefinition>(false);
        var allAssociatedMetaFormations = db.GetValues();
        for (var i = 0; i < allAssociatedMetaFormations.Length; i++)
        {
            if (allAssociatedMetaFormations[i].IsValid(this.encounterShip.PrerequisiteContext))
            {
                this.associatedMetaFormationDefinition = allAssociatedMetaFormations[i];
                break;
            }
        }

        if (this.associatedMetaFormationDefinition != null)
        {
            this.OwnedMetaFormation = new SquadronMetaFormation(this.associatedMetaFormationDefinition, this);
        }
    }
}
