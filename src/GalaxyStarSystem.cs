/*
 * Drives the galaxy-map view of one star system node: it spawns the star body, spaces the planet
 * orbits, and keeps range disks, shield and wonder effects, status feedback objects and diplomatic
 * scan lines matched to game state. Ignite binds to the node, to the treasury of every empire, to
 * the colonized systems found at the node's position and to the scan-view window, then builds
 * everything once. Release removes those subscriptions and frees renderer slots. Between the two,
 * node and colonized-system events feed a shared set of Update methods. Most of them read
 * colonizedStarSystems, inspectedColonizedStarSystem and activeColonizedStarSystem, so those
 * fields must be refreshed before the rest. View-mode flags set by callers choose planet render
 * quality and whether the galaxy-life object is active, and coroutines play timed displacement and
 * obliteration effects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;
using Cyrotor.Unity.View;

public class GalaxyStarSystem : GalaxyNode, IComparable, IComparable<GalaxyStarSystem>
{
    /// <summary>
    /// Inner and outer bounds for planet orbits. GenerateOrbitDistances spaces planets evenly
    /// between them, so with the default of 1 for both, every planet lands at distance 1.
    /// </summary>
    [SerializeField]
    private float minOrbitDistance = 1f;

    [SerializeField]
    private float maxOrbitDistance = 1f;

    /// <summary>
    /// Added to the sun renderer's own multiplier, or to 1 without a sun, in
    /// PlanetRevolutionSpeedMultiplier.
    /// </summary>
    [SerializeField]
    private float planetRevolutionSpeedMultiplier = 2.5f;

    /// <summary>
    /// Index of the sun anchor registered with the galaxy life manager. A value of -1 means no
    /// anchor is registered, and ClearGalaxyLifeAnchorAndShips resets it to -1.
    /// </summary>
    private int anchorIndex = -1;

    /// <summary>
    /// Color slot held in the color evolution service for the orbit color. Ignite registers it and
    /// Release frees it, and -1 means no slot is held.
    /// </summary>
    private int orbitColorIndex = -1;

    /// <summary>
    /// Tags tested by FindMetaplotState on the first major empire (LostBack, LostNotBack) and by
    /// UpdateMetaplotEffect on this system (Restored, Destroyed).
    /// </summary>
    private static Cyrotor.StaticString metaplotLostBackTag = (Cyrotor.StaticString)"MetaplotLostBack";

    private static Cyrotor.StaticString metaplotLostNotBackTag = (Cyrotor.StaticString)"MetaplotLostNotBack";

    private static Cyrotor.StaticString metaplotSystemRestoredTag = (Cyrotor.StaticString)"MetaplotSystemRestored";

    private static Cyrotor.StaticString metaplotSystemDestroyedTag = (Cyrotor.StaticString)"MetaplotSystemDestroyed";

    private GameObject galaxyLifeObject;

    /// <summary>
    /// Prefab the current galaxy-life object was cloned from. It is compared with the mapping
    /// service's answer so an unchanged prefab does not rebuild the object.
    /// </summary>
    private GameObject galaxyLifePrefab;

    private GalaxyLifeRendererManager galaxyLifeRendererManager;

    /// <summary>
    /// Handles the galaxy life manager returned for ships, used to unregister them when trimming or
    /// clearing. The list is null until the life data is loaded and after unloading.
    /// </summary>
    private List<int> registeredShips;

    /// <summary>
    /// Set once the manager and registeredShips have been fetched, and cleared by
    /// UnloadGalaxyLifeShipsAndAnchor, so the next load fetches them again.
    /// </summary>
    private bool galaxyLifeLoaded;

    [SerializeField]
    private UmbralChoirHomeSystemParticlesManager ghostFXPrefab;

    /// <summary>
    /// Live instance of ghostFXPrefab, or null while the effect is not shown.
    /// </summary>
    private UmbralChoirHomeSystemParticlesManager ghostFXAnimator;

    [SerializeField]
    private GameObject DisplacementOutPrefab;

    [SerializeField]
    private GameObject DisplacementInPrefab;

    /// <summary>
    /// Displacement effect that is currently playing. While it is set, further displaced-in or
    /// displaced-out events are ignored, so only one plays at a time.
    /// </summary>
    private GameObject DisplacementObject;

    [SerializeField]
    private GameObject honorFXPrefab;

    private GameObject honorFXObject;

    private IQuestManagementService questManagementService;

    /// <summary>
    /// Material index passed to every diplomatic curved line this class creates or re-initializes.
    /// </summary>
    private static readonly int CurvedLineRendererMaterialIndex = 1;

    public GameObject DiplomaticScanViewHomeSystemPrefab;

    public GameObject DiplomaticScanViewOtherEmpireCenterPrefab;

    public int DiplomaticScanViewLinkMaterialType;

    public float DiplomaticScanViewLinkWidth = 1f;

    /// <summary>
    /// Multipliers applied to the perpendicular control vector, giving the tangents passed to Init
    /// at the start and at the end of each diplomatic curve.
    /// </summary>
    private static readonly float BezierLineStartWeight = 0.33f;

    private static readonly float BezierLineEndWeight = 0.25f;

    private ICurvedLineRendererService curvedLineRendererService;

    /// <summary>
    /// Pool of curved lines reused by index across UpdateDiplomaticScanView calls. Entries past the
    /// count used in a pass are hidden, not released. ReleaseScanView releases them all.
    /// </summary>
    private List<CurvedLineToRender> diplomaticCurvedLineToRenders = new List<CurvedLineToRender>();

    private GalaxyStarSystem.ContentForDiplomaticScanViewForHomeSystem contentForDiplomaticScanViewForHomeSystem;

    /// <summary>
    /// Department whose EmpirePositionChanged event this instance is subscribed to. It is kept so
    /// the subscription can move when the viewing empire changes and can be removed on release.
    /// </summary>
    private DepartmentOfIntelligence departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered;

    public GameObject SiegeFeedbackPrefab;

    public GameObject ManPowerFeedbackPrefab;

    public GameObject ColonizationFeedbackPrefab;

    private GameObject siegeFeedback;

    private GameObject manPowerFeedback;

    private GameObject ownershipFeedback;

    /// <summary>
    /// Circle renderer on the first child of the guard feedback object, switched on instead of
    /// guardFeedbackRenderer when a citadel guards the node. It is reset to null whenever no guard
    /// feedback exists.
    /// </summary>
    private CircleRenderer citadelGuardFeedbackRenderer;

    public Transform SystemManagementCameraAnchor;

    private AbstractGalaxyPlanet[] galaxyPlanets;

    private SunRenderer sunRenderer;

    private DiskRenderer visionRangeDiskRenderer;

    private DiskRenderer influenceRangeDiskRenderer;

    private DiskRenderer metaplotFakeInfluenceRangeDiskRenderer;

    private GameObject starSystemTypeObject;

    private GameObject starSystemTypePrefab;

    private GameObject victoryWonderFeedbackObject;

    private GameObject obliteratorShieldObject;

    private GameObject obliteratorSuperShieldObject;

    /// <summary>
    /// Weak references to the repository and the scan-view window. Ignite asserts that both are
    /// alive, and Release drops the repository reference.
    /// </summary>
    private Cyrotor.WeakReference<IColonizedStarSystemRepositoryService> colonizedStarSystemRepository;

    private Cyrotor.WeakReference<DiplomacyScanViewWindow> diplomacyScanViewWindow;

    /// <summary>
    /// One entry per empire in game order, null for empires without a treasury. It is kept so
    /// Release can unsubscribe exactly the departments that Ignite subscribed to.
    /// </summary>
    private DepartmentOfTheTreasury[] departmentsOfTheTreasury;

    /// <summary>
    /// Colonized systems found at this node's position, rebuilt by UpdateColonizedStarSystems. It
    /// is null before that and after unbinding, and an empty array when the repository returns an
    /// empty sequence.
    /// </summary>
    private ColonizedStarSystem[] colonizedStarSystems;

    /// <summary>
    /// System whose details are shown to the active player, chosen by
    /// UpdateInspectedColonizedStarSystem. When set, it is not in the Lost state and is at least
    /// Visible to the active empire.
    /// </summary>
    private ColonizedStarSystem inspectedColonizedStarSystem;

    /// <summary>
    /// System that drives the vision range and the obliterator shield. It equals the inspected
    /// system when there is one, and is otherwise the last non-lost system in the array.
    /// </summary>
    private ColonizedStarSystem activeColonizedStarSystem;

    /// <summary>
    /// View-mode flags written through the properties below. Together they set planet quality and
    /// galaxy-life activation.
    /// </summary>
    private bool inOverviewViewOrInTransition;

    private bool inManagementViewOrInTransition;

    private bool inPlanetViewOrInTransition;

    private IFIDSIRendererService fidsiRendererService;

    /// <summary>
    /// Slot held in the FIDSI renderer service, or -1 when none is held.
    /// </summary>
    private int fidsiRendererSlot;

    /// <summary>
    /// Set once Update has found the FIDSI renderer service, which stops the per-frame lookup.
    /// </summary>
    private bool fidsiLoaded;

    /// <summary>
    /// Blocks a second obliteration sequence while one is running. The coroutine clears it at its
    /// end.
    /// </summary>
    private bool isPlayingObliterationAnimation;

    /// <summary>
    /// When set, another empire's colony is preferred over the active player's own system as the
    /// inspected system.
    /// </summary>
    public bool showOtherPlayerColoniesFirst;

    /// <summary>
    /// Starting colors of the feedback color slots, and the colors UpdateSlotColor fades them back
    /// to when no feedback applies.
    /// </summary>
    private static readonly UnityEngine.Color DefaultGuardAndManPowerFeedbackColor = new UnityEngine.Color(1f, 1f, 1f, 1f);

    private static readonly UnityEngine.Color DefaultSiegeFeedbackColor = new UnityEngine.Color(1f, 1f, 0f, 1f);

    private static readonly UnityEngine.Color DefaultOwnershipFeedbackColor = new UnityEngine.Color(1f, 0f, 1f, 1f);

    public float SiegeAnimationSpeed = 0.2f;

    /// <summary>
    /// First slot indices for the three feedback colors, -1 while unregistered. UpdateFeedbacks
    /// registers them on demand and ReleaseFeedbacks frees them.
    /// </summary>
    private int manPowerAndGuardFeedbackFirstSlotIndex = -1;

    private int siegeFeedbackFirstSlotIndex = -1;

    private int ownershipFeedbackFirstSlotIndex = -1;

    /// <summary>
    /// Scales the gap between the inner and outer influence radius when Radius2 of the influence
    /// disk is set.
    /// </summary>
    public static readonly float InfluenceRadius2ModificationMultiplier = 5f;

    /// <summary>
    /// Tag on this system's simulation object that makes UpdateMetaplotFakeInfluenceRange show its
    /// disk.
    /// </summary>
    private static readonly StaticString MetaplotInProgressTag = new StaticString("MetaplotInProgress");

    public GalaxyStarSystem.PlanetsAlignmentType PlanetsAlignmentTypeCurrent
    {
        get;
        private set;
    }

    public StarSystemNode StarSystemNode
    {
        get
        {
            return this.Node as StarSystemNode;
        }
    }

    public AbstractGalaxyPlanet[] Planets
    {
        get
        {
            return this.galaxyPlanets;
        }
    }

    public Color SunColor
    {
        get
        {
            // Without a sun renderer, for example after DestroyStarSystemType, these properties
            // fall back to white and to an intensity of 1.
            return (!(this.sunRenderer != null)) ? Color.white : this.sunRenderer.LightColor;
        }
    }

    public Color OrbitColor
    {
        get
        {
            return (!(this.sunRenderer != null)) ? Color.white : this.sunRenderer.OrbitColor;
        }
    }

    public float SunIntensity
    {
        get
        {
            return (!(this.sunRenderer != null)) ? 1f : this.sunRenderer.LightIntensity;
        }
    }

    public float PlanetRevolutionSpeedMultiplier
    {
        get
        {
            // The serialized multiplier plus the sun's, or plus 1 without a sun. With the default
            // of 2.5 and no sun, this returns 3.5.
            return this.planetRevolutionSpeedMultiplier + ((!(this.sunRenderer != null)) ? 1f : this.sunRenderer.PlanetRevolutionSpeedMultiplier);
        }
    }

    public int PlanetoidQualityLevel
    {
        get
        {
            return this.GetPlanetoidQualityLevel();
        }
    }

    public bool InOverviewViewOrInTransition
    {
        get
        {
            return this.inOverviewViewOrInTransition;
        }
        set
        {
            // Only a real change re-applies planet quality and galaxy-life state. Both must follow
            // every view-mode change, because both read the flags.
            if (this.inOverviewViewOrInTransition != value)
            {
                this.inOverviewViewOrInTransition = value;
                this.UpdatePlanetoidRendererQuality();
                this.UpdateGalaxyLifeObjectState();
            }
        }
    }

    public bool InManagementViewOrInTransition
    {
        get
        {
            return this.inManagementViewOrInTransition;
        }
        set
        {
            if (this.inManagementViewOrInTransition != value)
            {
                this.inManagementViewOrInTransition = value;
                this.UpdatePlanetoidRendererQuality();
                this.UpdateGalaxyLifeObjectState();
            }
        }
    }

    public bool InPlanetViewOrInTransition
    {
        get
        {
            return this.inPlanetViewOrInTransition;
        }
        set
        {
            if (this.inPlanetViewOrInTransition != value)
            {
                this.inPlanetViewOrInTransition = value;
                this.UpdatePlanetoidRendererQuality();
                this.UpdateGalaxyLifeObjectState();
            }
        }
    }

    private GalaxyProbeBay ProbeBay
    {
        get;
        set;
    }

    /// <summary>
    /// Culling visibility drives galaxy life: on show the anchor and ships are refreshed, and on
    /// hide they are unregistered. Both act only after the manager has been loaded.
    /// </summary>
    protected void OnCullingVisibilityChangeGalaxyLife(bool visibilityNow)
    {
        if (visibilityNow)
        {
            if (this.galaxyLifeRendererManager != null)
            {
                this.UpdateGalaxyLifeAnchorAndShips();
            }
        }
        else if (this.galaxyLifeRendererManager != null)
        {
            this.ClearGalaxyLifeAnchorAndShips();
        }
    }

    /// <summary>
    /// Rebuilds the galaxy-life child only when the mapping service returns a different prefab than
    /// last time, including a change to or from null. The old object is destroyed first.
    /// </summary>
    protected void CreateOrRegenerateGalaxyLifeObjectIFN(IGalaxyEntityMappingService mappingService)
    {
        GameObject prefab = mappingService.GetPrefab(this.StarSystemNode, "ClassStarSystemGalaxyLife", null);
        if (prefab == this.galaxyLifePrefab)
        {
            return;
        }
        this.DestroyGalaxyLifeObject();
        this.galaxyLifePrefab = prefab;
        // The prefab itself is deactivated so that its clone starts inactive, because Instantiate
        // copies the active flag. UpdateGalaxyLifeObjectState then activates the clone only in the
        // right view modes.
        if (this.galaxyLifePrefab != null && this.galaxyLifePrefab.activeSelf)
        {
            this.galaxyLifePrefab.SetActive(false);
        }
        if (this.galaxyLifePrefab != null)
        {
            this.galaxyLifeObject = UnityEngine.Object.Instantiate<GameObject>(this.galaxyLifePrefab);
            this.galaxyLifeObject.name = mappingService.LastInstanciedObjectAssetName;
            this.galaxyLifeObject.transform.parent = base.transform;
            this.galaxyLifeObject.transform.localPosition = UnityEngine.Vector3.zero;
            this.galaxyLifeObject.transform.localScale = UnityEngine.Vector3.one;
            this.galaxyLifeObject.transform.localRotation = this.galaxyLifePrefab.transform.localRotation;
            this.UpdateGalaxyLifeObjectState();
        }
    }

    protected void UpdateGalaxyLifeObjectState()
    {
        if (this.galaxyLifeObject != null)
        {
            // Galaxy life is shown in management or planet view, but not in the overview alone.
            bool isGalaxyLifeVisible = this.inManagementViewOrInTransition || this.inPlanetViewOrInTransition;
            if (this.galaxyLifeObject.activeSelf != isGalaxyLifeVisible)
            {
                this.galaxyLifeObject.SetActive(isGalaxyLifeVisible);
            }
        }
    }

    protected void DestroyGalaxyLifeObject()
    {
        if (this.galaxyLifeObject != null)
        {
            UnityEngine.Object.DestroyImmediate(this.galaxyLifeObject);
            this.galaxyLifeObject = null;
        }
    }

    /// <summary>
    /// Unregisters everything, then drops the manager and the ship list. The next
    /// UpdateGalaxyLifeAnchorAndShips call therefore fetches them again.
    /// </summary>
    protected void UnloadGalaxyLifeShipsAndAnchor()
    {
        this.ClearGalaxyLifeAnchorAndShips();
        this.registeredShips = null;
        this.galaxyLifeRendererManager = null;
        this.galaxyLifeLoaded = false;
    }

    private void ClearGalaxyLifeAnchorAndShips()
    {
        // Nothing is unregistered unless the manager reports Loaded. In that case every ship
        // handle is released, the list is emptied and the anchor is reset to -1.
        if (this.galaxyLifeRendererManager != null && this.galaxyLifeRendererManager.Loaded)
        {
            int count = this.registeredShips.Count;
            int i = 0;
            while (i < count)
            {
                this.galaxyLifeRendererManager.UnregisterShipCommand(this.registeredShips[i]);
                i++;
            }
            this.registeredShips.Clear();
            if (this.anchorIndex >= 0)
            {
                this.galaxyLifeRendererManager.UnregisterAnchor(this.anchorIndex);
                this.anchorIndex = -1;
            }
        }
    }

    private void UpdateGalaxyLifeAnchorAndShips()
    {
        // Galaxy life is unloaded when there are no colonized systems, when the active player's
        // exploration state for the node is below Revealed, or when the total population is zero.
        // Without an active player, the state defaults to Revealed and the check passes.
        if (this.colonizedStarSystems == null)
        {
            this.UnloadGalaxyLifeShipsAndAnchor();
            return;
        }
        GalaxyPosition galaxyPosition = base.Node.GalaxyPosition;
        int index = -1;
        EntityExploration.State state = EntityExploration.State.Revealed;
        if (this.playerControllerRepository != null && this.playerControllerRepository.ActivePlayerController != null && this.playerControllerRepository.ActivePlayerController.Empire != null)
        {
            Empire empire = this.playerControllerRepository.ActivePlayerController.Empire as Empire;
            index = empire.Index;
            state = base.Node.Exploration.GetState(index);
        }
        if (state < EntityExploration.State.Revealed)
        {
            this.UnloadGalaxyLifeShipsAndAnchor();
            return;
        }
        // Sum of PopulationCount over every colonized system at this node. It is the upper bound
        // for registered ships below.
        int totalPopulation = 0;
        int i = 0;
        while (i < this.colonizedStarSystems.Length)
        {
            ColonizedStarSystem colonizedStarSystem = this.colonizedStarSystems[i];
            totalPopulation += colonizedStarSystem.PopulationCount;
            i++;
        }
        if (totalPopulation == 0)
        {
            this.UnloadGalaxyLifeShipsAndAnchor();
            return;
        }
        // The first load fetches the manager from graphics services slot 0 and creates an empty
        // ship list.
        if (!this.galaxyLifeLoaded)
        {
            this.registeredShips = new List<int>();
            this.galaxyLifeRendererManager = Cyrotor.Unity.Graphics.Services.GetService<GalaxyLifeRendererManager>(0);
            this.galaxyLifeLoaded = true;
        }
        if (this.sunRenderer != null)
        {
            if (this.anchorIndex < 0)
            {
                // Anchors galaxy life around the sun with a radius of three times the sun's
                // radius. It is registered once and reused while anchorIndex is set.
                this.anchorIndex = this.galaxyLifeRendererManager.RegisterAnchor(this.sunRenderer.transform, 3f * this.sunRenderer.Radius, 0);
            }
            // Trims registered ships from the end down to the population count. With 5 ships and a
            // population of 3, indices 4 and 3 are unregistered and removed. No ships are
            // registered in this method.
            for (int k = this.registeredShips.Count - 1; k >= totalPopulation; k--)
            {
                this.galaxyLifeRendererManager.UnregisterShipCommand(this.registeredShips[k]);
                this.registeredShips.RemoveAt(k);
            }
        }
        else
        {
            // Without a sun renderer there is nothing to anchor to, so the anchor and all ships
            // are cleared while the manager stays loaded.
            this.ClearGalaxyLifeAnchorAndShips();
        }
    }

    /// <summary>
    /// Creates the ghost effect as a child at the origin of this transform, and returns early while
    /// an instance already exists.
    /// </summary>
    protected void CreateGhostFXIFN()
    {
        if (this.ghostFXAnimator != null)
        {
            return;
        }
        this.ghostFXAnimator = UnityEngine.Object.Instantiate<UmbralChoirHomeSystemParticlesManager>(this.ghostFXPrefab);
        this.ghostFXAnimator.name = this.ghostFXPrefab.name;
        this.ghostFXAnimator.transform.parent = base.transform;
        this.ghostFXAnimator.transform.localPosition = UnityEngine.Vector3.zero;
        this.ghostFXAnimator.transform.localScale = UnityEngine.Vector3.one;
        this.ghostFXAnimator.transform.localRotation = UnityEngine.Quaternion.identity;
    }

    protected void UpdateGhostFX()
    {
        // The ghost effect needs an inspected system whose empire has ghost systems, that is in
        // the Colony state and that is at least Visible to the player's empire. In any other case
        // an existing instance is destroyed.
        if (this.inspectedColonizedStarSystem != null && this.inspectedColonizedStarSystem.Empire.HasGhostSystems && this.inspectedColonizedStarSystem.State == StarSystemState.Colony && this.inspectedColonizedStarSystem.Visibility[Gui.PlayerEmpire] >= EntityVisibility.Layer.Visible)
        {
            this.CreateGhostFXIFN();
            // The system's UmbralChoirHomeSystemPower value is passed to the animator on every
            // update.
            float propertyValue = this.inspectedColonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.UmbralChoirHomeSystemPower);
            this.ghostFXAnimator.Refresh(propertyValue);
        }
        else
        {
            this.DestroyGhostFXIFN();
        }
    }

    protected void DestroyGhostFXIFN()
    {
        if (this.ghostFXAnimator == null)
        {
            return;
        }
        UnityEngine.Object.DestroyImmediate(this.ghostFXAnimator.gameObject);
        this.ghostFXAnimator = null;
    }

    private void StarSystemNode_OnSystemDisplacedOut(ColonizedStarSystem colonizedStarSystem)
    {
        if (this.DisplacementObject != null)
        {
            return;
        }
        IPlayerControllerRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
        Game.AssertNotNull(this.playerControllerRepository);
        // The out-displacement effect plays only if the system is at least Visible to the active
        // player's empire.
        if (colonizedStarSystem.Visibility[this.playerControllerRepository.ActivePlayerController.Empire as Empire] < EntityVisibility.Layer.Visible)
        {
            return;
        }
        base.StartCoroutine(this.PlayDisplacementFX(this.DisplacementOutPrefab));
    }

    private void StarSystemNode_OnSystemDisplacedIn(ColonizedStarSystem colonizedStarSystem)
    {
        if (this.DisplacementObject != null)
        {
            return;
        }
        IPlayerControllerRepositoryService service = Cyrotor.Unity.Framework.Services.GetService<IPlayerControllerRepositoryService>();
        Game.AssertNotNull(this.playerControllerRepository);
        // The in-displacement effect plays only for systems that belong to the active player's
        // empire.
        if (this.playerControllerRepository.ActivePlayerController.Empire != colonizedStarSystem.Empire)
        {
            return;
        }
        base.StartCoroutine(this.PlayDisplacementFX(this.DisplacementInPrefab));
    }

    /// <summary>
    /// Spawns the effect as a child at this transform and keeps it for 10 seconds. It then destroys
    /// the effect and clears DisplacementObject, so a new one can start.
    /// </summary>
    private IEnumerator PlayDisplacementFX(GameObject prefab)
    {
        this.DisplacementObject = UnityEngine.Object.Instantiate<GameObject>(prefab, base.transform.position, base.transform.rotation, base.transform);
        yield return new WaitForSeconds(10f);
        UnityEngine.Object.Destroy(this.DisplacementObject);
        this.DisplacementObject = null;
        yield break;
    }

    /// <summary>
    /// Creates the honor effect only when none exists. UpdateHonorFXState decides whether it should
    /// exist.
    /// </summary>
    protected void CreateOrRegenerateHonorFXIFN()
    {
        if (this.honorFXObject == null)
        {
            this.honorFXObject = UnityEngine.Object.Instantiate<GameObject>(this.honorFXPrefab);
            this.honorFXObject.name = this.honorFXPrefab.name;
            this.honorFXObject.transform.parent = base.transform;
            this.honorFXObject.transform.localPosition = UnityEngine.Vector3.zero;
            this.honorFXObject.transform.localScale = UnityEngine.Vector3.one;
            this.honorFXObject.transform.localRotation = UnityEngine.Quaternion.identity;
        }
    }

    protected void UpdateHonorFXState()
    {
        bool showHonorFX = false;
        // The honor effect is shown only for the player's own inspected system that has honor
        // bonuses or an unlocked honor strategy.
        if (this.inspectedColonizedStarSystem != null && this.inspectedColonizedStarSystem.Empire == Gui.PlayerEmpire && (this.inspectedColonizedStarSystem.HasHonorSystemBonuses || this.inspectedColonizedStarSystem.HonorStrategyUnlocked))
        {
            showHonorFX = true;
        }
        if (showHonorFX && this.honorFXObject == null)
        {
            this.CreateOrRegenerateHonorFXIFN();
        }
        else if (!showHonorFX && this.honorFXObject != null)
        {
            this.DestroyHonorFXObject();
        }
    }

    protected void DestroyHonorFXObject()
    {
        if (this.honorFXObject != null)
        {
            UnityEngine.Object.DestroyImmediate(this.honorFXObject);
            this.honorFXObject = null;
        }
    }

    /// <summary>
    /// Subscribes to MetaplotFinished so the effect is evaluated again when the metaplot ends, and
    /// evaluates it once now. ReleaseMetaplot removes the subscription.
    /// </summary>
    private void IgniteMetaplot()
    {
        this.questManagementService = Cyrotor.Unity.Framework.Services.GetService<IQuestManagementService>();
        View.AssertNotNull(this.questManagementService);
        this.questManagementService.MetaplotFinished += this.QuestManagementService_MetaplotFinished;
        this.UpdateMetaplotEffect();
    }

    private void ReleaseMetaplot()
    {
        if (this.questManagementService != null)
        {
            this.questManagementService.MetaplotFinished -= this.QuestManagementService_MetaplotFinished;
            this.questManagementService = null;
        }
    }

    private void UpdateMetaplotEffect()
    {
        GalaxyStarSystem.MetaplotState state = this.FindMetaplotState();
        // An effect is spawned only when the metaplot is lost and this system carries the restored
        // or destroyed tag. The State passed to the interpreter context is LostBack or
        // LostNotBack.
        if (state != GalaxyStarSystem.MetaplotState.Unfinished)
        {
            Tags tags = this.StarSystemNode.SimulationObject.Tags;
            if (tags.Contains(metaplotSystemRestoredTag) || tags.Contains(metaplotSystemDestroyedTag))
            {
                InterpreterContext interpreterContext = new InterpreterContext();
                switch (state)
                {
                case GalaxyStarSystem.MetaplotState.LostBack:
                    interpreterContext.Register((Cyrotor.StaticString)"State", "LostBack");
                    break;
                case GalaxyStarSystem.MetaplotState.LostNotBack:
                    interpreterContext.Register((Cyrotor.StaticString)"State", "LostNotBack");
                    break;
                }
                IGalaxyEntityMappingService service = Cyrotor.Unity.Framework.Services.GetService<IGalaxyEntityMappingService>();
                GameObject gameObject = service.Instantiate("ClassMetaplot", null, interpreterContext);
                // Parented without keeping its world position, so the effect takes this system's
                // transform.
                gameObject.transform.SetParent(base.transform, false);
            }
        }
    }

    private void QuestManagementService_MetaplotFinished(object sender, EventArgs e)
    {
        this.UpdateMetaplotEffect();
    }

    /// <summary>
    /// Reads the tags of the first major empire. If both lost tags are present, LostBack takes
    /// precedence.
    /// </summary>
    private GalaxyStarSystem.MetaplotState FindMetaplotState()
    {
        IGameService service = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
        Game game = service.Game as Game;
        Empire empire = game.EnumerableMajorEmpires.FirstOrDefault<MajorEmpire>();
        Tags tags = ((SimulationObjectWrapper)empire).SimulationObject.Tags;
        bool isLostBack = tags.Contains(metaplotLostBackTag);
        bool isLostNotBack = tags.Contains(metaplotLostNotBackTag);
        bool isMetaplotLost = isLostBack || isLostNotBack;
        if (isMetaplotLost)
        {
            return (!isLostBack) ? GalaxyStarSystem.MetaplotState.LostNotBack : GalaxyStarSystem.MetaplotState.LostBack;
        }
        return GalaxyStarSystem.MetaplotState.Unfinished;
    }

    /// <summary>
    /// Tells each planet flagged as a pirate lair holder whether any colonized system at this node
    /// is a PirateLair.
    /// </summary>
    private void UpdatePirateLairs()
    {
        bool hasPirateLair = false;
        if (this.colonizedStarSystems != null)
        {
            for (int j = 0; j < this.colonizedStarSystems.Length; j++)
            {
                if (this.colonizedStarSystems[j] is PirateLair)
                {
                    hasPirateLair = true;
                    break;
                }
            }
        }
        int planetCount = this.galaxyPlanets.Length;
        for (int i = 0; i < planetCount; i++)
        {
            bool isPirateLairHolder = this.galaxyPlanets[i].Planet.IsPirateLairHolder;
            if (isPirateLairHolder)
            {
                GalaxyPlanet galaxyPlanet = this.galaxyPlanets[i] as GalaxyPlanet;
                galaxyPlanet.UpdatePirateLairs(hasPirateLair);
            }
        }
    }

    /// <summary>
    /// Ignores requests for the alignment that is already current, so repeated focus events do not
    /// restart the planet animations.
    /// </summary>
    public void RequestPlanetsAlignment(GalaxyStarSystem.PlanetsAlignmentType alignmentType, float alignmentDuration)
    {
        if (alignmentType == this.PlanetsAlignmentTypeCurrent)
        {
            return;
        }
        this.SetPlanetsAlignment(alignmentType, alignmentDuration);
    }

    private void SetPlanetsAlignment(GalaxyStarSystem.PlanetsAlignmentType alignmentType, float alignmentDuration)
    {
        // Unaligned falls to the default branch, which stops alignment. The current type is stored
        // only after every planet has been told.
        switch (alignmentType)
        {
        case GalaxyStarSystem.PlanetsAlignmentType.Aligned:
        {
            int planetIndex = 0;
            while (planetIndex < this.Planets.Length)
            {
                this.Planets[planetIndex].StartAlignment(alignmentDuration);
                planetIndex++;
            }
            break;
        }
        case GalaxyStarSystem.PlanetsAlignmentType.Spread:
        {
            int planetIndex = 0;
            while (planetIndex < this.Planets.Length)
            {
                this.Planets[planetIndex].SpreadAlignment(alignmentDuration);
                planetIndex++;
            }
            break;
        }
        default:
        {
            int planetIndex = 0;
            while (planetIndex < this.Planets.Length)
            {
                this.Planets[planetIndex].StopAlignment(alignmentDuration);
                planetIndex++;
            }
            break;
        }
        }
        this.PlanetsAlignmentTypeCurrent = alignmentType;
    }

    /// <summary>
    /// Fetches the curved line service before the first scan-view update, because that update
    /// creates lines through it.
    /// </summary>
    private void IgniteScanView()
    {
        this.curvedLineRendererService = Cyrotor.Unity.Framework.Services.GetService<ICurvedLineRendererService>();
        View.AssertNotNull(this.curvedLineRendererService);
        this.UpdateScanView();
    }

    /// <summary>
    /// Releases every pooled diplomatic line, removes the department event subscription and clears
    /// the home-system content.
    /// </summary>
    private void ReleaseScanView(GalaxyEntity.UnbindType unbindType)
    {
        if (this.curvedLineRendererService != null && this.diplomaticCurvedLineToRenders != null)
        {
            int count = this.diplomaticCurvedLineToRenders.Count;
            int i = 0;
            while (i < count)
            {
                this.curvedLineRendererService.ReleaseLine(this.diplomaticCurvedLineToRenders[i]);
                i++;
            }
            this.diplomaticCurvedLineToRenders = null;
        }
        if (this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered != null)
        {
            this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered.EmpirePositionChanged -= this.EmpirePositionChanged;
            this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered = null;
        }
        this.ClearDiplomaticScanViewForHomeSystemContent();
    }

    private void ClearDiplomaticScanViewForHomeSystemContent()
    {
        if (this.contentForDiplomaticScanViewForHomeSystem != null)
        {
            this.contentForDiplomaticScanViewForHomeSystem.Clear();
        }
        this.contentForDiplomaticScanViewForHomeSystem = null;
    }

    private void UpdateScanView()
    {
        if (this.colonizedStarSystems == null)
        {
            return;
        }
        this.UpdateDiplomaticScanView(this.colonizedStarSystems);
    }

    private void EmpirePositionChanged(object sender, EventArgs args)
    {
        if (this.colonizedStarSystems == null)
        {
            return;
        }
        this.UpdateDiplomaticScanView(this.colonizedStarSystems);
    }

    /// <summary>
    /// Draws one curved line from this star to the viewing empire's position for each colonized
    /// system here that the viewing empire owns and sees, and maintains the home-system content.
    /// The viewing empire is the scan window's watching empire or, if that is null, the active
    /// player's. Without an active player no department is found, so no lines are drawn and every
    /// pooled line is hidden.
    /// </summary>
    private void UpdateDiplomaticScanView(IEnumerable<ColonizedStarSystem> colonizedStarSystems)
    {
        int usedLineCount = 0;
        GalaxyPosition nodeGalaxyPosition = base.Node.GalaxyPosition;
        EntityExploration.State state = EntityExploration.State.Revealed;
        DepartmentOfIntelligence departmentOfIntelligence = null;
        Empire empire = null;
        empire = this.diplomacyScanViewWindow.Target.WatchingEmpire;
        if (this.playerControllerRepository != null && this.playerControllerRepository.ActivePlayerController != null && this.playerControllerRepository.ActivePlayerController.Empire != null)
        {
            empire = ((empire == null) ? (this.playerControllerRepository.ActivePlayerController.Empire as Empire) : empire);
            departmentOfIntelligence = empire.GetAgency<DepartmentOfIntelligence>();
            state = base.Node.Exploration.GetState(empire.Index);
        }
        // Moves the EmpirePositionChanged subscription when the department differs from the
        // registered one, so this instance tracks positions only for the current viewer.
        if (this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered != null && this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered != departmentOfIntelligence)
        {
            this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered.EmpirePositionChanged -= this.EmpirePositionChanged;
            this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered = null;
        }
        if (this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered == null && departmentOfIntelligence != null)
        {
            this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered = departmentOfIntelligence;
            this.departmentOfIntelligenceWhereEmpirePositionChangedIsRegistered.EmpirePositionChanged += this.EmpirePositionChanged;
        }
        if (departmentOfIntelligence != null)
        {
            foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystems)
            {
                Vector3 b = Vector3.zero;
                bool isHomeSystem = false;
                MajorEmpire majorEmpire = colonizedStarSystem.Empire as MajorEmpire;
                // A null empire counts as visible. Otherwise the system must be at least Visible
                // to that empire.
                bool isVisibleToEmpire = empire == null || colonizedStarSystem.Visibility[empire] >= EntityVisibility.Layer.Visible;
                if (majorEmpire != null)
                {
                    EmpirePosition empirePosition = departmentOfIntelligence.GetEmpirePosition(majorEmpire);
                    b = (Vector3)empirePosition.GalaxyPosition;
                    DepartmentOfTheInterior agency = majorEmpire.GetAgency<DepartmentOfTheInterior>();
                    ColonizedStarSystem homeSystem = agency.HomeSystem;
                    if (homeSystem != null)
                    {
                        GalaxyPosition homeSystemGalaxyPosition = homeSystem.GalaxyPosition;
                        // The home-system match compares galaxy X and Y only.
                        isHomeSystem = (homeSystemGalaxyPosition.X == nodeGalaxyPosition.X && homeSystemGalaxyPosition.Y == nodeGalaxyPosition.Y);
                    }
                    // Home-system content is dropped when this system is not that empire's home,
                    // or when the content was built for a different viewing empire.
                    bool mustClearHomeSystemContent = this.contentForDiplomaticScanViewForHomeSystem != null && (!isHomeSystem || this.contentForDiplomaticScanViewForHomeSystem.Empire.Index != empire.Index);
                    if (mustClearHomeSystemContent)
                    {
                        this.contentForDiplomaticScanViewForHomeSystem.Clear();
                        this.contentForDiplomaticScanViewForHomeSystem = null;
                    }
                    // Home-system circles and links are built only when the home system here
                    // belongs to the viewing empire itself.
                    bool isViewerHomeSystem = isHomeSystem && isVisibleToEmpire && majorEmpire.EmpireIndex == empire.EmpireIndex;
                    if (isViewerHomeSystem)
                    {
                        this.UpdateScanViewForHomeSystem(majorEmpire);
                    }
                    if (isVisibleToEmpire && state >= EntityExploration.State.Revealed && majorEmpire == empire)
                    {
                        Vector3 position = base.transform.position;
                        Vector3 vector = b - position;
                        // The control vector is the direction rotated 90 degrees in the XZ plane.
                        // A direction of (10, 0, 0) gives (0, 0, 10), so the start tangent is (0,
                        // 0, 3.3) and the end tangent is (0, 0, 2.5).
                        Vector3 v = new Vector3(-vector.z, vector.y, vector.x);
                        int lowByteMask = 255;
                        int highByteMask = 65280;
                        // Low and high bytes of StatusColorIndex go into red and green. An index
                        // of 300 gives red 44 and green 1.
                        Color32 color = new Color32((byte)(this.StatusColorIndex & lowByteMask), (byte)((this.StatusColorIndex & highByteMask) >> 8), 0, 0);
                        // The pool grows only when every existing line is already used in this
                        // pass.
                        while (usedLineCount >= this.diplomaticCurvedLineToRenders.Count)
                        {
                            CurvedLineToRender createdLine = this.curvedLineRendererService.CreateLine(Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, 0f, Color.white, Color.white, GalaxyStarSystem.CurvedLineRendererMaterialIndex);
                            this.diplomaticCurvedLineToRenders.Add(createdLine);
                        }
                        CurvedLineToRender diplomaticLine = this.diplomaticCurvedLineToRenders[usedLineCount];
                        diplomaticLine.Init(position, v * GalaxyStarSystem.BezierLineStartWeight, b, v * GalaxyStarSystem.BezierLineEndWeight, 1f, color, Color.white, GalaxyStarSystem.CurvedLineRendererMaterialIndex);
                        // For the home system, the line is initialized but not shown. A line that
                        // is already visible stays visible.
                        if (!diplomaticLine.Visible && !isHomeSystem)
                        {
                            this.curvedLineRendererService.ShowLine(diplomaticLine);
                        }
                        usedLineCount++;
                    }
                }
            }
        }
        // Pooled lines not used in this pass are hidden and kept for later passes.
        for (int j = usedLineCount; j < this.diplomaticCurvedLineToRenders.Count; j++)
        {
            if (this.diplomaticCurvedLineToRenders[j].Visible)
            {
                this.curvedLineRendererService.HideLine(this.diplomaticCurvedLineToRenders[j]);
            }
        }
    }

    /// <summary>
    /// Creates the content on first need, where the constructor runs its own Update, or refreshes
    /// the existing content.
    /// </summary>
    private void UpdateScanViewForHomeSystem(Empire empire)
    {
        if (this.contentForDiplomaticScanViewForHomeSystem == null)
        {
            this.contentForDiplomaticScanViewForHomeSystem = new GalaxyStarSystem.ContentForDiplomaticScanViewForHomeSystem(empire, this);
        }
        else
        {
            this.contentForDiplomaticScanViewForHomeSystem.Update();
        }
    }

    protected override Color32 GetStatusColor()
    {
        Color32 statusColor = base.GetStatusColor();
        bool isExposedToPlayer = base.Node.Visibility[Gui.PlayerEmpire] >= EntityVisibility.Layer.Exposed;
        // Blue is 0 when the node is at least Exposed to the player and is guarded, and 255
        // otherwise.
        statusColor.b = ((!isExposedToPlayer || !base.Node.IsGuarded) ? byte.MaxValue : (byte)0);
        return statusColor;
    }

    protected override void IgniteFeedbacks()
    {
        base.IgniteFeedbacks();
    }

    protected override void ReleaseFeedbacks()
    {
        // Frees any registered feedback color slots before the base release runs.
        if (this.manPowerAndGuardFeedbackFirstSlotIndex != -1)
        {
            this.colorEvolutionService.FreeColorSlot(this.manPowerAndGuardFeedbackFirstSlotIndex);
        }
        if (this.siegeFeedbackFirstSlotIndex != -1)
        {
            this.colorEvolutionService.FreeColorSlot(this.siegeFeedbackFirstSlotIndex);
        }
        if (this.ownershipFeedbackFirstSlotIndex != -1)
        {
            this.colorEvolutionService.FreeColorSlot(this.ownershipFeedbackFirstSlotIndex);
        }
        base.ReleaseFeedbacks();
    }

    /// <summary>
    /// Scans the colonized systems Visible to the player, but only when the node is Exposed. It
    /// records the last system under siege, the last one guarded or blockaded, the last with low
    /// manpower and the last partially owned by the active player. Any match, or a guarded node,
    /// registers missing color slots and packs their indices into feedback colors. Siege, manpower
    /// and ownership objects are then created or removed, and the guard renderers are switched for
    /// citadel guards.
    /// </summary>
    protected override void UpdateFeedbacks()
    {
        base.UpdateFeedbacks();
        if (this.colonizedStarSystems == null)
        {
            return;
        }
        ColonizedStarSystem siegedSystem = null;
        ColonizedStarSystem guardedOrBlockadedSystem = null;
        ColonizedStarSystem lowManPowerSystem = null;
        ColonizedStarSystem partiallyOwnedSystem = null;
        Color32 manPowerFeedbackColor = Color.white;
        Color32 siegeFeedbackColor = Color.white;
        Color32 ownershipFeedbackColor = Color.white;
        bool slotRegistered = false;
        Empire playerEmpire = Gui.PlayerEmpire;
        // When the node is not exposed, every candidate stays null and every color stays white, so
        // each feedback object below is removed.
        bool isExposedToPlayer = base.Node.Visibility[playerEmpire] >= EntityVisibility.Layer.Exposed;
        if (isExposedToPlayer)
        {
            for (int i = 0; i < this.colonizedStarSystems.Length; i++)
            {
                ColonizedStarSystem candidateSystem = this.colonizedStarSystems[i];
                if (candidateSystem.Visibility[playerEmpire] >= EntityVisibility.Layer.Visible)
                {
                    if (candidateSystem.IsUnderSiege)
                    {
                        siegedSystem = candidateSystem;
                    }
                    if (candidateSystem.IsBeingGuarded || candidateSystem.IsBeingBlockaded)
                    {
                        guardedOrBlockadedSystem = candidateSystem;
                    }
                    Game.AssertNotNull(this.playerControllerRepository);
                    bool isActivePlayerSystem = this.playerControllerRepository.ActivePlayerController.Empire.Index == candidateSystem.Empire.Index;
                    if (isActivePlayerSystem && candidateSystem.HasPartialOwnership())
                    {
                        partiallyOwnedSystem = candidateSystem;
                        lowManPowerSystem = null;
                    }
                    // Once a partially owned system of the active player is found, manpower checks
                    // stop for every later entry. Earlier manpower matches were already discarded
                    // when partiallyOwnedSystem was set.
                    if (partiallyOwnedSystem == null)
                    {
                        float manPowerRatio;
                        float nextTurnManPowerRatio;
                        this.ExtractManPowerProportion(candidateSystem, out manPowerRatio, out nextTurnManPowerRatio);
                        // A ratio below 1 now or next turn marks the system. For example, a stock
                        // of 30 out of 60 gives 0.5.
                        if (manPowerRatio < 1f || nextTurnManPowerRatio < 1f)
                        {
                            lowManPowerSystem = candidateSystem;
                        }
                    }
                }
            }
            // Slots are also registered when the node is guarded but no system matched.
            if (siegedSystem != null || guardedOrBlockadedSystem != null || lowManPowerSystem != null || partiallyOwnedSystem != null || base.Node.IsGuarded)
            {
                if (this.manPowerAndGuardFeedbackFirstSlotIndex == -1)
                {
                    slotRegistered = true;
                    this.manPowerAndGuardFeedbackFirstSlotIndex = this.colorEvolutionService.RegisterColorSlot(GalaxyStarSystem.DefaultGuardAndManPowerFeedbackColor);
                }
                if (this.siegeFeedbackFirstSlotIndex == -1)
                {
                    slotRegistered = true;
                    this.siegeFeedbackFirstSlotIndex = this.colorEvolutionService.RegisterColorSlot(GalaxyStarSystem.DefaultSiegeFeedbackColor);
                }
                if (this.ownershipFeedbackFirstSlotIndex == -1)
                {
                    slotRegistered = true;
                    this.ownershipFeedbackFirstSlotIndex = this.colorEvolutionService.RegisterColorSlot(GalaxyStarSystem.DefaultGuardAndManPowerFeedbackColor);
                }
                int lowByteMask = 255;
                int highByteMask = lowByteMask << 8;
                // Each color packs the feedback slot index into red and green and the status color
                // index into blue and alpha, low byte first.
                manPowerFeedbackColor = new Color32((byte)(this.manPowerAndGuardFeedbackFirstSlotIndex & lowByteMask), (byte)((this.manPowerAndGuardFeedbackFirstSlotIndex & highByteMask) >> 8), (byte)(this.StatusColorIndex & lowByteMask), (byte)((this.StatusColorIndex & highByteMask) >> 8));
                siegeFeedbackColor = new Color32((byte)(this.siegeFeedbackFirstSlotIndex & lowByteMask), (byte)((this.siegeFeedbackFirstSlotIndex & highByteMask) >> 8), (byte)(this.StatusColorIndex & lowByteMask), (byte)((this.StatusColorIndex & highByteMask) >> 8));
                ownershipFeedbackColor = new Color32((byte)(this.ownershipFeedbackFirstSlotIndex & lowByteMask), (byte)((this.ownershipFeedbackFirstSlotIndex & highByteMask) >> 8), (byte)(this.StatusColorIndex & lowByteMask), (byte)((this.StatusColorIndex & highByteMask) >> 8));
            }
        }
        // On the pass that registers a slot, the slot keeps its default color, and UpdateSlotColor
        // takes over from the next pass.
        if (!slotRegistered)
        {
            this.UpdateSlotColor(siegedSystem, guardedOrBlockadedSystem, lowManPowerSystem, partiallyOwnedSystem);
        }
        if (siegedSystem != null)
        {
            if (this.siegeFeedback == null)
            {
                this.CreateFeedbackObjectIFN(this.SiegeFeedbackPrefab, siegeFeedbackColor, ref this.siegeFeedback);
            }
        }
        else if (this.siegeFeedback != null)
        {
            // Siege feedback is destroyed after the base class fade-off delay, unlike the manpower
            // and ownership objects, which are destroyed at once.
            UnityEngine.Object.Destroy(this.siegeFeedback, GalaxyNode.DefaultWaitingTimeForFadeOffAnimation);
            this.siegeFeedback = null;
        }
        // Manpower feedback covers both low manpower and siege, and is created only when its
        // prefab is assigned.
        if (isExposedToPlayer && (lowManPowerSystem != null || siegedSystem != null))
        {
            if (this.ManPowerFeedbackPrefab != null)
            {
                this.CreateFeedbackObjectIFN(this.ManPowerFeedbackPrefab, manPowerFeedbackColor, ref this.manPowerFeedback);
                this.UpdateStatusColor();
            }
        }
        else if (this.manPowerFeedback != null)
        {
            UnityEngine.Object.DestroyImmediate(this.manPowerFeedback);
            this.manPowerFeedback = null;
        }
        if (isExposedToPlayer && partiallyOwnedSystem != null)
        {
            if (this.ColonizationFeedbackPrefab != null)
            {
                this.CreateFeedbackObjectIFN(this.ColonizationFeedbackPrefab, ownershipFeedbackColor, ref this.ownershipFeedback);
            }
        }
        else if (this.ownershipFeedback != null)
        {
            UnityEngine.Object.DestroyImmediate(this.ownershipFeedback);
            this.ownershipFeedback = null;
        }
        if (this.guardFeedback != null)
        {
            View.AssertNotNull(this.guardFeedbackRenderer);
            if (this.citadelGuardFeedbackRenderer == null)
            {
                // The citadel renderer is cached from the first child of the guard feedback object
                // on first use.
                this.citadelGuardFeedbackRenderer = this.guardFeedback.transform.GetChild(0).GetComponent<CircleRenderer>();
            }
            if (this.StarSystemNode.IsGuardedByCitadel)
            {
                this.guardFeedbackRenderer.enabled = false;
                this.citadelGuardFeedbackRenderer.enabled = true;
            }
            else
            {
                this.guardFeedbackRenderer.enabled = true;
                this.citadelGuardFeedbackRenderer.enabled = false;
            }
        }
        else
        {
            this.citadelGuardFeedbackRenderer = null;
        }
    }

    /// <summary>
    /// With nothing to show, fades each registered slot back to its default color. Otherwise it
    /// picks one source system in the priority siege, then guard or blockade, then low manpower,
    /// then partial ownership. It writes the manpower ratios, the ownership ratio and the owner's
    /// hue and saturation into the slots.
    /// </summary>
    private void UpdateSlotColor(ColonizedStarSystem colonizedStarSystemUnderSiege, ColonizedStarSystem colonizedStarSystemUnderGuardOrBlockade, ColonizedStarSystem colonizedStarSystemWithNotFullManPower, ColonizedStarSystem colonizedStarSystemPartialOwnership)
    {
        if (colonizedStarSystemUnderSiege == null && colonizedStarSystemUnderGuardOrBlockade == null && colonizedStarSystemWithNotFullManPower == null && colonizedStarSystemPartialOwnership == null && !base.Node.IsGuarded)
        {
            if (this.manPowerAndGuardFeedbackFirstSlotIndex != -1)
            {
                this.colorEvolutionService.ChangeColorSlot(this.manPowerAndGuardFeedbackFirstSlotIndex, GalaxyStarSystem.DefaultGuardAndManPowerFeedbackColor, this.GuardAnimationSpeed);
            }
            if (this.siegeFeedbackFirstSlotIndex != -1)
            {
                this.colorEvolutionService.ChangeColorSlot(this.siegeFeedbackFirstSlotIndex, GalaxyStarSystem.DefaultSiegeFeedbackColor, this.SiegeAnimationSpeed);
            }
            if (this.ownershipFeedbackFirstSlotIndex != -1)
            {
                this.colorEvolutionService.ChangeColorSlot(this.ownershipFeedbackFirstSlotIndex, GalaxyStarSystem.DefaultOwnershipFeedbackColor, this.SiegeAnimationSpeed);
            }
        }
        else if (this.siegeFeedbackFirstSlotIndex != -1 || this.manPowerAndGuardFeedbackFirstSlotIndex != -1 || this.ownershipFeedbackFirstSlotIndex != -1)
        {
            ColonizedStarSystem feedbackSourceSystem = colonizedStarSystemUnderSiege;
            if (feedbackSourceSystem == null)
            {
                feedbackSourceSystem = colonizedStarSystemUnderGuardOrBlockade;
            }
            if (feedbackSourceSystem == null)
            {
                feedbackSourceSystem = colonizedStarSystemWithNotFullManPower;
            }
            if (feedbackSourceSystem == null)
            {
                feedbackSourceSystem = colonizedStarSystemPartialOwnership;
            }
            float manPowerRatio = 1f;
            float nextTurnManPowerRatio = 1f;
            float ownershipRatio = 1f;
            Vector3 vector = new Vector3(1f, 1f, 1f);
            if (feedbackSourceSystem != null)
            {
                // Manpower ratios come from the low-manpower system when there is one, even if a
                // siege chose a different source system.
                ColonizedStarSystem manPowerSourceSystem = (colonizedStarSystemWithNotFullManPower != null) ? colonizedStarSystemWithNotFullManPower : feedbackSourceSystem;
                this.ExtractManPowerProportion(manPowerSourceSystem, out manPowerRatio, out nextTurnManPowerRatio);
                ownershipRatio = feedbackSourceSystem.GetOwnership();
                vector = this.Rgb2Hsv(feedbackSourceSystem.Empire.Color);
            }
            // Each slot change is skipped while the color service does not report Loaded.
            if (this.manPowerAndGuardFeedbackFirstSlotIndex != -1 && this.colorEvolutionService.Loaded)
            {
                this.colorEvolutionService.ChangeColorSlot(this.manPowerAndGuardFeedbackFirstSlotIndex, new UnityEngine.Color(manPowerRatio, nextTurnManPowerRatio, vector.x, vector.y), this.GuardAnimationSpeed);
            }
            if (this.siegeFeedbackFirstSlotIndex != -1 && this.colorEvolutionService.Loaded)
            {
                // The blue channel of the siege slot is 1 only while a system is under siege.
                this.colorEvolutionService.ChangeColorSlot(this.siegeFeedbackFirstSlotIndex, new UnityEngine.Color(manPowerRatio, nextTurnManPowerRatio, (float)((colonizedStarSystemUnderSiege == null) ? 0 : 1), 0f), this.SiegeAnimationSpeed);
            }
            if (this.ownershipFeedbackFirstSlotIndex != -1 && this.colorEvolutionService.Loaded)
            {
                this.colorEvolutionService.ChangeColorSlot(this.ownershipFeedbackFirstSlotIndex, new UnityEngine.Color(ownershipRatio, ownershipRatio, vector.x, vector.y), this.GuardAnimationSpeed);
            }
        }
    }

    /// <summary>
    /// Converts RGB to hue, saturation and value in 0..1 without branches, using Lerp with a factor
    /// of 0 or 1 to choose component orders. The epsilon avoids a division by zero for grays. For
    /// pure green (0, 1, 0), c.b &lt; c.g gives b = (1, 0, 0, -1/3), and b.x &lt; c.r fails, so b2
    /// = (1, 0, -1/3, 0). The chroma is 1, which gives (1/3, 1, 1).
    /// </summary>
    private Vector3 Rgb2Hsv(UnityEngine.Color c)
    {
        Vector4 a = new Vector4(0f, -0.33333334f, 0.6666667f, -1f);
        Vector4 b = Vector4.Lerp(new Vector4(c.b, c.g, a.w, a.z), new Vector4(c.g, c.b, a.x, a.y), (float)((c.b < c.g) ? 1 : 0));
        Vector4 b2 = Vector4.Lerp(new Vector4(b.x, b.y, b.w, c.r), new Vector4(c.r, b.y, b.z, b.x), (float)((b.x < c.r) ? 1 : 0));
        float chroma = b2.x - Math.Min(b2.w, b2.y);
        float epsilon = 1E-10f;
        return new Vector3(Math.Abs(b2.z + (b2.w - b2.y) / (6f * chroma + epsilon)), chroma / (b2.x + epsilon), b2.x);
    }

    /// <summary>
    /// Computes the ratio of stock to maximum now, and after adding net manpower minus loss clamped
    /// to 0..max. For stock 30, max 60, net 10 and loss 25: now 0.5, next-turn stock 15, next ratio
    /// 0.25. A maximum of 0 gives 0 for both ratios, so nothing divides by zero.
    /// </summary>
    private void ExtractManPowerProportion(ColonizedStarSystem colonizedStarSystem, out float manPowerProportion, out float nextTurnManPowerProportion)
    {
        float manPowerStock = colonizedStarSystem.SimulationObject.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerStock);
        float maximumManPower = colonizedStarSystem.SimulationObject.GetPropertyValue(SimulationProperties.StarSystem.MaximumSystemManpower);
        manPowerProportion = ((maximumManPower > 0f) ? (manPowerStock / maximumManPower) : 0f);
        float manPowerLoss = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.SystemManpowerLoss);
        float netManPower = colonizedStarSystem.GetPropertyValue(SimulationProperties.StarSystem.NetSystemManpower);
        float netManPowerChange = netManPower - manPowerLoss;
        float nextTurnManPowerStock = Math.Max(0f, Math.Min(maximumManPower, manPowerStock + netManPowerChange));
        nextTurnManPowerProportion = ((nextTurnManPowerStock > 0f) ? (nextTurnManPowerStock / maximumManPower) : 0f);
    }

    /// <summary>
    /// Waits for base.Ignite, then requires the node to be a StarSystemNode and throws otherwise.
    /// It subscribes to node, treasury and scan-window events, finds renderers and registers the
    /// orbit color slot. It then builds state in order: orbits (which fetch the planets), colonized
    /// systems, inspected system, visuals, ranges, probe bay, scan view and metaplot.
    /// </summary>
    public override IEnumerator Ignite(IGameEntity gameEntity)
    {
        yield return base.Ignite(gameEntity);
        if (this.StarSystemNode == null)
        {
            throw new InvalidOperationException("The game entity is not a StarSystemNode.");
        }
        this.PlanetsAlignmentTypeCurrent = GalaxyStarSystem.PlanetsAlignmentType.Unaligned;
        this.colonizedStarSystemRepository = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<IColonizedStarSystemRepositoryService>();
        Game.Assert(this.colonizedStarSystemRepository != null && this.colonizedStarSystemRepository.IsAlive);
        this.diplomacyScanViewWindow = ((IGuiService)Gui.GuiService).GetWindow<DiplomacyScanViewWindow>(true);
        Game.Assert(this.diplomacyScanViewWindow != null && this.diplomacyScanViewWindow.IsAlive);
        this.diplomacyScanViewWindow.Target.WatchingEmpireChange += this.DiplomacyScanViewWindow_WatchingEmpireChange;
        // FIDSI state is reset here, and Update loads it lazily once the renderer service exists.
        this.fidsiRendererSlot = -1;
        this.fidsiLoaded = false;
        this.StarSystemNode.OnColonizationChanged += this.StarSystemNode_OnColonizationChanged;
        this.StarSystemNode.DefinitionApplied += this.StarSystemNode_DefinitionApplied;
        this.StarSystemNode.PlanetsChanged += this.StarSystemNode_PlanetsChanged;
        this.StarSystemNode.OnPlanetsVisibilityChanged += this.StarSystemNode_OnPlanetsVisibilityChanged;
        this.StarSystemNode.OnStarObliterated += this.StarSystemNode_OnStarObliterated;
        this.StarSystemNode.OnSystemDisplacedOut += this.StarSystemNode_OnSystemDisplacedOut;
        this.StarSystemNode.OnSystemDisplacedIn += this.StarSystemNode_OnSystemDisplacedIn;
        this.sunRenderer = this.FetchSunRenderer();
        Game game = Game.GetGame();
        View.AssertNotNull(game);
        this.departmentsOfTheTreasury = new DepartmentOfTheTreasury[game.Empires.Length];
        for (int i = 0; i < game.Empires.Length; i++)
        {
            Empire empire = game.Empires[i];
            DepartmentOfTheTreasury agency = empire.GetAgency<DepartmentOfTheTreasury>();
            this.departmentsOfTheTreasury[i] = agency;
            // Empires without a treasury keep a null entry, which Release skips.
            if (agency != null)
            {
                agency.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
                agency.ResourceCollectionPassEnded += this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }
        }
        if (this.sunRenderer)
        {
            // The sun should start hidden. If it does not, a warning is logged and the sun is
            // forced through a planetoid update and hidden first, so the following Hidden = false
            // always goes from hidden to shown.
            if (!this.sunRenderer.Hidden)
            {
                Diagnostics.LogWarning("In component of type GalaxyStarSystem in object {0}, the sunRenderer should be hidden at start.", base.gameObject.name);
                this.sunRenderer.ForceUpdatePlanetoid();
                this.sunRenderer.Hidden = true;
            }
            this.sunRenderer.Hidden = false;
        }
        DiskRenderer[] componentsInChildren = base.transform.GetComponentsInChildren<DiskRenderer>();
        for (int j = 0; j < componentsInChildren.Length; j++)
        {
            // Disk renderers are told apart by ManagerIndex: 0 for vision, 1 for influence and 3
            // for the metaplot disk, which starts hidden. With duplicates, the last one found
            // wins.
            if (componentsInChildren[j].ManagerIndex == 0)
            {
                this.visionRangeDiskRenderer = componentsInChildren[j];
            }
            if (componentsInChildren[j].ManagerIndex == 1)
            {
                this.influenceRangeDiskRenderer = componentsInChildren[j];
            }
            if (componentsInChildren[j].ManagerIndex == 3)
            {
                this.metaplotFakeInfluenceRangeDiskRenderer = componentsInChildren[j];
                this.metaplotFakeInfluenceRangeDiskRenderer.Hidden = true;
            }
        }
        View.Assert(this.influenceRangeDiskRenderer != null);
        View.Assert(this.metaplotFakeInfluenceRangeDiskRenderer != null);
        View.Assert(this.visionRangeDiskRenderer != null);
        View.Assert(this.orbitColorIndex == -1);
        // The orbit slot starts as white with an alpha of 0.
        this.orbitColorIndex = this.colorEvolutionService.RegisterColorSlot(new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, 0));
        this.GenerateOrbitDistances();
        this.UpdateColonizedStarSystems();
        this.UpdateInspectedColonizedStarSystem();
        this.UpdateVisualAccordingToExploration();
        this.UpdateVisionRange();
        this.UpdateInfluenceRange();
        if (this.ProbeBay == null)
        {
            this.ProbeBay = base.gameObject.AddComponent<GalaxyProbeBay>();
            this.ProbeBay.Ignite();
        }
        this.IgniteScanView();
        this.IgniteMetaplot();
        yield break;
    }

    /// <summary>
    /// Fetches the planets if needed and spaces them evenly, dividing the range into node planet
    /// count plus one gaps. Bounds of 1 and 5 with three planets give a spacing of 1 and orbits 2,
    /// 3 and 4. The innermost and outermost orbits are stored on the node (1 and 3 when there are
    /// no planets), and the sphere collider radius becomes three quarters of the outermost orbit.
    /// </summary>
    public void GenerateOrbitDistances()
    {
        if (this.galaxyPlanets == null)
        {
            this.FetchPlanets();
        }
        // The spacing counts the node's planets, which can exceed the number found by
        // FetchPlanets. Fewer fetched planets leave extra room past the last orbit.
        float orbitSpacing = (this.maxOrbitDistance - this.minOrbitDistance) / (float)(this.StarSystemNode.Planets.Count + 1);
        for (int i = 0; i < this.galaxyPlanets.Length; i++)
        {
            this.galaxyPlanets[i].OrbitDistance = this.minOrbitDistance + orbitSpacing * (float)(i + 1);
            // InitialOrbitDistance records the generated value before RefreshOrbit applies it.
            this.galaxyPlanets[i].InitialOrbitDistance = this.galaxyPlanets[i].OrbitDistance;
            this.galaxyPlanets[i].RefreshOrbit();
        }
        if (this.galaxyPlanets.Length > 0)
        {
            this.StarSystemNode.LowerOrbitDistance = this.galaxyPlanets[0].OrbitDistance;
            this.StarSystemNode.WiderOrbitDistance = this.galaxyPlanets[this.galaxyPlanets.Length - 1].OrbitDistance;
        }
        else
        {
            this.StarSystemNode.LowerOrbitDistance = 1f;
            this.StarSystemNode.WiderOrbitDistance = 3f;
        }
        SphereCollider component = base.GetComponent<SphereCollider>();
        if (component != null)
        {
            component.radius = this.StarSystemNode.WiderOrbitDistance * 0.75f;
        }
    }

    /// <summary>
    /// Frees the orbit and FIDSI slots and runs the base release. It then removes every
    /// subscription made in Ignite and UpdateColonizedStarSystems and releases the disks, probe
    /// bay, cursor target and galaxy life.
    /// </summary>
    public override void Release(GalaxyEntity.UnbindType unbindType)
    {
        if (this.colorEvolutionService != null)
        {
            this.colorEvolutionService.FreeColorSlot(this.orbitColorIndex);
            this.orbitColorIndex = -1;
        }
        if (this.fidsiRendererService != null && this.fidsiRendererSlot != -1)
        {
            this.fidsiRendererService.UnregisterFIDSISlot(this.fidsiRendererSlot);
            this.fidsiRendererSlot = -1;
        }
        this.fidsiRendererService = null;
        base.Release(unbindType);
        this.ReleaseMetaplot();
        this.ReleaseScanView(unbindType);
        if (this.diplomacyScanViewWindow != null && this.diplomacyScanViewWindow.Target != null)
        {
            this.diplomacyScanViewWindow.Target.WatchingEmpireChange -= this.DiplomacyScanViewWindow_WatchingEmpireChange;
        }
        if (this.departmentsOfTheTreasury != null)
        {
            for (int i = 0; i < this.departmentsOfTheTreasury.Length; i++)
            {
                DepartmentOfTheTreasury departmentOfTheTreasury = this.departmentsOfTheTreasury[i];
                if (departmentOfTheTreasury != null)
                {
                    departmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
                    departmentOfTheTreasury.ResourceCollectionPassEnded -= this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
                }
            }
            this.departmentsOfTheTreasury = null;
        }
        this.colonizedStarSystemRepository = null;
        if (this.StarSystemNode != null)
        {
            this.StarSystemNode.OnColonizationChanged -= this.StarSystemNode_OnColonizationChanged;
            this.StarSystemNode.DefinitionApplied -= this.StarSystemNode_DefinitionApplied;
            this.StarSystemNode.PlanetsChanged -= this.StarSystemNode_PlanetsChanged;
            this.StarSystemNode.OnPlanetsVisibilityChanged -= this.StarSystemNode_OnPlanetsVisibilityChanged;
            this.StarSystemNode.OnStarObliterated -= this.StarSystemNode_OnStarObliterated;
            this.StarSystemNode.OnSystemDisplacedOut -= this.StarSystemNode_OnSystemDisplacedOut;
            this.StarSystemNode.OnSystemDisplacedIn -= this.StarSystemNode_OnSystemDisplacedIn;
        }
        this.UnbindColonizedStarSystems();
        if (this.ProbeBay != null)
        {
            this.ProbeBay.Release();
        }
        if (this.visionRangeDiskRenderer != null)
        {
            this.visionRangeDiskRenderer.Release();
            this.visionRangeDiskRenderer = null;
        }
        if (this.influenceRangeDiskRenderer != null)
        {
            this.influenceRangeDiskRenderer.Release();
            this.influenceRangeDiskRenderer = null;
        }
        if (this.metaplotFakeInfluenceRangeDiskRenderer != null)
        {
            this.metaplotFakeInfluenceRangeDiskRenderer.Release();
            this.metaplotFakeInfluenceRangeDiskRenderer = null;
        }
        CursorTarget component = base.GetComponent<CursorTarget>();
        if (component != null)
        {
            component.Release();
        }
        this.UnloadGalaxyLifeShipsAndAnchor();
        this.sunRenderer = null;
        this.ProbeBay = null;
        // An empty array, not null, so later loops over galaxyPlanets still run.
        // GenerateOrbitDistances does not fetch again until RefreshPlanets sets the field to null.
        this.galaxyPlanets = new AbstractGalaxyPlanet[0];
    }

    public int CompareTo(object obj)
    {
        // The argument must be a GalaxyStarSystem, or the cast throws.
        return this.CompareTo((GalaxyStarSystem)obj);
    }

    public int CompareTo(GalaxyStarSystem other)
    {
        // Systems without a node sort after those with one. Two systems without a node compare
        // equal, and all others are ordered by node GUID.
        if (this.StarSystemNode == null && other.StarSystemNode == null)
        {
            return 0;
        }
        if (this.StarSystemNode == null)
        {
            return 1;
        }
        if (other.StarSystemNode == null)
        {
            return -1;
        }
        return this.StarSystemNode.GUID.CompareTo(other.StarSystemNode.GUID);
    }

    public override void OnFocusStart()
    {
        base.OnFocusStart();
        // Focus spreads the planets over half a second, and losing focus returns them to Unaligned
        // over the same time.
        this.RequestPlanetsAlignment(GalaxyStarSystem.PlanetsAlignmentType.Spread, 0.5f);
    }

    public override void OnFocusEnd()
    {
        base.OnFocusEnd();
        this.RequestPlanetsAlignment(GalaxyStarSystem.PlanetsAlignmentType.Unaligned, 0.5f);
    }

    public void NotifyShowOtherPlayerColoniesFirstChanged()
    {
        // Inactive objects skip the update. The FIDSI data is refreshed only when the inspected
        // system actually changed.
        if (base.gameObject.activeInHierarchy)
        {
            ColonizedStarSystem colonizedStarSystem = this.inspectedColonizedStarSystem;
            this.UpdateInspectedColonizedStarSystem();
            if (this.inspectedColonizedStarSystem != colonizedStarSystem)
            {
                this.UpdateFIDSI();
            }
        }
    }

    protected override void UpdateVisualAccordingToExploration()
    {
        // Each visual refresh runs the base update, then checks again the body prefab and galaxy
        // life, the wonder feedback, the shield, and the honor and ghost effects.
        base.UpdateVisualAccordingToExploration();
        this.CreateOrRegenerateStarSystemIFN();
        this.UpdateVictoryWonderFeedback();
        this.UpdateObliteratorShield();
        this.UpdateHonorFXState();
        this.UpdateGhostFX();
    }

    protected override void OnCullingVisibilityChange(bool visibilityNow)
    {
        base.OnCullingVisibilityChange(visibilityNow);
        // Pushes culling visibility to every planet, hides the sun while culled, and loads or
        // unloads galaxy life to match.
        int planetCount = (this.galaxyPlanets != null) ? this.galaxyPlanets.Length : 0;
        for (int i = 0; i < planetCount; i++)
        {
            AbstractGalaxyPlanet abstractGalaxyPlanet = this.galaxyPlanets[i];
            abstractGalaxyPlanet.SetStarSystemCullingVisibility(visibilityNow);
        }
        if (this.sunRenderer != null)
        {
            this.sunRenderer.Hidden = !visibilityNow;
        }
        this.OnCullingVisibilityChangeGalaxyLife(visibilityNow);
    }

    protected override void OnPreRenderHook(UnityEngine.Camera camera)
    {
        base.OnPreRenderHook(camera);
        // Vision and influence disks are redrawn here, in the pre-render hook requested by the
        // treasury and refresh handlers.
        this.UpdateVisionRange();
        this.UpdateInfluenceRange();
    }

    protected override void PlayerControllerRepository_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
    {
        base.PlayerControllerRepository_ActivePlayerControllerChange(sender, e);
        // A new active player changes what is visible and owned, so every dependent state is
        // recomputed. A null controller is ignored.
        if (e.ActivePlayerController != null)
        {
            this.UpdateInspectedColonizedStarSystem();
            this.UpdateColonizedStarSystems();
            this.UpdateVisualAccordingToExploration();
            this.UpdateVisionRange();
            this.UpdateInfluenceRange();
            this.UpdateScanView();
            this.UpdateFeedbacks();
        }
    }

    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
    {
        if (this.colonizedStarSystems == null)
        {
            return;
        }
        // Only SystemInfluence changes at one of this node's systems, matched by simulation object
        // name against the event location, request a redraw. The loop stops at the first match.
        if (e.ResourceDefinition.Name != DepartmentOfTheTreasury.Resources.SystemInfluence)
        {
            return;
        }
        int systemIndex = 0;
        while (systemIndex < this.colonizedStarSystems.Length)
        {
            ColonizedStarSystem colonizedStarSystem = this.colonizedStarSystems[systemIndex];
            if (colonizedStarSystem.SimulationObject.Name == e.Location.Name)
            {
                base.RegisterForPreRenderHook();
                break;
            }
            systemIndex++;
        }
    }

    private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
    {
        base.RegisterForPreRenderHook();
    }

    private void DiplomacyScanViewWindow_WatchingEmpireChange(object sender, EventArgs e)
    {
        this.UpdateScanView();
    }

    /// <summary>
    /// Chooses the inspected system among non-lost systems at least Visible to the active empire.
    /// By default, the player's own system wins (the last one seen) and any other system is the
    /// fallback (the first one seen). With showOtherPlayerColoniesFirst, another empire's Colony
    /// wins (the last one seen) and the player's own system becomes the fallback.
    /// </summary>
    private void UpdateInspectedColonizedStarSystem()
    {
        this.inspectedColonizedStarSystem = null;
        this.activeColonizedStarSystem = null;
        if (this.colonizedStarSystems == null)
        {
            return;
        }
        View.AssertNotNull(this.playerControllerRepository);
        View.AssertNotNull(this.playerControllerRepository.ActivePlayerController);
        Empire empire = this.playerControllerRepository.ActivePlayerController.Empire as Empire;
        ColonizedStarSystem fallbackSystem = null;
        for (int i = 0; i < this.colonizedStarSystems.Length; i++)
        {
            ColonizedStarSystem inspectCandidate = this.colonizedStarSystems[i];
            if (inspectCandidate.State != StarSystemState.Lost && inspectCandidate.Visibility[empire] >= EntityVisibility.Layer.Visible)
            {
                if (inspectCandidate.Empire == empire)
                {
                    if (this.showOtherPlayerColoniesFirst)
                    {
                        fallbackSystem = inspectCandidate;
                    }
                    else
                    {
                        this.inspectedColonizedStarSystem = inspectCandidate;
                    }
                }
                else if (this.showOtherPlayerColoniesFirst && inspectCandidate.State == StarSystemState.Colony)
                {
                    this.inspectedColonizedStarSystem = inspectCandidate;
                }
                else if (fallbackSystem == null)
                {
                    fallbackSystem = inspectCandidate;
                }
            }
        }
        if (this.inspectedColonizedStarSystem == null && fallbackSystem != null)
        {
            this.inspectedColonizedStarSystem = fallbackSystem;
        }
        // The active system is the last non-lost system, and the loop stops early at the inspected
        // one. Active therefore equals inspected whenever one was chosen.
        for (int j = 0; j < this.colonizedStarSystems.Length; j++)
        {
            ColonizedStarSystem activeCandidate = this.colonizedStarSystems[j];
            if (activeCandidate.State != StarSystemState.Lost)
            {
                this.activeColonizedStarSystem = activeCandidate;
                if (this.inspectedColonizedStarSystem == activeCandidate)
                {
                    break;
                }
            }
        }
        // Galaxy life depends on the colonized systems and their population, so it is refreshed
        // here.
        this.UpdateGalaxyLifeAnchorAndShips();
    }

    private void UnbindColonizedStarSystems()
    {
        // Removes every handler that UpdateColonizedStarSystems added, clears each entry and sets
        // the array to null.
        if (this.colonizedStarSystems == null)
        {
            return;
        }
        for (int i = 0; i < this.colonizedStarSystems.Length; i++)
        {
            ColonizedStarSystem colonizedStarSystem = this.colonizedStarSystems[i];
            colonizedStarSystem.Refreshed -= this.ColonizedStarSystem_Refreshed;
            colonizedStarSystem.OnStarSystemStateChanged -= this.ColonizedStarSystem_OnStarSystemStateChanged;
            colonizedStarSystem.OnSiegeStateChanged -= this.ColonizedStarSystem_OnSiegeStateChanged;
            colonizedStarSystem.OnObliteratorShieldStateChanged -= this.ColonizedStarSystem_OnObliteratorShieldStateChanged;
            colonizedStarSystem.OnHonorEffectsChanged -= this.ColonizedStarSystem_OnHonorEffectsChanged;
            colonizedStarSystem.OnVisibilityLayerChanged -= this.ColonizedStarSystem_OnVisibilityLayerChanged;
            this.colonizedStarSystems[i] = null;
        }
        this.colonizedStarSystems = null;
    }

    /// <summary>
    /// Rebuilds the array from the systems at this node's position and subscribes handlers on each
    /// one. The first exploited system's mothership garrison is docked, and with none, any
    /// mothership is detached.
    /// </summary>
    private void UpdateColonizedStarSystems()
    {
        this.UnbindColonizedStarSystems();
        View.Assert(this.colonizedStarSystems == null);
        // A null sequence leaves colonizedStarSystems null, unlike an empty one, which gives an
        // empty array.
        IEnumerable<ColonizedStarSystem> values = this.colonizedStarSystemRepository.Target.GetValues(base.Node.NodePosition);
        bool hasDockedMothership = false;
        if (values != null)
        {
            int systemCount = values.Count<ColonizedStarSystem>();
            this.colonizedStarSystems = new ColonizedStarSystem[systemCount];
            if (systemCount > 0)
            {
                int systemIndex = 0;
                foreach (ColonizedStarSystem colonizedStarSystem in values)
                {
                    this.colonizedStarSystems[systemIndex] = colonizedStarSystem;
                    colonizedStarSystem.Refreshed += this.ColonizedStarSystem_Refreshed;
                    colonizedStarSystem.OnStarSystemStateChanged += this.ColonizedStarSystem_OnStarSystemStateChanged;
                    colonizedStarSystem.OnSiegeStateChanged += this.ColonizedStarSystem_OnSiegeStateChanged;
                    colonizedStarSystem.OnObliteratorShieldStateChanged += this.ColonizedStarSystem_OnObliteratorShieldStateChanged;
                    colonizedStarSystem.OnHonorEffectsChanged += this.ColonizedStarSystem_OnHonorEffectsChanged;
                    colonizedStarSystem.OnVisibilityLayerChanged += this.ColonizedStarSystem_OnVisibilityLayerChanged;
                    ExploitedStarSystem exploitedStarSystem = colonizedStarSystem as ExploitedStarSystem;
                    if (!hasDockedMothership && exploitedStarSystem != null)
                    {
                        Game.Assert(exploitedStarSystem.Mothership.Garrison is Fleet);
                        this.FleetDockingController.AttachMothership(exploitedStarSystem.Mothership.Garrison as Fleet);
                        hasDockedMothership = true;
                    }
                    systemIndex++;
                }
            }
        }
        if (!hasDockedMothership)
        {
            this.FleetDockingController.DetachMothership();
        }
        // Dependent state is refreshed after the rebuild. Handlers that call
        // UpdateInspectedColonizedStarSystem before this method, while the old array was still in
        // place, are corrected here.
        this.UpdateInspectedColonizedStarSystem();
        this.UpdateHonorFXState();
        this.UpdateGhostFX();
    }

    /// <summary>
    /// Collects planet components in Orbit order for planets that have a game object in the
    /// factory. A game object without AbstractGalaxyPlanet throws. Each collected planet gets a
    /// reference back to this system.
    /// </summary>
    private void FetchPlanets()
    {
        IGalaxyEntityFactoryService service = Cyrotor.Unity.Framework.Services.GetService<IGalaxyEntityFactoryService>();
        List<AbstractGalaxyPlanet> list = new List<AbstractGalaxyPlanet>();
        IEnumerable<Planet> planets = this.StarSystemNode.Planets;
        foreach (Planet planet in planets.OrderBy((Planet p) => p.Orbit))
        {
            GameObject gameObject;
            if (service.TryGetValue(planet.GUID, out gameObject))
            {
                AbstractGalaxyPlanet component = gameObject.GetComponent<AbstractGalaxyPlanet>();
                if (component == null)
                {
                    throw new global::UnityEngine.MissingComponentException("AbstractGalaxyPlanet");
                }
                list.Add(component);
                component.GalaxyStarSystem = this;
            }
        }
        this.galaxyPlanets = list.ToArray();
    }

    /// <summary>
    /// Prefers a direct child that has a SunRenderer, then falls back to a search of the whole
    /// hierarchy.
    /// </summary>
    private SunRenderer FetchSunRenderer()
    {
        int childCount = base.transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            Transform child = base.transform.GetChild(i);
            SunRenderer component = child.GetComponent<SunRenderer>();
            if (component != null)
            {
                return component;
            }
        }
        return base.transform.GetComponentInChildren<SunRenderer>();
    }

    private void RefreshPlanets()
    {
        // Setting the field to null forces a fresh fetch, so the orbits match the node's current
        // planets.
        this.galaxyPlanets = null;
        this.GenerateOrbitDistances();
    }

    private void CreateOrRegenerateStarSystemIFN()
    {
        // The same mapping service is used for both the body and the galaxy-life prefab lookups.
        IGalaxyEntityMappingService service = Cyrotor.Unity.Framework.Services.GetService<IGalaxyEntityMappingService>();
        Game.AssertNotNull(service);
        this.CreateOrRegenerateStarSystemTypeIFN(service);
        this.CreateOrRegenerateGalaxyLifeObjectIFN(service);
    }

    /// <summary>
    /// Rebuilds the body only when the mapping service returns a different prefab, and a null
    /// prefab destroys the current body and leaves none. The new body becomes a child at the
    /// origin, the sun is looked up again inside it, the orbit slot fades to the sun's orbit color,
    /// and this object moves to the node's galaxy position.
    /// </summary>
    private void CreateOrRegenerateStarSystemTypeIFN(IGalaxyEntityMappingService mappingService)
    {
        GameObject prefab = mappingService.GetPrefab(this.StarSystemNode, "ClassStarSystem.Body", null);
        if (prefab == this.starSystemTypePrefab)
        {
            return;
        }
        if (this.starSystemTypePrefab != null)
        {
            this.DestroyStarSystemType();
            Game.Assert(this.starSystemTypeObject == null);
            Game.Assert(this.starSystemTypePrefab == null);
        }
        if (prefab == null)
        {
            return;
        }
        this.starSystemTypePrefab = prefab;
        this.starSystemTypeObject = UnityEngine.Object.Instantiate<GameObject>(this.starSystemTypePrefab);
        Game.AssertNotNull(this.starSystemTypeObject);
        this.starSystemTypeObject.name = mappingService.LastInstanciedObjectAssetName;
        this.starSystemTypeObject.transform.parent = base.transform;
        this.starSystemTypeObject.transform.localPosition = UnityEngine.Vector3.zero;
        this.starSystemTypeObject.transform.localScale = UnityEngine.Vector3.one;
        this.sunRenderer = this.FetchSunRenderer();
        // Runs only for an orbit slot index above 0. The fade uses a speed of 0.02 and falls back
        // to black without a sun.
        if (this.orbitColorIndex > 0)
        {
            Color32 color = (this.sunRenderer != null) ? this.sunRenderer.OrbitColor : Color.black;
            this.colorEvolutionService.ChangeColorSlot(this.orbitColorIndex, color, 0.02f);
        }
        base.transform.position = (Vector3)this.StarSystemNode.GalaxyPosition;
        if (this.sunRenderer)
        {
            if (!this.sunRenderer.Hidden)
            {
                Diagnostics.LogWarning("In component of type GalaxyStarSystem in object {0}, the sunRenderer should be hidden at start.", base.gameObject.name);
                this.sunRenderer.ForceUpdatePlanetoid();
                this.sunRenderer.Hidden = true;
            }
            this.sunRenderer.Hidden = false;
        }
    }

    private void DestroyStarSystemType()
    {
        // The sun renderer lives inside the body, so it is cleared together with it. Nothing
        // happens when no body exists.
        if (this.starSystemTypeObject != null)
        {
            UnityEngine.Object.DestroyImmediate(this.starSystemTypeObject);
            this.starSystemTypeObject = null;
            this.starSystemTypePrefab = null;
            this.sunRenderer = null;
        }
    }

    private void StarSystemNode_OnColonizationChanged(object sender)
    {
        // A colonization change recomputes every state that depends on the colonized systems, then
        // the FIDSI data and the pirate lairs.
        this.UpdateInspectedColonizedStarSystem();
        this.UpdateColonizedStarSystems();
        this.UpdateVisualAccordingToExploration();
        this.UpdateVisionRange();
        this.UpdateInfluenceRange();
        this.UpdateScanView();
        this.UpdateFeedbacks();
        this.UpdateFIDSI();
        this.UpdatePirateLairs();
    }

    private void StarSystemNode_DefinitionApplied(object sender, EventArgs e)
    {
        // A definition change can alter the planets, so they are fetched and spaced again before
        // the other updates run.
        this.RefreshPlanets();
        this.UpdateInspectedColonizedStarSystem();
        this.UpdateColonizedStarSystems();
        this.UpdateVisualAccordingToExploration();
        this.UpdateVisionRange();
        this.UpdateInfluenceRange();
        this.UpdateScanView();
        this.UpdateFeedbacks();
    }

    private void StarSystemNode_PlanetsChanged(object sender, CollectionChangeEventArgs e)
    {
        this.RefreshPlanets();
        this.UpdateInspectedColonizedStarSystem();
        this.UpdateColonizedStarSystems();
        this.UpdateVisualAccordingToExploration();
        this.UpdateVisionRange();
        this.UpdateInfluenceRange();
        this.UpdateScanView();
        this.UpdateFeedbacks();
        this.UpdatePirateLairs();
    }

    private void StarSystemNode_OnPlanetsVisibilityChanged(object sender, PlanetsVisibilityChangedEventArgs e)
    {
        Empire empire = this.playerControllerRepository.ActivePlayerController.Empire as Empire;
        // Only visibility changes for the active player's empire trigger a refresh.
        if (e.Empire == empire)
        {
            this.RefreshPlanets();
            this.UpdateInspectedColonizedStarSystem();
            this.UpdateColonizedStarSystems();
            this.UpdateVisualAccordingToExploration();
            this.UpdateVisionRange();
            this.UpdateScanView();
            this.UpdateFeedbacks();
            this.UpdatePirateLairs();
        }
    }

    private void StarSystemNode_OnStarObliterated(object sender, StarObliteratedEventArgs e)
    {
        // Obliteration plays only for an active object that is at least Visible to the active
        // empire, and only when no obliteration is already running.
        if (!base.gameObject.activeInHierarchy)
        {
            return;
        }
        Empire empire = this.playerControllerRepository.ActivePlayerController.Empire as Empire;
        if (base.Node.Visibility[empire] < EntityVisibility.Layer.Visible)
        {
            return;
        }
        if (this.isPlayingObliterationAnimation)
        {
            return;
        }
        this.isPlayingObliterationAnimation = true;
        base.StartCoroutine(this.WaitForCameraAndPlayObliteration(e.HasDefense, e.HasSuperDefense, e.Direction));
    }

    private void ColonizedStarSystem_Refreshed(object sender)
    {
        // A refresh updates the wonder, FIDSI, pirate lairs and ghost effect, and requests a range
        // redraw.
        this.UpdateVictoryWonderFeedback();
        this.UpdateFIDSI();
        this.UpdatePirateLairs();
        this.UpdateGhostFX();
        base.RegisterForPreRenderHook();
    }

    private void ColonizedStarSystem_OnSiegeStateChanged(object sender, EventArgs e)
    {
        this.UpdateFeedbacks();
    }

    private void ColonizedStarSystem_OnStarSystemStateChanged(object sender, StarSystemStateChangedEventArgs e)
    {
        this.UpdateFIDSI();
    }

    private void ColonizedStarSystem_OnObliteratorShieldStateChanged(object sender, EventArgs e)
    {
        this.UpdateObliteratorShield();
    }

    private void ColonizedStarSystem_OnHonorEffectsChanged(object sender, EventArgs e)
    {
        this.UpdateHonorFXState();
    }

    private void ColonizedStarSystem_OnVisibilityLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
    {
        this.UpdateInspectedColonizedStarSystem();
        this.UpdateObliteratorShield();
        this.UpdateHonorFXState();
        this.UpdateGhostFX();
    }

    /// <summary>
    /// The vision disk is hidden by default. It is shown with the active system's range only when
    /// that system's vision is active and its empire's bits overlap the active empire's
    /// vision-sharing bits.
    /// </summary>
    private void UpdateVisionRange()
    {
        if (this.visionRangeDiskRenderer != null)
        {
            this.visionRangeDiskRenderer.Hidden = true;
            if (this.playerControllerRepository != null && this.playerControllerRepository.ActivePlayerController != null)
            {
                Empire empire = this.playerControllerRepository.ActivePlayerController.Empire as Empire;
                View.AssertNotNull(empire);
                if (this.activeColonizedStarSystem != null && this.activeColonizedStarSystem.VisionActive && (empire.VisionSharingBits & this.activeColonizedStarSystem.Empire.Bits) != 0L)
                {
                    this.visionRangeDiskRenderer.Radius = this.activeColonizedStarSystem.VisionRange;
                    this.visionRangeDiskRenderer.Hidden = false;
                    this.visionRangeDiskRenderer.Draw();
                    if (!this.visionRangeDiskRenderer.enabled)
                    {
                        this.visionRangeDiskRenderer.enabled = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hidden when the node is invisible to the active empire or no influence radius is found.
    /// Otherwise the disk takes the owner's color, opaque only for the active empire's own
    /// influence. Radius is the inner radius, and Radius2 stretches the outer gap by 5, so inner 10
    /// and outer 12 give a Radius2 of 20.
    /// </summary>
    private void UpdateInfluenceRange()
    {
        if (this.influenceRangeDiskRenderer != null)
        {
            Empire empire = this.playerControllerRepository.ActivePlayerController.Empire as Empire;
            if (base.Node.Visibility.IsInvisible(empire))
            {
                this.influenceRangeDiskRenderer.Hidden = true;
                return;
            }
            float innerRadius;
            float outerRadius;
            ColonizedStarSystem colonizedStarSystem;
            if (this.influenceService.TryGetInfluenceRadius(base.Node.NodePosition, out colonizedStarSystem, out innerRadius, out outerRadius))
            {
                Color32 color = colonizedStarSystem.Empire.Color;
                color.a = ((empire != colonizedStarSystem.Empire) ? (byte)0 : byte.MaxValue);
                this.influenceRangeDiskRenderer.Color = color;
                this.influenceRangeDiskRenderer.Radius = innerRadius;
                this.influenceRangeDiskRenderer.Radius2 = innerRadius + (outerRadius - innerRadius) * GalaxyStarSystem.InfluenceRadius2ModificationMultiplier;
                this.influenceRangeDiskRenderer.Draw();
                this.influenceRangeDiskRenderer.Hidden = false;
                if (!this.influenceRangeDiskRenderer.enabled)
                {
                    this.influenceRangeDiskRenderer.enabled = true;
                }
            }
            else
            {
                this.influenceRangeDiskRenderer.Hidden = true;
            }
        }
    }

    /// <summary>
    /// Runs every frame from Update. It draws and shows the disk only when the tag is present while
    /// the disk is hidden, and hides it when the tag is gone or the node is below Visible.
    /// </summary>
    private void UpdateMetaplotFakeInfluenceRange()
    {
        if (this.metaplotFakeInfluenceRangeDiskRenderer != null)
        {
            Empire empire = this.playerControllerRepository.ActivePlayerController.Empire as Empire;
            bool isMetaplotInProgress = this.StarSystemNode.SimulationObject.Tags.Contains(GalaxyStarSystem.MetaplotInProgressTag);
            if (base.Node.Visibility.IsInvisible(empire) || base.Node.Visibility.GetLayer(empire) < EntityVisibility.Layer.Visible)
            {
                this.metaplotFakeInfluenceRangeDiskRenderer.Hidden = true;
                return;
            }
            if (isMetaplotInProgress && this.metaplotFakeInfluenceRangeDiskRenderer.Hidden)
            {
                this.metaplotFakeInfluenceRangeDiskRenderer.Draw();
                this.metaplotFakeInfluenceRangeDiskRenderer.Hidden = false;
                if (!this.metaplotFakeInfluenceRangeDiskRenderer.enabled)
                {
                    this.metaplotFakeInfluenceRangeDiskRenderer.enabled = true;
                }
            }
            else if (!isMetaplotInProgress && !this.metaplotFakeInfluenceRangeDiskRenderer.Hidden)
            {
                this.metaplotFakeInfluenceRangeDiskRenderer.Hidden = true;
            }
        }
    }

    /// <summary>
    /// The shield is shown when the active system has obliterator defense and either the node is at
    /// least Visible or the active system belongs to the player. Hidden objects are deactivated and
    /// reused, not destroyed.
    /// </summary>
    private void UpdateObliteratorShield()
    {
        Empire empire = this.playerControllerRepository.ActivePlayerController.Empire as Empire;
        bool isShieldVisible = base.Node.Visibility[empire] >= EntityVisibility.Layer.Visible || (this.activeColonizedStarSystem != null && this.activeColonizedStarSystem.Empire == empire);
        bool showShield = isShieldVisible && this.activeColonizedStarSystem != null && this.activeColonizedStarSystem.HasObliteratorDefense;
        if (showShield)
        {
            if (this.obliteratorShieldObject == null)
            {
                IGalaxyEntityMappingService service = Cyrotor.Unity.Framework.Services.GetService<IGalaxyEntityMappingService>();
                Game.AssertNotNull(service);
                this.obliteratorShieldObject = service.Instantiate("ClassObliteratorShield", null, null);
                this.obliteratorShieldObject.transform.SetParent(base.transform);
                this.obliteratorShieldObject.transform.localPosition = UnityEngine.Vector3.zero;
            }
            else if (!this.obliteratorShieldObject.activeSelf)
            {
                this.obliteratorShieldObject.SetActive(true);
            }
            if (this.activeColonizedStarSystem.HasObliteratorSuperDefense)
            {
                if (this.obliteratorSuperShieldObject == null)
                {
                    IGalaxyEntityMappingService service2 = Cyrotor.Unity.Framework.Services.GetService<IGalaxyEntityMappingService>();
                    Game.AssertNotNull(service2);
                    // The super shield attaches to the shield's Socket child when there is one,
                    // and otherwise to this transform.
                    Transform transform = this.obliteratorShieldObject.transform.Find("Socket");
                    this.obliteratorSuperShieldObject = service2.Instantiate("ClassObliteratorSuperShield", null, null);
                    this.obliteratorSuperShieldObject.transform.SetParent((transform == null) ? base.transform : transform);
                    this.obliteratorSuperShieldObject.transform.localPosition = UnityEngine.Vector3.zero;
                    this.obliteratorSuperShieldObject.transform.localRotation = UnityEngine.Quaternion.identity;
                }
                else if (!this.obliteratorSuperShieldObject.activeSelf)
                {
                    this.obliteratorSuperShieldObject.SetActive(true);
                }
            }
            else if (this.obliteratorSuperShieldObject && this.obliteratorSuperShieldObject.activeSelf)
            {
                this.obliteratorSuperShieldObject.SetActive(false);
            }
        }
        else if (this.obliteratorShieldObject && this.obliteratorShieldObject.activeSelf)
        {
            this.obliteratorShieldObject.SetActive(false);
        }
    }

    private int GetPlanetoidQualityLevel()
    {
        // Returns 2 in planet or management view, 1 in overview and 0 otherwise. When several
        // flags are set, the more detailed view wins.
        if (this.inPlanetViewOrInTransition || this.inManagementViewOrInTransition)
        {
            return 2;
        }
        if (this.inOverviewViewOrInTransition)
        {
            return 1;
        }
        return 0;
    }

    private void Update()
    {
        // Polls graphics services slot 0 each frame until the FIDSI service appears, then fills
        // the slot once.
        if (!this.fidsiLoaded && this.fidsiRendererService == null)
        {
            this.fidsiRendererService = Cyrotor.Unity.Graphics.Services.GetService<IFIDSIRendererService>(0);
            if (this.fidsiRendererService != null)
            {
                this.fidsiLoaded = true;
                this.UpdateFIDSI();
            }
        }
        this.UpdateMetaplotFakeInfluenceRange();
    }

    private void UpdatePlanetoidRendererQuality()
    {
        int planetoidQualityLevel = this.GetPlanetoidQualityLevel();
        // Pushes the quality level to every planet. The view-mode setters call this on each
        // change.
        for (int i = 0; i < this.galaxyPlanets.Length; i++)
        {
            this.galaxyPlanets[i].SetStarSystemQualityLevel(planetoidQualityLevel);
        }
    }

    /// <summary>
    /// Shows the feedback when any visible system has or is building a victory wonder. The feedback
    /// is created on demand, and is released and destroyed once it is no longer needed.
    /// </summary>
    private void UpdateVictoryWonderFeedback()
    {
        bool showVictoryWonderFeedback = false;
        if (this.colonizedStarSystems != null)
        {
            Empire empire = this.playerControllerRepository.ActivePlayerController.Empire as Empire;
            View.AssertNotNull(empire);
            for (int i = 0; i < this.colonizedStarSystems.Length; i++)
            {
                ColonizedStarSystem colonizedStarSystem = this.colonizedStarSystems[i];
                if (colonizedStarSystem.Visibility[empire] >= EntityVisibility.Layer.Visible)
                {
                    if (colonizedStarSystem.HasVictoryWonder || colonizedStarSystem.IsBuildingVictoryWonder)
                    {
                        showVictoryWonderFeedback = true;
                        break;
                    }
                }
            }
        }
        if (showVictoryWonderFeedback && this.victoryWonderFeedbackObject == null)
        {
            IGalaxyEntityMappingService service = Cyrotor.Unity.Framework.Services.GetService<IGalaxyEntityMappingService>();
            Game.AssertNotNull(service);
            this.victoryWonderFeedbackObject = service.Instantiate("VictoryWonderFeedback", null, null);
            this.victoryWonderFeedbackObject.transform.SetParent(base.transform);
            this.victoryWonderFeedbackObject.transform.localPosition = UnityEngine.Vector3.zero;
            this.victoryWonderFeedbackObject.GetComponent<GalaxyWonderVictoryFeedback>().Init();
        }
        else if (!showVictoryWonderFeedback && this.victoryWonderFeedbackObject != null)
        {
            this.victoryWonderFeedbackObject.GetComponent<GalaxyWonderVictoryFeedback>().Release();
            UnityEngine.Object.Destroy(this.victoryWonderFeedbackObject);
            this.victoryWonderFeedbackObject = null;
        }
    }

    private void UpdateFIDSI()
    {
        if (this.fidsiRendererService == null)
        {
            return;
        }
        // FIDSI data is kept only for an inspected system in the Colony or Ghost state. Otherwise
        // any held slot is returned.
        if (this.inspectedColonizedStarSystem == null || (this.inspectedColonizedStarSystem.State != StarSystemState.Colony && this.inspectedColonizedStarSystem.State != StarSystemState.Ghost))
        {
            if (this.fidsiRendererSlot != -1)
            {
                this.fidsiRendererService.UnregisterFIDSISlot(this.fidsiRendererSlot);
                this.fidsiRendererSlot = -1;
            }
            return;
        }
        if (this.fidsiRendererSlot == -1)
        {
            this.fidsiRendererSlot = this.fidsiRendererService.RegisterFIDSISlot();
            // A result of -1 means no slot was given. The next call tries to register again.
            if (this.fidsiRendererSlot == -1)
            {
                return;
            }
        }
        FIDSIToRender fidsidata = new FIDSIToRender(this.Position, this.inspectedColonizedStarSystem);
        this.fidsiRendererService.SetFIDSIData(this.fidsiRendererSlot, fidsidata);
    }

    /// <summary>
    /// Waits while the sun is hidden or a notification or screen is visible, as long as the turn
    /// state is main or finished. It then plays the variant that matches the defenses, aimed along
    /// direction. After 3 seconds, an undefended star looks up its body prefab again and each
    /// planet is notified. After 10 seconds the effects are destroyed and the flag is cleared.
    /// </summary>
    private IEnumerator WaitForCameraAndPlayObliteration(bool hasDefense, bool hasSuperDefense, UnityEngine.Vector3 direction)
    {
        IEndTurnControl endTurnControl = Cyrotor.Unity.Framework.Services.GetService<IEndTurnService>() as IEndTurnControl;
        View.AssertNotNull(endTurnControl);
        IGuiGameWindowService guiGameWindowService = Cyrotor.Unity.Framework.Services.GetService<IGuiGameWindowService>();
        View.AssertNotNull(guiGameWindowService);
        // The first check assumes the main turn. The state is read only after the first frame has
        // passed.
        bool isInMainTurn = true;
        bool isHidden = this.sunRenderer.Hidden || guiGameWindowService.IsAnyNotificationVisible || guiGameWindowService.IsAnyScreenVisible;
        while (isInMainTurn && isHidden)
        {
            yield return null;
            isInMainTurn = (endTurnControl.LastGameClientState is GameClientState_Turn_Main || endTurnControl.LastGameClientState is GameClientState_Turn_Finished);
            isHidden = (this.sunRenderer.Hidden || guiGameWindowService.IsAnyNotificationVisible || guiGameWindowService.IsAnyScreenVisible);
        }
        IGalaxyEntityMappingService mappingService = Cyrotor.Unity.Framework.Services.GetService<IGalaxyEntityMappingService>();
        View.AssertNotNull(mappingService);
        Transform starObliterationTransform;
        // The super-shield variant takes precedence over the plain shield variant.
        if (hasSuperDefense)
        {
            starObliterationTransform = mappingService.Instantiate("ClassStarObliterationWithSuperShield", null, null).transform;
        }
        else if (hasDefense)
        {
            starObliterationTransform = mappingService.Instantiate("ClassStarObliterationWithShield", null, null).transform;
        }
        else
        {
            starObliterationTransform = mappingService.Instantiate("ClassStarObliteration", null, null).transform;
        }
        starObliterationTransform.gameObject.name = mappingService.LastInstanciedObjectAssetName;
        starObliterationTransform.parent = base.transform;
        starObliterationTransform.localPosition = UnityEngine.Vector3.zero;
        starObliterationTransform.localScale = UnityEngine.Vector3.one;
        starObliterationTransform.LookAt(starObliterationTransform.position + direction, UnityEngine.Vector3.up);
        Transform superShieldDecayTransform = null;
        // The decay effect needs an existing shield object and goes under its Socket child.
        if (hasSuperDefense && this.obliteratorShieldObject != null)
        {
            superShieldDecayTransform = mappingService.Instantiate("ClassStarObliterationWithSuperShield_Decay", null, null).transform;
            superShieldDecayTransform.parent = this.obliteratorShieldObject.transform.Find("Socket");
            superShieldDecayTransform.localPosition = UnityEngine.Vector3.zero;
            superShieldDecayTransform.localScale = UnityEngine.Vector3.one;
            superShieldDecayTransform.localRotation = UnityEngine.Quaternion.identity;
        }
        yield return new WaitForSeconds(3f);
        if (!hasDefense)
        {
            this.CreateOrRegenerateStarSystemIFN();
            // Every planet must be a GalaxyPlanet at this point.
            for (int i = 0; i < this.galaxyPlanets.Length; i++)
            {
                GalaxyPlanet galaxyPlanet = this.galaxyPlanets[i] as GalaxyPlanet;
                View.AssertNotNull(galaxyPlanet);
                galaxyPlanet.OnStarObliterated();
            }
        }
        yield return new WaitForSeconds(7f);
        UnityEngine.Object.Destroy(starObliterationTransform.gameObject);
        if (superShieldDecayTransform)
        {
            UnityEngine.Object.Destroy(superShieldDecayTransform.gameObject);
        }
        this.isPlayingObliterationAnimation = false;
        yield break;
    }

    /// <summary>
    /// One straight link from the home system to another empire's center, with an optional marker
    /// prefab at the far end whose circles are drawn in the encoded white.
    /// </summary>
    private class LinkBetweenAnotherEmpire
    {
        private LineToRender lineToRender;

        private GameObject diplomaticScanViewOtherEmpireCenter;

        public LinkBetweenAnotherEmpire(Vector3 playerEmpireCenter, Vector3 otherEmpireCenter, Color32 defaultWhiteEncodedColor, GalaxyStarSystem galaxyStarSystem)
        {
            ILineRendererService lineRendererService = Cyrotor.Unity.Framework.Services.GetService<ILineRendererService>();
            this.lineToRender = lineRendererService.CreateLine(playerEmpireCenter, otherEmpireCenter, galaxyStarSystem.DiplomaticScanViewLinkWidth, defaultWhiteEncodedColor, defaultWhiteEncodedColor, galaxyStarSystem.DiplomaticScanViewLinkMaterialType);
            lineRendererService.ShowLine(this.lineToRender);
            if (galaxyStarSystem.DiplomaticScanViewOtherEmpireCenterPrefab != null)
            {
                this.diplomaticScanViewOtherEmpireCenter = UnityEngine.Object.Instantiate<GameObject>(galaxyStarSystem.DiplomaticScanViewOtherEmpireCenterPrefab);
                this.diplomaticScanViewOtherEmpireCenter.transform.parent = galaxyStarSystem.transform;
                this.diplomaticScanViewOtherEmpireCenter.transform.position = otherEmpireCenter;
                CircleRenderer[] circleRenderers = this.diplomaticScanViewOtherEmpireCenter.GetComponentsInChildren<CircleRenderer>();
                int count = (circleRenderers != null) ? circleRenderers.Length : 0;
                for (int i = 0; i < count; i++)
                {
                    CircleRenderer circleRenderer = circleRenderers[i];
                    circleRenderer.Color = defaultWhiteEncodedColor;
                    circleRenderer.Draw(Vector3.zero, circleRenderer.Radius);
                    circleRenderer.Hidden = false;
                }
            }
        }

        public void Update(Vector3 playerEmpireCenter, Vector3 otherEmpireCenter)
        {
            // Moves both ends of the line and the marker; the line is not created again.
            this.lineToRender.Position0 = playerEmpireCenter;
            this.lineToRender.Position1 = otherEmpireCenter;
            if (this.diplomaticScanViewOtherEmpireCenter != null)
            {
                this.diplomaticScanViewOtherEmpireCenter.transform.position = otherEmpireCenter;
            }
        }

        public void Clear()
        {
            // Releases the line and destroys the marker. A second call does nothing, because both
            // fields are set to null.
            if (this.lineToRender != null)
            {
                ILineRendererService lineRendererService = Cyrotor.Unity.Framework.Services.GetService<ILineRendererService>();
                lineRendererService.ReleaseLine(this.lineToRender);
                this.lineToRender = null;
            }
            if (this.diplomaticScanViewOtherEmpireCenter != null)
            {
                UnityEngine.Object.DestroyImmediate(this.diplomaticScanViewOtherEmpireCenter);
                this.diplomaticScanViewOtherEmpireCenter = null;
            }
        }
    }

    /// <summary>
    /// Home-system diplomatic content for one viewing empire: a circle prefab on the home system,
    /// and a link to each other major empire whose position that empire knows. It keeps its own
    /// EmpirePositionChanged subscription, and Clear releases the lines and unsubscribes.
    /// </summary>
    private class ContentForDiplomaticScanViewForHomeSystem
    {
        private Empire empire;

        private GalaxyStarSystem galaxyStarSystem;

        private DepartmentOfIntelligence departmentOfIntelligence;

        private GameObject homeSystemDiplomaticCircleInstance;

        private List<GalaxyStarSystem.LinkBetweenAnotherEmpire> linkBetweenAnotherEmpires;

        private Color32 defaultWhiteEncodedColor;

        private bool empireCenterChangeEventRegistered;

        public ContentForDiplomaticScanViewForHomeSystem(Empire empire, GalaxyStarSystem galaxyStarSystem)
        {
            this.empire = empire;
            this.galaxyStarSystem = galaxyStarSystem;
            this.linkBetweenAnotherEmpires = new List<GalaxyStarSystem.LinkBetweenAnotherEmpire>();
            IGPUColorEvolutionService colorService = Cyrotor.Unity.Graphics.Services.GetService<IGPUColorEvolutionService>(5);
            // Both halves of the encoded color use the WhiteOpaque predefined slot, packed low
            // byte first as elsewhere.
            int colorSlotIndex = colorService.GetPredefinedColorSlotIndex(PredefinedGPUColor.WhiteOpaque);
            int statusSlotIndex = colorService.GetPredefinedColorSlotIndex(PredefinedGPUColor.WhiteOpaque);
            int lowMask = 255;
            int highMask = 65280;
            this.defaultWhiteEncodedColor = new Color32((byte)(colorSlotIndex & lowMask), (byte)((colorSlotIndex & highMask) >> 8), (byte)(statusSlotIndex & lowMask), (byte)((statusSlotIndex & highMask) >> 8));
            this.departmentOfIntelligence = this.empire.GetAgency<DepartmentOfIntelligence>();
            if (galaxyStarSystem.DiplomaticScanViewHomeSystemPrefab != null)
            {
                this.homeSystemDiplomaticCircleInstance = UnityEngine.Object.Instantiate<GameObject>(galaxyStarSystem.DiplomaticScanViewHomeSystemPrefab);
                this.homeSystemDiplomaticCircleInstance.transform.parent = galaxyStarSystem.transform;
                this.homeSystemDiplomaticCircleInstance.transform.localPosition = Vector3.zero;
                CircleRenderer[] circleRenderers = this.homeSystemDiplomaticCircleInstance.GetComponentsInChildren<CircleRenderer>();
                int count = (circleRenderers != null) ? circleRenderers.Length : 0;
                for (int i = 0; i < count; i++)
                {
                    CircleRenderer circleRenderer = circleRenderers[i];
                    circleRenderer.Color = this.defaultWhiteEncodedColor;
                    circleRenderer.Draw(Vector3.zero, circleRenderer.Radius);
                    circleRenderer.Hidden = false;
                }
            }
            this.departmentOfIntelligence.EmpirePositionChanged += this.EmpirePositionChanged;
            // The flag lets Clear unsubscribe exactly once.
            this.empireCenterChangeEventRegistered = true;
            this.Update();
        }

        public Empire Empire
        {
            get
            {
                return this.empire;
            }
        }

        /// <summary>
        /// Matches the links to the other major empires with known positions, in game order.
        /// Existing links are moved, new ones are appended and extras are cleared from the end.
        /// With three links and two known empires, the third link is cleared and removed.
        /// </summary>
        public void Update()
        {
            IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
            View.AssertNotNull(gameService);
            Game game = gameService.Game as Game;
            View.AssertNotNull(game);
            View.AssertNotNull(this.departmentOfIntelligence);
            Vector3 homeSystemPosition = this.galaxyStarSystem.transform.position;
            int linkCount = 0;
            int empireCount = (game.Empires != null) ? game.Empires.Length : 0;
            for (int i = 0; i < empireCount; i++)
            {
                MajorEmpire majorEmpire = game.Empires[i] as MajorEmpire;
                if (majorEmpire == null || majorEmpire == this.empire)
                {
                    continue;
                }
                EmpirePosition empirePosition = this.departmentOfIntelligence.GetEmpirePosition(majorEmpire);
                // Empires with a null or unknown position get no link.
                if (empirePosition == null || !empirePosition.Known)
                {
                    continue;
                }
                if (linkCount >= this.linkBetweenAnotherEmpires.Count)
                {
                    this.linkBetweenAnotherEmpires.Add(new GalaxyStarSystem.LinkBetweenAnotherEmpire(homeSystemPosition, (Vector3)empirePosition.GalaxyPosition, this.defaultWhiteEncodedColor, this.galaxyStarSystem));
                }
                else
                {
                    this.linkBetweenAnotherEmpires[linkCount].Update(homeSystemPosition, (Vector3)empirePosition.GalaxyPosition);
                }
                linkCount++;
            }
            while (linkCount < this.linkBetweenAnotherEmpires.Count)
            {
                int lastIndex = this.linkBetweenAnotherEmpires.Count - 1;
                this.linkBetweenAnotherEmpires[lastIndex].Clear();
                this.linkBetweenAnotherEmpires.RemoveAt(lastIndex);
            }
        }

        public void Clear()
        {
            if (this.homeSystemDiplomaticCircleInstance != null)
            {
                UnityEngine.Object.DestroyImmediate(this.homeSystemDiplomaticCircleInstance);
                this.homeSystemDiplomaticCircleInstance = null;
            }
            for (int i = 0; i < this.linkBetweenAnotherEmpires.Count; i++)
            {
                this.linkBetweenAnotherEmpires[i].Clear();
            }
            this.linkBetweenAnotherEmpires.Clear();
            if (this.empireCenterChangeEventRegistered)
            {
                this.departmentOfIntelligence.EmpirePositionChanged -= this.EmpirePositionChanged;
                this.empireCenterChangeEventRegistered = false;
            }
        }

        private void EmpirePositionChanged(object sender, EventArgs args)
        {
            this.Update();
        }
    }

    /// <summary>
    /// Result of FindMetaplotState. It stays Unfinished until the first major empire carries a lost
    /// tag.
    /// </summary>
    private enum MetaplotState
    {
        Unfinished,
        LostBack,
        LostNotBack
    }

    /// <summary>
    /// Alignment types requested on focus start and end. Ignite sets Unaligned as the starting
    /// state.
    /// </summary>
    public enum PlanetsAlignmentType
    {
        Aligned,
        Unaligned,
        Spread
    }
}
