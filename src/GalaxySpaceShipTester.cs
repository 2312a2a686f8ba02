/*
 * Builds a ship from a prefab under this object and drives its module components from inspector
 * settings. It covers arrival and departure with an FTL slide, deployment, section-by-section
 * destruction, shields, livery, the scan view icon, turret hatches, invisibility shader values and
 * a damped steering controller. Start looks up renderer services and calls Load at once, or starts
 * a coroutine that polls until they exist and then calls Load. Load runs the Init steps and sets
 * loaded. From then on, each Update compares inspector values against the last applied copies and
 * re-applies only what changed. Assigning a different ShipPrefab destroys the children, clears
 * cached state and, once loaded, reruns the Init sequence.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Graphics;

/// <summary>
/// Most settings come in pairs: a serialized value edited in the inspector, and a private "used" or
/// "EventCalled" copy of the last value applied. Update compares each pair to detect edits.
/// </summary>
public class GalaxySpaceShipTester : HxFxBehaviour
{
    /// <summary>
    /// Livery inputs passed to every hull's SetMainLogoInformation; isPlayerEmpire is sent as 0
    /// when true and 1 when false.
    /// </summary>
    [SerializeField]
    private string mainLogoName = string.Empty;
    [SerializeField]
    private Color mainLogoColor = Color.white;
    [SerializeField]
    private bool isPlayerEmpire = true;
    [SerializeField]
    [HideInInspector]
    private bool showSections = false;
    /// <summary>
    /// True while sections are being zeroed one by one. LaunchDestruction sets it; it is cleared
    /// when no non-hull section has health left, or by Repair or ClearDestructionStatus.
    /// </summary>
    private bool playDestruction = false;
    [SerializeField]
    [HideInInspector]
    private float totalDestructionTime = 1f;
    /// <summary>
    /// Equals totalDestructionTime divided by the section count, with a divisor of at least 1. For
    /// example, 1 second over 4 sections gives 0.25 seconds between steps.
    /// </summary>
    private float delayBetweenSectionsDestruction;
    private IGalaxyModuleSection[] moduleSections = null;
    private IGalaxyModuleSection hullSection = null;
    /// <summary>
    /// Counts down by Time.deltaTime; each time it reaches zero, one more section is destroyed.
    /// </summary>
    private float remainingDurationBeforeNextSectionDestruction;
    /// <summary>
    /// The section whose SectionName equals this value is kept out of the step loop and zeroed
    /// last.
    /// </summary>
    private static string hullSectionVisualName = "Hull";

    /// <summary>
    /// Desired arrival state; arrivedEventCalled holds the last state applied to the modules.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private bool arrived = true;
    [SerializeField]
    [HideInInspector]
    private bool showFTLValues = false;
    /// <summary>
    /// Local offset of the ship content at the start of an arrival, blended to zero over
    /// ftlDuration seconds of hull time.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private Vector3 ftlOffset = new Vector3(0, 0, -150);
    [SerializeField]
    [HideInInspector]
    private float ftlDuration = 0.25f;
    private bool arrivedEventCalled = false;

    [SerializeField]
    [HideInInspector]
    private bool deployed = true;
    private bool deployedEventCalled = false;

    [SerializeField]
    [HideInInspector]
    private bool invisibilityEnabled = false;
    /// <summary>
    /// Shader property and keyword names written on every ship material by
    /// ApplyInvisibilityToMaterial.
    /// </summary>
    private static readonly string InvisibilityStatusPropertyName = "_InvisibilityStatus";
    private static readonly string InvisibilityBoundsPropertyName = "_InvisibilityBoundsSize";
    private static readonly string ShipLocalPosPropertyName = "_ShipLocalPos";
    private static readonly string InvisibilityOnKeyword = "_INVISIBILITY_ON";
    /// <summary>
    /// x is the GPU time the current transition started, y the value at that start, z the GPU time
    /// it ends, and w the target value (1 when invisible, 0 when visible).
    /// </summary>
    [NonSerialized]
    private Vector4 invisibilityStatus = Vector4.zero;
    [NonSerialized]
    private GPUGlobalTimeManager gpuGlobalTimeManager = null;
    [NonSerialized]
    private ShipInvisibilityRenderer shipInvisbilityRenderer = null;

    /// <summary>
    /// Last livery values pushed to the hulls, so UpdateLiveryStatus only calls AffectMainLogo
    /// after an edit.
    /// </summary>
    private string usedMainLogoName = string.Empty;
    private Color usedMainLogoColor = Color.white;
    private bool usedIsPlayerEmpire = false;

    [SerializeField]
    private GameObject scanViewPrefab = null;
    /// <summary>
    /// Scan view prefab last given to the hulls, compared with scanViewPrefab every frame.
    /// </summary>
    private GameObject scanViewPrefabUsed = null;

    [SerializeField]
    private bool shieldPowered = true;
    [SerializeField]
    private HxFxShieldData shieldData;
    /// <summary>
    /// Last shield data and power state pushed to the shields, so unchanged values are not re-sent.
    /// </summary>
    private HxFxShieldData usedShieldData;
    private bool usedShieldPowered;
    [SerializeField]
    private bool autoBlink = true;
    /// <summary>
    /// Time.time at which the next automatic blink may fire; it starts at 0, so the first blink
    /// happens on the first Update.
    /// </summary>
    private float nextBlinkUnityTime;

    /// <summary>
    /// Steering gains used by UpdateThrust. The derivative factors multiply velocity and are
    /// negative by default, so they damp motion; the proportional factors multiply distance or
    /// angle error. The max power factors clamp each output.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private bool showThrusterValues;
    [SerializeField]
    [HideInInspector]
    private float solidFrictionFactor = 0.1f;
    [SerializeField]
    [HideInInspector]
    private float fluidFrictionFactor = 0.1f;
    [SerializeField]
    [HideInInspector]
    private float maxPowerFactor = 1f;
    [SerializeField]
    [HideInInspector]
    private float proportionalFactor = 1f;
    [SerializeField]
    [HideInInspector]
    private float derivativeFactor = -0.1f;
    [SerializeField]
    [HideInInspector]
    private float maxRotationPowerFactor = 1f;
    [SerializeField]
    [HideInInspector]
    private float rotationalP = 1f;
    [SerializeField]
    [HideInInspector]
    private float rotationalD = -0.1f;
    /// <summary>
    /// Steering state. hasDestination turns UpdateThrust on, and rotationalSpeed is the yaw rate in
    /// radians per time unit, carried across frames.
    /// </summary>
    private bool hasDestination;
    private Vector3 destination;
    private Vector3 destinationDirection;
    private float rotationalSpeed;
    private List<IGalaxyModuleThruster> galaxyModuleThrusters = new List<IGalaxyModuleThruster>();

    /// <summary>
    /// Maps a turret type string to the hatch prefab spawned on matching turrets;
    /// InitGalaxyTurretHatches uses the first entry that matches.
    /// </summary>
    [SerializeField]
    private TurretTypeAndPrefab[] hatches = null;
    [Serializable]
    private struct TurretTypeAndPrefab
    {
        public String TurretType;
        public GameObject Prefab;
    }

    [SerializeField]
    [HideInInspector]
    private GameObject shipPrefab = null;
    [SerializeField]
    [HideInInspector]
    private GameObject selectionPrefab = null;
    [SerializeField]
    [HideInInspector]
    private GameObject highlightPrefab = null;

    /// <summary>
    /// First GalaxyTarget in the children; its Speed is the velocity that UpdateThrust reads and
    /// integrates.
    /// </summary>
    private GalaxyTarget target = null;
    private HxFxSystemAbstractTimeParameter hxFxSystemTimeParameter = null;
    private GalaxySpaceShipTesterManager galaxySpaceShipTesterManager = null;
    /// <summary>
    /// Renderer context passed to the service lookups for the FX system and the invisibility
    /// renderer.
    /// </summary>
    [SerializeField]
    private int rendererContextIndex = 1;
    /// <summary>
    /// Number of parents to walk up from this object to find the object that UpdateThrust moves and
    /// rotates; 0 means this object itself.
    /// </summary>
    [SerializeField]
    private int mainHolderParentCount = 1;
    /// <summary>
    /// Delay passed to DeactivateIn on every active module by LaunchDeactivation.
    /// </summary>
    [SerializeField]
    private float deactivatingDuration = 2f;
    #region
    private GameObject mainHolder = null;
    private GameObject shipContent = null;
    private MeshFilter selectionMeshFilter;
    private MeshRenderer selectionMeshRenderer;
    private MeshFilter highlightMeshFilter;
    private MeshRenderer highlightMeshRenderer;
    #endregion

    /// <summary>
    /// Ship bounds taken from a BoundsHolder or, failing that, a skinned renderer; its size is sent
    /// to the invisibility shader.
    /// </summary>
    private Bounds localBounds;

    /// <summary>
    /// The setter ignores non-positive and unchanged values. Otherwise it recomputes the step delay
    /// with the same rule as InitDestructionStatus.
    /// </summary>
    public float TotalDestructionTime
    {
        get
        {
            return this.totalDestructionTime;
        }
        set
        {
            if (value > 0 && this.totalDestructionTime != value)
            {
                this.totalDestructionTime = value;
                // The floor of 1 keeps the division valid when sections are not loaded yet or none
                // exist.
                int length = Math.Max(1, moduleSections == null ? 0 : moduleSections.Length);
                delayBetweenSectionsDestruction = this.totalDestructionTime / length;
            }
        }
    }

    public int RendererContextIndex
    {
        get
        {
            return this.rendererContextIndex;
        }
    }

    public GameObject MainHolder
    {
        get
        {
            return this.mainHolder;
        }
    }

    /// <summary>
    /// SetSelected runs only when the value actually changes.
    /// </summary>
    public bool Selected
    {
        get
        {
            return this.selected;
        }
        set
        {
            if (value != this.selected)
            {
                SetSelected(value);
            }
        }
    }

    public bool Highlighted
    {
        get
        {
            return this.highlighted;
        }
        set
        {
            if (value != this.highlighted)
            {
                SetHighlighted(value);
            }
        }
    }

    /// <summary>
    /// The setter rebuilds the ship when assigned a different prefab. Children are destroyed first,
    /// then cached references are cleared, then the new copy is instantiated and the holder and
    /// target are refreshed. The module Init steps run only after Load has finished, because Load
    /// runs them itself otherwise.
    /// </summary>
    public GameObject ShipPrefab
    {
        get
        {
            return this.shipPrefab;
        }
        set
        {
            if (this.shipPrefab != value)
            {
                // DestroyImmediate is needed because the loop relies on childCount dropping at
                // once; a deferred Destroy would leave the count unchanged within this frame.
                while (this.transform.childCount > 0)
                {
                    DestroyImmediate(this.transform.GetChild(0).gameObject);
                }
                this.shipContent = null;
                ClearAll();
                this.shipPrefab = value;
                if (this.shipPrefab != null)
                {
                    InstanciateShipPrefabCopy();
                    RefreshMainHolderIFN();
                    if (this.loaded)
                    {
                        ForceLoadModule();
                        InitLiveryStatus();
                        InitArrivedStatus();
                        InitGalaxyThrusters();
                        InitDeployedStatus();
                        InitDestructionStatus();
                        InitShieldStatus();
                        InitScanViewStatus();
                        InitGalaxyTurretHatches();
                        ApplyInvisbilityVisualSettings();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Collects all sections, including inactive ones, and picks the first one named as the hull.
    /// Then it sets the step delay from the total section count, with the hull counted too.
    /// </summary>
    private void InitDestructionStatus()
    {
        this.moduleSections = GetComponentsInChildren<IGalaxyModuleSection>(true);
        for (int sectionIndex = 0; sectionIndex < this.moduleSections.Length; ++sectionIndex)
        {
            if (moduleSections[sectionIndex].SectionName == hullSectionVisualName)
            {
                this.hullSection = moduleSections[sectionIndex];
                break;
            }
        }
        int length = Math.Max(1, moduleSections == null ? 0 : moduleSections.Length);
        delayBetweenSectionsDestruction = totalDestructionTime / length;
    }

    /// <summary>
    /// Each time the timer expires, zeroes the health of the first non-hull section that still has
    /// health, one section per step. The delay is added to the timer rather than assigned, so
    /// overshoot from a long frame shortens the next wait. For example, with 1 second total and 4
    /// sections (one of them the hull), sections fall at 0, 0.25 and 0.5 seconds. At 0.75 seconds
    /// none remain, so the hull is zeroed and the ship leaves.
    /// </summary>
    private void UpdateDestructionStatus()
    {
        if (this.playDestruction)
        {
            this.remainingDurationBeforeNextSectionDestruction -= Time.deltaTime;
            bool destructionStillIn = false;
            if (this.remainingDurationBeforeNextSectionDestruction <= 0)
            {
                for (int sectionIndex = 0; sectionIndex < this.moduleSections.Length; ++sectionIndex)
                {
                    if (moduleSections[sectionIndex] != hullSection && moduleSections[sectionIndex].HealthProportion > 0)
                    {
                        destructionStillIn = true;
                        this.moduleSections[sectionIndex].HealthProportion = 0;
                        break;
                    }
                }
                this.remainingDurationBeforeNextSectionDestruction += this.delayBetweenSectionsDestruction;

                if (!destructionStillIn)
                {
                    if (hullSection != null)
                    {
                        hullSection.HealthProportion = 0;
                    }
                    // The ship leaves after the first hull's disappearance delay, so departure
                    // starts once the destruction visual has played.
                    GalaxyModuleHull[] hulls = GetComponentsInChildren<GalaxyModuleHull>(true);
                    float disappearanceDurationDelay = 0;
                    if (hulls.Length > 0)
                    {
                        disappearanceDurationDelay = (float)hulls[0].DisappearanceDelayAfterDestruction;
                    }
                    // ApplyArrived also sets arrivedEventCalled, so UpdateArrivedStatus does not
                    // re-trigger a departure with a random delay.
                    arrived = false;
                    ApplyArrived(disappearanceDurationDelay);
                    this.playDestruction = false;
                }
            }
        }
    }

    /// <summary>
    /// Does nothing while a destruction is already running. The zero timer makes the first section
    /// fall on the next Update.
    /// </summary>
    private void LaunchDestruction()
    {
        if (!this.playDestruction)
        {
            this.remainingDurationBeforeNextSectionDestruction = 0;
            this.playDestruction = true;
        }
    }

    /// <summary>
    /// Restores every section to full health and sets arrived. The next UpdateArrivedStatus sees
    /// arrived differ from arrivedEventCalled and triggers an arrival with a random 1 to 3 second
    /// delay.
    /// </summary>
    private void Repair()
    {
        if (this.moduleSections != null)
        {
            for (int sectionIndex = 0; sectionIndex < this.moduleSections.Length; ++sectionIndex)
            {
                moduleSections[sectionIndex].HealthProportion = 1f;
            }
        }
        this.playDestruction = false;
        arrived = true;
    }

    private void ClearDestructionStatus()
    {
        this.moduleSections = null;
        this.hullSection = null;
        this.playDestruction = false;
    }

    /// <summary>
    /// Sets modules straight to the current arrival state with no animation; marking the state as
    /// applied first stops Update from replaying it. Only active modules are found here.
    /// </summary>
    protected void InitArrivedStatus()
    {
        arrivedEventCalled = arrived;
        IGalaxyModule[] modules = GetComponentsInChildren<IGalaxyModule>();
        for (int moduleIndex = 0; moduleIndex < modules.Length; ++moduleIndex)
        {
            modules[moduleIndex].SetInitialStatus(arrived, GalaxyModuleStatusModifier.None);
        }
    }

    /// <summary>
    /// Deploys active turrets, hulls and shields at once when deployed is true. Otherwise it passes
    /// a large delay: 100000 to turrets and 10000 to hulls and shields. Marking the state as
    /// applied keeps UpdateDeploymentStatus from animating it again.
    /// </summary>
    protected void InitDeployedStatus()
    {
        deployedEventCalled = deployed;
        IGalaxyModuleTurret[] moduleTurrets = GetComponentsInChildren<IGalaxyModuleTurret>();
        for (int moduleIndex = 0; moduleIndex < moduleTurrets.Length; ++moduleIndex)
        {
            moduleTurrets[moduleIndex].DeployIn(deployed ? 0 : 100000);
        }

        GalaxyModuleHull[] hulls = GetComponentsInChildren<GalaxyModuleHull>();
        for (int moduleIndex = 0; moduleIndex < hulls.Length; ++moduleIndex)
        {
            hulls[moduleIndex].DeployIn(deployed ? 0 : 10000);
        }

        GalaxyModuleShield[] shields = GetComponentsInChildren<GalaxyModuleShield>();
        for (int moduleIndex = 0; moduleIndex < shields.Length; ++moduleIndex)
        {
            shields[moduleIndex].DeployIn(deployed ? 0 : 10000);
        }
    }

    protected void ClearDeployedStatus()
    {
    }

    /// <summary>
    /// An inspector toggle of arrived is applied with a random 1 to 3 second delay. The content
    /// then slides from ftlOffset to zero during the first ftlDuration after the hull's
    /// ArriveInTime. With ftlDuration 0.25, ArriveInTime 10 and hull time 10.1, the ratio is 0.6,
    /// so the content sits at (0, 0, -90) for the default offset. Before ArriveInTime the ratio
    /// exceeds 1 and is clamped, which holds the full offset.
    /// </summary>
    protected void UpdateArrivedStatus()
    {
        if (arrivedEventCalled != arrived)
        {
            float delay = UnityEngine.Random.Range(1f, 3f);
            ApplyArrived(delay);
        }

        GalaxyModuleHull hull = GetComponentInChildren<GalaxyModuleHull>();
        if (hull != null)
        {
            if (hull.CurrentTime() < hull.ArriveInTime + ftlDuration)
            {//FTL
                float ratio = (hull.ArriveInTime + ftlDuration - hull.CurrentTime()) / ftlDuration;
                float ratioClamped = Math.Max(0, Math.Min(1, ratio));
                Vector3 localPosition = Vector3.Lerp(Vector3.zero, ftlOffset, ratioClamped);
                shipContent.transform.localPosition = localPosition;
            }
            else
            {
                shipContent.transform.localPosition = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Applies an inspector toggle of deployed after a random 1 to 3 second delay.
    /// </summary>
    protected void UpdateDeploymentStatus()
    {
        if (deployedEventCalled != deployed)
        {
            float delay = UnityEngine.Random.Range(1f, 3f);
            ApplyDeployed(delay);
        }
    }

    /// <summary>
    /// Arriving calls ArriveIn on every active module. Leaving calls LeaveIn and clears the Target
    /// of turret testers on this same GameObject, not on its children.
    /// </summary>
    protected void ApplyArrived(float delay)
    {
        IGalaxyModule[] galaxyModules = GetComponentsInChildren<IGalaxyModule>();
        if (arrived)
        {
            for (int moduleIndex = 0; moduleIndex < galaxyModules.Length; ++moduleIndex)
            {
                galaxyModules[moduleIndex].ArriveIn(delay, GalaxyModuleStatusModifier.None);
            }
        }
        else
        {
            for (int moduleIndex = 0; moduleIndex < galaxyModules.Length; ++moduleIndex)
            {
                galaxyModules[moduleIndex].LeaveIn(delay);
            }
            GalaxyModuleTurretTester[] testers = GetComponents<GalaxyModuleTurretTester>();
            for (int testerIndex = 0; testerIndex < testers.Length; ++testerIndex)
            {
                testers[testerIndex].Target = null;
            }
        }
        arrivedEventCalled = arrived;
    }

    /// <summary>
    /// When deploying, each turret waits the given delay plus 2 seconds plus 0.25 seconds per
    /// OrderOfAppearance step. With delay 1.5 and order 3, that is 1.5 + 2 + 0.75 = 4.25. Hulls and
    /// shields use fixed delays of 1 and 2 that do not include the given delay. When undeploying,
    /// turrets drop their shoot orders before being given the large delay.
    /// </summary>
    protected void ApplyDeployed(float delay)
    {
        IGalaxyModuleTurret[] galaxyModuleTurrets = GetComponentsInChildren<IGalaxyModuleTurret>();
        if (deployed)
        {
            int minOrder = int.MaxValue;
            int maxOrder = int.MinValue;
            for (int turretIndex = 0; turretIndex < galaxyModuleTurrets.Length; ++turretIndex)
            {
                minOrder = Math.Min(minOrder, galaxyModuleTurrets[turretIndex].OrderOfAppearance);
                maxOrder = Math.Max(maxOrder, galaxyModuleTurrets[turretIndex].OrderOfAppearance);
            }

            float durationBetweenTurrets = 0.25f;
            for (int turretIndex = 0; turretIndex < galaxyModuleTurrets.Length; ++turretIndex)
            {
                float turretDelayAfterShield = 2 + (galaxyModuleTurrets[turretIndex].OrderOfAppearance) * durationBetweenTurrets;
                galaxyModuleTurrets[turretIndex].DeployIn(delay + turretDelayAfterShield);
            }
        }
        else
        {
            for (int turretIndex = 0; turretIndex < galaxyModuleTurrets.Length; ++turretIndex)
            {
                galaxyModuleTurrets[turretIndex].ClearAllShootOrder();
                galaxyModuleTurrets[turretIndex].DeployIn(10000);
            }
        }

        GalaxyModuleHull[] hulls = GetComponentsInChildren<GalaxyModuleHull>();
        for (int moduleIndex = 0; moduleIndex < hulls.Length; ++moduleIndex)
        {
            hulls[moduleIndex].DeployIn(deployed? 1:10000);
        }

        GalaxyModuleShield[] shields = GetComponentsInChildren<GalaxyModuleShield>();
        for (int moduleIndex = 0; moduleIndex < shields.Length; ++moduleIndex)
        {
            shields[moduleIndex].DeployIn(deployed ? 2 : 10000);
        }
        deployedEventCalled = deployed;
    }

    /// <summary>
    /// All-zero status means start and end times of 0 with start and target values of 0, so the
    /// first ApplyInvisbilityVisualSettings starts a transition from fully visible.
    /// </summary>
    private void InitInvisibility()
    {
        this.invisibilityStatus = Vector4.zero;
    }

    /// <summary>
    /// Starts a new invisibility transition from wherever the previous one currently stands. If the
    /// previous transition has ended, its target becomes the start value; otherwise the start value
    /// is interpolated by elapsed time. For example, a 0 to 1 transition from time 5 to 6, read at
    /// 5.5, gives 0.5. A new target of 0 then animates from 0.5 over the renderer's
    /// AnimationDuration. Nothing happens when there is no ship content.
    /// </summary>
    private void ApplyInvisbilityVisualSettings()
    {
        if(this.shipContent == null)
        {
            return;
        }

        float newInvisibilityValue = (invisibilityEnabled ? 1 : 0);
        float currentTimeGPU = gpuGlobalTimeManager.CurrentTime;
        invisibilityStatus.y = (currentTimeGPU >= invisibilityStatus.z ? invisibilityStatus.w : Mathf.Lerp(invisibilityStatus.y, invisibilityStatus.w, (currentTimeGPU - invisibilityStatus.x) / (invisibilityStatus.z - invisibilityStatus.x)));
        invisibilityStatus.w = newInvisibilityValue;
        invisibilityStatus.x = currentTimeGPU;
        invisibilityStatus.z = currentTimeGPU + shipInvisbilityRenderer.AnimationDuration;

        // Both positions are world positions, so the value sent per renderer is its world-space
        // offset from this object.
        Vector3 shipLocalPos = this.transform.position;
        SkinnedMeshRenderer[] skinnedMeshRenderers = shipContent.GetComponentsInChildren<SkinnedMeshRenderer>();
        for (int skinnedGoIndex = skinnedMeshRenderers == null ? 0 : skinnedMeshRenderers.Length, skinnedIndex = 0; skinnedIndex < skinnedGoIndex; ++skinnedIndex)
        {
            Vector3 goLocalPos = skinnedMeshRenderers[skinnedIndex].transform.position;
            Vector3 shipGoDelta = goLocalPos - shipLocalPos;

            for (int materialCount = skinnedMeshRenderers[skinnedIndex].materials == null ? 0 : skinnedMeshRenderers[skinnedIndex].materials.Length, materialIndex = 0; materialIndex < materialCount; ++materialIndex)
            {
                // Reading materials rather than sharedMaterials gives each renderer its own
                // material instances, so the values are set per renderer and not on shared assets.
                Material material = skinnedMeshRenderers[skinnedIndex].materials[materialIndex];
                ApplyInvisibilityToMaterial(material, shipGoDelta);
            }
        }

        MeshRenderer[] meshRenderers = shipContent.GetComponentsInChildren<MeshRenderer>();
        for (int meshGoCount = meshRenderers == null ? 0 : meshRenderers.Length, meshIndex = 0; meshIndex < meshGoCount; ++meshIndex)
        {
            Vector3 goLocalPos = meshRenderers[meshIndex].transform.position;
            Vector3 shipGoDelta = goLocalPos - shipLocalPos;

            for (int materialCount = meshRenderers[meshIndex].materials == null ? 0 : meshRenderers[meshIndex].materials.Length, materialIndex = 0; materialIndex < materialCount; ++materialIndex)
            {
                Material material = meshRenderers[meshIndex].materials[materialIndex];
                ApplyInvisibilityToMaterial(material, shipGoDelta);
            }
        }
    }

    /// <summary>
    /// Enables the invisibility shader variant and writes the transition status, the bounds size
    /// and the renderer's offset from the ship.
    /// </summary>
    private void ApplyInvisibilityToMaterial(Material material, Vector3 shipLocalPosition)
    {
        material.EnableKeyword(InvisibilityOnKeyword);
        material.SetVector(InvisibilityStatusPropertyName, this.invisibilityStatus);
        material.SetVector(InvisibilityBoundsPropertyName, this.localBounds.size);
        material.SetVector(ShipLocalPosPropertyName, shipLocalPosition);
    }

    private void InitLiveryStatus()
    {
        this.AffectMainLogo();
    }

    /// <summary>
    /// Re-sends the livery when any one of the three livery inputs differs from the last applied
    /// value.
    /// </summary>
    private void UpdateLiveryStatus()
    {
        if (usedMainLogoName != mainLogoName || usedMainLogoColor != mainLogoColor || usedIsPlayerEmpire != isPlayerEmpire)
        {
            AffectMainLogo();
        }
    }

    /// <summary>
    /// Records the values before sending them to every hull, including inactive ones.
    /// </summary>
    private void AffectMainLogo()
    {
        usedMainLogoName = mainLogoName;
        usedMainLogoColor = mainLogoColor;
        usedIsPlayerEmpire = isPlayerEmpire;
        GalaxyModuleHull[] hulls = this.transform.GetComponentsInChildren<GalaxyModuleHull>(true);
        for (int hullCount = hulls == null ? 0 : hulls.Length, hullIndex = 0; hullIndex < hullCount; ++hullIndex)
        {
            hulls[hullIndex].SetMainLogoInformation(mainLogoName, mainLogoColor, isPlayerEmpire ? 0 : 1);
        }
    }

    private void InitScanViewStatus()
    {
        this.AffectScanView();
    }

    /// <summary>
    /// Compares prefab references, so assigning a different prefab or null both trigger
    /// AffectScanView.
    /// </summary>
    private void UpdateScanViewStatus()
    {
        if (this.scanViewPrefabUsed != this.scanViewPrefab)
        {
            AffectScanView();
        }
    }

    private void AffectScanView()
    {
        GalaxyModuleHull[] hulls = this.transform.GetComponentsInChildren<GalaxyModuleHull>(true);
        for (int hullCount = hulls == null ? 0 : hulls.Length, hullIndex = 0; hullIndex < hullCount; ++hullIndex)
        {
            hulls[hullIndex].SetScanViewIcon(this.scanViewPrefab);
        }
        this.scanViewPrefabUsed = this.scanViewPrefab;
    }

    private void InitShieldStatus()
    {
        this.SetShieldStatus(this.shieldPowered);
    }

    /// <summary>
    /// Re-sends power and data only when they differ from the last applied values. With autoBlink,
    /// every shield blinks at most once every 0.5 seconds of Time.time.
    /// </summary>
    private void UpdateShieldStatus()
    {
        if(this.usedShieldPowered != shieldPowered)
        {
            this.SetShieldStatus(this.shieldPowered);
        }

        if(usedShieldData != shieldData)
        {
            this.SetShieldData(shieldData);
        }

        if (this.autoBlink && Time.time > nextBlinkUnityTime)
        {
            DoShieldBlink();
            nextBlinkUnityTime = Time.time + 0.5f;
        }
    }

    private void DoShieldBlink()
    {
        GalaxyModuleShield[] galaxyModuleShields = GetComponentsInChildren<GalaxyModuleShield>(true);
        for (int shieldIndex = 0; shieldIndex < galaxyModuleShields.Length; ++shieldIndex)
        {
            galaxyModuleShields[shieldIndex].Blink();
        }
    }

    /// <summary>
    /// Sends the power state to every shield, including inactive ones, and records it so
    /// UpdateShieldStatus stops re-applying it.
    /// </summary>
    private void SetShieldStatus(bool shieldPowered)
    {
        GalaxyModuleShield[] galaxyModuleShields = GetComponentsInChildren<GalaxyModuleShield>(true);
        for (int shieldIndex = 0; shieldIndex < galaxyModuleShields.Length; ++shieldIndex)
        {
            galaxyModuleShields[shieldIndex].ShieldPowered = this.shieldPowered;
        }
        this.usedShieldPowered = shieldPowered;
    }

    private void SetShieldData(HxFxShieldData shieldData)
    {
        GalaxyModuleShield[] galaxyModuleShields = GetComponentsInChildren<GalaxyModuleShield>(true);
        for (int shieldIndex = 0; shieldIndex < galaxyModuleShields.Length; ++shieldIndex)
        {
            galaxyModuleShields[shieldIndex].ShieldData = shieldData;
        }
        this.usedShieldData = shieldData;
    }

    /// <summary>
    /// Turns on steering in UpdateThrust toward the destination point, with destinationDirection as
    /// the facing to turn toward.
    /// </summary>
    public void SetDestination(Vector3 destination, Vector3 destinationDirection)
    {
        hasDestination = true;
        this.destination = destination;
        this.destinationDirection = destinationDirection;
    }

    /// <summary>
    /// Steers mainHolder toward the destination with clamped PD control and a midpoint integration
    /// step. It uses the FX system's delta time rather than Unity's.
    /// </summary>
    protected void UpdateThrust()
    {
        if (hasDestination)
        {
            //little physic thing
            float deltaTime = this.hxFxSystemTimeParameter.CurrentDeltaTime;

            Vector3 deltaLinearFromSpaceShip = destination - mainHolder.transform.position;
            float lengthFromSpaceShip = deltaLinearFromSpaceShip.magnitude;
            Vector3 normalizedDirection = lengthFromSpaceShip > 0 ? deltaLinearFromSpaceShip / lengthFromSpaceShip : Vector3.zero;
            // Perpendicular to the direction in the XZ plane for a horizontal direction, so the
            // sideways thrust only damps drift.
            Vector3 normalizedOrtho = new Vector3(-normalizedDirection.z, normalizedDirection.y, normalizedDirection.x);

            float savedThrustX = 0;
            // Forward thrust is proportional to distance and damped by forward speed. For example,
            // distance 10 and forward speed 2 with default gains give -0.2 + 10 = 9.8, which is
            // clamped to 1.
            float thrustX = derivativeFactor * Vector3.Dot(normalizedDirection, target.Speed) + proportionalFactor * lengthFromSpaceShip;
            savedThrustX = Math.Max(-maxPowerFactor, Math.Min(maxPowerFactor, thrustX));

            float savedThrustZ = 0;
            float thrustZ = derivativeFactor * Vector3.Dot(normalizedOrtho, target.Speed);
            savedThrustZ = Math.Max(-maxPowerFactor, Math.Min(maxPowerFactor, thrustZ));

            Vector3 thrust = savedThrustX * normalizedDirection + savedThrustZ * normalizedOrtho;

            float thrustMagnitude = thrust.magnitude;
            Vector3 normalizedThrust = thrustMagnitude > 0 ? thrust / thrustMagnitude : normalizedDirection;
            // Each axis is clamped separately, so this ratio can reach about 1.41 when both are
            // saturated.
            float thrustRatio = Math.Abs(thrustMagnitude) / maxPowerFactor;

            for (int thrusterIndex = 0; thrusterIndex < galaxyModuleThrusters.Count; ++thrusterIndex)
            {
                galaxyModuleThrusters[thrusterIndex].SetThrustData(normalizedThrust, thrustRatio);
            }

            float speed = target.Speed.magnitude;
            Vector3 n = speed > 0 ? target.Speed / speed : Vector3.zero;

            // Half-step velocity. Solid friction is capped at the current speed so it cannot
            // reverse motion; fluid friction scales with speed.
            float frictionSpeedSolid = Math.Min(solidFrictionFactor * (0.5f * deltaTime), speed);
            float frictionSpeedFluid = fluidFrictionFactor * speed * (0.5f * deltaTime);
            Vector3 frictionSpeed = -((frictionSpeedSolid + frictionSpeedFluid) * n) + thrust * 0.5f * deltaTime;

            Vector3 v1 = target.Speed + frictionSpeed;
            float speed1 = v1.magnitude;
            Vector3 n1 = speed1 > 0 ? v1 / speed1 : Vector3.zero;

            float frictionSpeed1Solid = Math.Min(solidFrictionFactor * deltaTime, speed1);
            float frictionSpeed1Fluid = fluidFrictionFactor * speed1 * deltaTime;
            Vector3 frictionSpeed1 = -((frictionSpeed1Solid + frictionSpeed1Fluid) * n1) + thrust * deltaTime;

            // Position advances with the half-step velocity v1, while the stored speed takes the
            // full step computed from v1. This is a midpoint scheme, more stable than advancing
            // with the old speed.
            mainHolder.transform.position += v1 * deltaTime;
            target.Speed = target.Speed + frictionSpeed1;


            {
                Matrix4x4 m = mainHolder.transform.worldToLocalMatrix;
                // Brings the wanted facing into mainHolder's local space and flattens it. Atan2 of
                // x over z is then the yaw error in radians, 0 when already facing along local +z.
                // A direction of (1, 0, 1) gives about 0.785, and the default gains with zero spin
                // produce a power of 0.785.
                Vector3 xzRotation = m.MultiplyVector(destinationDirection);
                xzRotation.y = 0;
                float currentOrientation = (float)Math.Atan2(xzRotation.x, xzRotation.z);
                float rotationalSpeedForPower = rotationalSpeed;
                float rotationalPower = Math.Max(-maxRotationPowerFactor, Math.Min(maxRotationPowerFactor, rotationalD * rotationalSpeedForPower + rotationalP * currentOrientation));
                float rotationalSpeedForMovement = rotationalSpeed + rotationalPower * deltaTime * 0.5f;
                rotationalSpeed = rotationalSpeed + rotationalPower * deltaTime;

                // Converts the midpoint yaw rate times delta time from radians to degrees and
                // applies it on the left, about the parent's up axis.
                Quaternion newOrientationDelta = Quaternion.Euler(new Vector3(0, rotationalSpeedForMovement * deltaTime * 180 / (float)Math.PI, 0));
                mainHolder.transform.localRotation = newOrientationDelta * mainHolder.transform.localRotation;

                for (int thrusterIndex = 0; thrusterIndex < galaxyModuleThrusters.Count; ++thrusterIndex)
                {
                    galaxyModuleThrusters[thrusterIndex].SetRotationalThrustData(mainHolder.transform.up, rotationalPower / maxRotationPowerFactor);
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the thruster list from every thruster in the hierarchy, including inactive ones.
    /// </summary>
    private void InitGalaxyThrusters()
    {
        GalaxyModuleThruster[] galaxyModuleThrustersInHierachy = this.GetComponentsInChildren<GalaxyModuleThruster>(true);
        galaxyModuleThrusters.Clear();
        for (int thrusterIndex = 0; thrusterIndex < galaxyModuleThrustersInHierachy.Length; ++thrusterIndex)
        {
            GalaxyModuleThruster galaxyModuleThruster = galaxyModuleThrustersInHierachy[thrusterIndex];
            galaxyModuleThrusters.Add(galaxyModuleThruster);
        }
    }

    private void ClearGalaxyThrusters()
    {
        galaxyModuleThrusters.Clear();
    }

    /// <summary>
    /// Each turret, inactive ones included, gets the hatch of the first table entry with an equal
    /// TurretType string. The turret is force-loaded before its hatch is spawned; turrets with no
    /// matching entry are left alone.
    /// </summary>
    private void InitGalaxyTurretHatches()
    {
        foreach (GalaxyModuleTurret turret in GetComponentsInChildren<GalaxyModuleTurret>(true))
        {
            if (hatches != null)
            {
                foreach (TurretTypeAndPrefab entry in hatches)
                {
                    if (entry.TurretType == turret.TurretType)
                    {
                        turret.ForceLoadIFN();
                        turret.SpawnHatchIFN(entry.Prefab);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Loads at once when the FX system, the GPU time manager (always context 0) and the
    /// invisibility renderer are all registered. Otherwise it hands off to WaitForRendererService.
    /// </summary>
    public IEnumerator Start()
    {
        IHxFxSystem fxSystem = Cyrotor.Unity.Graphics.Services.GetService<IHxFxSystem>(this.rendererContextIndex);
        this.gpuGlobalTimeManager = Cyrotor.Unity.Graphics.Services.GetService<GPUGlobalTimeManager>(0);
        this.shipInvisbilityRenderer = Cyrotor.Unity.Graphics.Services.GetService<ShipInvisibilityRenderer>(this.rendererContextIndex);
        if (fxSystem != null && this.gpuGlobalTimeManager != null && this.shipInvisbilityRenderer != null)
        {
            this.Load(fxSystem);
        }
        else
        {
            this.StartCoroutine(WaitForRendererService());
        }

        yield return null;
    }

    /// <summary>
    /// An existing first child is reused as ship content, and the prefab is instantiated only when
    /// there are no children. The Init steps need the ship content and main holder, so those are
    /// set first. InitInvisibility runs before the visual settings so the first transition starts
    /// from zero. loaded is set last so the ShipPrefab setter reruns Init only after a full load.
    /// </summary>
    public void Load(IHxFxSystem fxSystem)
    {
        this.hxFxSystemTimeParameter = fxSystem.GetHxFxSystemComponent<HxFxSystemAbstractTimeParameter>();
        if (this.transform.childCount == 0 && this.shipPrefab != null)
        {
            InstanciateShipPrefabCopy();
        }
        else if (this.transform.childCount > 0)
        {
            shipContent = this.transform.GetChild(0).gameObject;
            this.UpdateLocalBounds();
        }
        RefreshMainHolderIFN();
        ForceLoadModule();
        InitLiveryStatus();
        InitArrivedStatus();
        InitGalaxyThrusters();
        InitDeployedStatus();
        InitDestructionStatus();
        InitShieldStatus();
        InitScanViewStatus();
        InitGalaxyTurretHatches();
        InitInvisibility();
        ApplyInvisbilityVisualSettings();
        this.loaded = true;
    }

    /// <summary>
    /// Forces a load on active modules only, before the Init steps query them.
    /// </summary>
    protected void ForceLoadModule()
    {
        IGalaxyModule[] modules = GetComponentsInChildren<IGalaxyModule>();
        for (int moduleIndex = 0; moduleIndex < modules.Length; ++moduleIndex)
        {
            modules[moduleIndex].ForceLoadIFN();
        }
    }

    /// <summary>
    /// The target is refreshed on every call, but mainHolder is computed only when it is null, so
    /// ClearAll must null it for a new prefab. Walking mainHolderParentCount parents requires that
    /// many ancestors; with a count of 1, the holder is the direct parent.
    /// </summary>
    private void RefreshMainHolderIFN()
    {
        GalaxyTarget[] targets = GetComponentsInChildren<GalaxyTarget>(true);
        if (targets.Length > 0)
        {
            this.target = targets[0];
        }
        else
        {
            this.target = null;
        }
        if (mainHolder == null)
        {
            mainHolder = this.gameObject;
            for (int parentHolderIndex = mainHolderParentCount; parentHolderIndex > 0; --parentHolderIndex)
            {
                mainHolder = mainHolder.transform.parent.gameObject;
            }
        }
    }

    /// <summary>
    /// Module caches are cleared only once Load has run; the references are always reset so the
    /// next RefreshMainHolderIFN rebuilds them.
    /// </summary>
    private void ClearAll()
    {
        if (this.loaded)
        {
            ClearDeployedStatus();
            ClearGalaxyThrusters();
            ClearDestructionStatus();
        }
        this.target = null;
        this.shipContent = null;
        this.mainHolder = null;
    }

    public void OnDestroy()
    {
        this.loaded = false;
        this.mainHolder = null;
    }

    /// <summary>
    /// The scale is saved before parenting because assigning transform.parent keeps the world
    /// transform and rewrites localScale. Restoring it keeps the prefab's own scale relative to
    /// this object.
    /// </summary>
    private void InstanciateShipPrefabCopy()
    {
        this.shipContent = GameObject.Instantiate(shipPrefab) as GameObject;
        Vector3 scale = this.shipContent.transform.localScale;
        this.shipContent.transform.parent = this.transform;
        this.shipContent.transform.localPosition = Vector3.zero;
        this.shipContent.transform.localRotation = Quaternion.identity;
        this.shipContent.transform.localScale = scale;
        this.UpdateLocalBounds();
    }

    /// <summary>
    /// A BoundsHolder takes priority over a skinned renderer's local bounds. If neither exists,
    /// localBounds keeps its previous value.
    /// </summary>
    private void UpdateLocalBounds()
    {
        var skinnedRenderer = this.shipContent.GetComponentInChildren<SkinnedMeshRenderer>();
        var boundsHolder = this.shipContent.GetComponentInChildren<BoundsHolder>();//wins

        if (boundsHolder != null)
        {
            this.localBounds = boundsHolder.Bounds;
        }
        else if (skinnedRenderer != null)
        {
            this.localBounds = skinnedRenderer.localBounds;
        }
    }

    /// <summary>
    /// Intersects the mouse ray with the horizontal plane at height y. d is the distance along the
    /// ray; for example, origin height 10, direction y of -0.5 and plane 0 give d = 20. A parallel
    /// ray or a plane behind the camera returns zero with collide set to false.
    /// </summary>
    private Vector3 MouseProjectedPosOnPlaneY(Camera camera, float y, out bool collide)
    {
        Vector3 mousePos = Input.mousePosition;
        Ray ray = camera.ScreenPointToRay(mousePos);
        Vector3 position3D = Vector3.zero;
        collide = ray.direction.y != 0;
        if (collide)
        {
            float d = (y - ray.origin.y) / (ray.direction.y);
            collide = d > 0;
            if (collide)
            {
                position3D = ray.origin + ray.direction * d;
            }
        }
        return position3D;
    }

    /// <summary>
    /// Stores the state and forwards it to a GalaxyHighlightAndSelectionFeedback on this object, if
    /// there is one.
    /// </summary>
    private void SetSelected(bool selectedValue)
    {
        this.selected = selectedValue;
        GalaxyHighlightAndSelectionFeedback basicHighlightAndSelection = this.GetComponent<GalaxyHighlightAndSelectionFeedback>();
        if (basicHighlightAndSelection != null)
        {
            basicHighlightAndSelection.Selected = this.selected;
        }
    }

    /// <summary>
    /// The tester manager is looked up again each frame until found. Graphics.DrawMesh draws only
    /// for the current frame, so the selection and highlight meshes are submitted every Update
    /// while this ship is selected or highlighted. Their mesh and material are cached from the
    /// prefabs on first use.
    /// </summary>
    public void Update()
    {
        if (galaxySpaceShipTesterManager == null)
        {
            galaxySpaceShipTesterManager = Cyrotor.Unity.Framework.Services.GetService<GalaxySpaceShipTesterManager>();
        }
        if (galaxySpaceShipTesterManager != null)
        {
            if (galaxySpaceShipTesterManager.SelectedSpaceShip == this)
            {
                if (this.selectionMeshFilter == null && this.selectionPrefab != null)
                {
                    this.selectionMeshFilter = this.selectionPrefab.GetComponent<MeshFilter>();
                }
                if (this.selectionMeshRenderer == null && this.selectionPrefab != null)
                {
                    this.selectionMeshRenderer = this.selectionPrefab.GetComponent<MeshRenderer>();
                }
                if (this.selectionMeshFilter != null && this.selectionMeshRenderer != null)
                {
                    Graphics.DrawMesh(this.selectionMeshFilter.sharedMesh, this.transform.localToWorldMatrix * this.selectionPrefab.transform.localToWorldMatrix, this.selectionMeshRenderer.sharedMaterial, 0);
                }
            }
            if (galaxySpaceShipTesterManager.HighlightedSpaceShip == this)
            {
                if (this.highlightMeshFilter == null && this.highlightPrefab != null)
                {
                    this.highlightMeshFilter = this.highlightPrefab.GetComponent<MeshFilter>();
                }
                if (this.highlightMeshRenderer == null && this.highlightPrefab != null)
                {
                    this.highlightMeshRenderer = this.highlightPrefab.GetComponent<MeshRenderer>();
                }
                if (this.highlightMeshFilter != null && this.highlightMeshRenderer != null)
                {
                    Graphics.DrawMesh(this.highlightMeshFilter.sharedMesh, this.transform.localToWorldMatrix * this.highlightPrefab.transform.localToWorldMatrix, this.highlightMeshRenderer.sharedMaterial, 0);
                }
            }
        }

        // The FX time parameter is set only in Load, so none of the module updates run before
        // loading completes.
        if (this.hxFxSystemTimeParameter == null)
        {
            return;
        }
        this.UpdateArrivedStatus();
        this.UpdateDeploymentStatus();
        this.UpdateThrust();
        this.UpdateDestructionStatus();
        this.UpdateShieldStatus();
        this.UpdateLiveryStatus();
        this.UpdateScanViewStatus();
    }

    public void OnDisable()
    {
        disableCalled = true;
    }

    /// <summary>
    /// Re-enabling after a disable rebuilds the ship. The setter acts only on a different value, so
    /// assigning null first makes the second assignment run in full.
    /// </summary>
    public void OnEnable()
    {
        if (disableCalled)
        {
            GameObject copyPrefab = ShipPrefab;
            ShipPrefab = null;
            ShipPrefab = copyPrefab;
            disableCalled = false;
        }
    }

    private bool disableCalled = false;

    /// <summary>
    /// Stores the state and forwards it to a GalaxyHighlightAndSelectionFeedback on this object, if
    /// there is one.
    /// </summary>
    private void SetHighlighted(bool highlightedValue)
    {
        highlighted = highlightedValue;
        GalaxyHighlightAndSelectionFeedback basicHighlightAndSelection = this.GetComponent<GalaxyHighlightAndSelectionFeedback>();
        if (basicHighlightAndSelection != null)
        {
            basicHighlightAndSelection.Highlighted = highlighted;
        }
    }
    private bool highlighted = false;
    private bool selected = false;

    /// <summary>
    /// Starts deactivation of every active GalaxyModule in the children after deactivatingDuration.
    /// </summary>
    private void LaunchDeactivation()
    {
        GalaxyModule[] modules = GetComponentsInChildren<GalaxyModule>();
        for (int moduleIndex = 0; moduleIndex < modules.Length; ++moduleIndex)
        {
            modules[moduleIndex].DeactivateIn(deactivatingDuration);
        }
    }

    private ServiceLoader<IHxFxSystem> hxFxSystemLoader;
    private ServiceLoader<ScanViewBattleRenderer> scanViewRendererLoader;

    /// <summary>
    /// Polls once per frame until both loaders supply the FX system and the scan view renderer. It
    /// then waits for the GPU time manager (context 0) and the invisibility renderer, and finally
    /// calls Load. Warnings are logged with a doubling interval, at iterations 100, 200, 400, 800
    /// and so on, so a missing service does not flood the log.
    /// </summary>
    private IEnumerator WaitForRendererService()
    {
        IHxFxSystem fxSystem = null;
        ScanViewBattleRenderer scanViewRenderer = null;
        while (this.hxFxSystemLoader.TryGetService(ref fxSystem, this.rendererContextIndex, this.gameObject) == false || this.scanViewRendererLoader.TryGetService(ref scanViewRenderer, this.rendererContextIndex, this.gameObject) == false)
        {
            yield return null;
        }

        int loopCount = 0;
        int warnLoopWarning = 100;
        while (this.gpuGlobalTimeManager == null)
        {
            loopCount++;
            if (loopCount % warnLoopWarning == 0)
            {
                warnLoopWarning *= 2;
                Diagnostics.LogWarning("Still waiting service {0} with context {1} by component {2} in {3} for {4} iterations.", typeof(GPUGlobalTimeManager).ToString(), RendererContext.ToString(0), this.GetType().ToString(), this.gameObject.name, loopCount);
            }

            this.gpuGlobalTimeManager = Cyrotor.Unity.Graphics.Services.GetService<GPUGlobalTimeManager>(0);
            yield return null;
        }

        loopCount = 0;
        warnLoopWarning = 100;
        while (this.shipInvisbilityRenderer == null)
        {
            loopCount++;
            if (loopCount % warnLoopWarning == 0)
            {
                warnLoopWarning *= 2;
                Diagnostics.LogWarning("Still waiting service {0} with context {1} by component {2} in {3} for {4} iterations.", typeof(ShipInvisibilityRenderer).ToString(), RendererContext.ToString(this.rendererContextIndex), this.GetType().ToString(), this.gameObject.name, loopCount);
            }

            this.shipInvisbilityRenderer = Cyrotor.Unity.Graphics.Services.GetService<ShipInvisibilityRenderer>(this.rendererContextIndex);
            yield return null;
        }

        this.Load(fxSystem);
    }

    /// <summary>
    /// Polls once per frame until an audio service is registered, logging warnings on the same
    /// doubling schedule of 100, 200, 400 and onward.
    /// </summary>
    private IEnumerator WaitForAudioService()
    {
        int warnIndex = 0;
        int warnLoopWarning = 100;
        IAudioService audioService = null;
        while (audioService == null)
        {
            audioService = Cyrotor.Unity.Framework.Services.GetService<IAudioService>();
            if (audioService == null)
            {
                warnIndex++;
                if (warnIndex % warnLoopWarning == 0)
                {
                    warnLoopWarning *= 2;
                    Diagnostics.LogWarning("Still waiting service {0} by component {1} in {2} for {3} iterations.", typeof(IAudioService).ToString(), this.GetType().ToString(), this.gameObject.name, warnIndex);
                }
                yield return null;
            }
        }
    }
}
