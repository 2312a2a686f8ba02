/*
 * Represents a fleet docking slot on a galaxy node as a selectable cursor target. Init binds it to
 * an empire and a node, AddFleet and ClearFleet fill its fleet list and raise
 * GalaxyGarrisonsCollectionChanged, and RefreshVisual shows one docked-fleet mesh for the
 * best-scoring fleet whose own label is hidden. Each frame, Update creates or destroys raid, root
 * and citadel effect objects from that list, while RefreshFleetActionVisuals toggles honor,
 * kamikaze and terraformation effects. Selection and highlight are refused while an automated
 * fleet is docked, and both are mirrored to a selector feedback component. Selecting the slot also
 * syncs the node's hangar and makes unexplored adjacent links blink.
 */
#pragma warning disable 108

using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;
using Vector3 = UnityEngine.Vector3;
using Cyrotor.Unity.View;

public class DockingSlotCursorTarget : CursorTarget, IGalaxyGarrisonContainer, IComparable<DockingSlotCursorTarget>, IComparable, IEmpireProvider
{
    /// <summary>
    /// Added as the mouse key while the slot is highlighted, and removed again when the highlight
    /// ends.
    /// </summary>
    private static readonly StaticString ClassNameMouseKey = "DockingSlotCursorTarget";

    /// <summary>
    /// Mapping key passed to the entity mapping service in UpdateVisual to resolve the docked-fleet
    /// prefab for the chosen fleet.
    /// </summary>
    private static readonly string DockedFleetMapping = "ClassDockedFleet.Body";

    // Variables which are set from the editor
    [SerializeField]
    private GameObject citadelFXPrefab;

    [SerializeField]
    private GameObject honorActionPrefab;

    [SerializeField]
    private GameObject honorKamikazePrefab;

    // Variables whose value is set at runtime
    private GameObject citadelFXObject;

    /// <summary>
    /// Created lazily by RefreshHonorActionVisuals and afterwards only activated or deactivated,
    /// like the kamikaze object below.
    /// </summary>
    private GameObject honorActionObject;

    private GameObject honorKamikazeObject;

    /// <summary>
    /// Exists only while UpdateRaidSystemFXState finds a leeching fleet with a hidden label; it is
    /// destroyed as soon as none remains.
    /// </summary>
    private GameObject raidSystemFXObject;

    /// <summary>
    /// Exists only while UpdateRootSystemFXState finds a rooting fleet with a hidden label.
    /// </summary>
    private GameObject rootSystemFXObject;

    [SerializeField]
    private GameObject planetRestorationPrefab;
    /// <summary>
    /// Created on the first terraforming fleet and then only toggled by
    /// RefreshTerraformationActionVisual.
    /// </summary>
    private GameObject planetRestorationObject;

    public Transform QuestMarkerAnchor;

    [SerializeField]
    private GameObject selectorGameObject;

    /// <summary>
    /// Fetched once by LoadIFN from selectorGameObject; it is null before that and again after
    /// Release.
    /// </summary>
    private GalaxyHighlightAndSelectionFeedback highlightAndSelectionFeedback;

    private IGPUColorEvolutionService colorEvolutionService;

    /// <summary>
    /// Fleets docked on this slot, which drive visuals, effects and selection rules; list order
    /// matters because ties in RefreshVisual go to the earlier fleet.
    /// </summary>
    private List<GalaxyFleet> galaxyFleets = new List<GalaxyFleet>();

    /// <summary>
    /// Cleared by ClearFleet and enumerated after the hangar in GalaxyGarrisons.
    /// </summary>
    private List<GalaxyFleet> additionalGalaxyFleets = new List<GalaxyFleet>();
    
    /// <summary>
    /// Set by LoadIFN so the feedback component lookup happens only once.
    /// </summary>
    private bool loaded;

    /// <summary>
    /// Per-instance key assigned in Awake and used by CompareTo, so slots sort by the order in
    /// which they first woke.
    /// </summary>
    private long comparisonId;

    /// <summary>
    /// Instance built from visualPrefab; visualPrefab is kept so UpdateVisual can skip rebuilding
    /// when the resolved prefab is unchanged.
    /// </summary>
    private GameObject visualObject;

    private GameObject visualPrefab;

    /// <summary>
    /// Shared by all slots, so ids are unique across instances; ObjectIDGenerator hands out
    /// increasing ids, which gives earlier-awakened slots lower keys.
    /// </summary>
    private static ObjectIDGenerator comparisonIdGenerator = new ObjectIDGenerator();

    /// <summary>
    /// Holds -1 when no color slot is reserved; Release and OnDestroy both check it, so the slot is
    /// freed once.
    /// </summary>
    private int statusColorIndex = -1;

    /// <summary>
    /// Cached read-only wrapper; because AsReadOnly wraps the list rather than copying it, later
    /// adds and clears show through.
    /// </summary>
    private ReadOnlyCollection<GalaxyFleet> readOnlyGalaxyFleets;

    /// <summary>
    /// Resolved lazily by RetrieveGalaxyHangar; it stays null while the empire has no defense
    /// agency, no hangar at this node, or no spawned object for that hangar.
    /// </summary>
    private GalaxyGarrison galaxyHangar;

    /// <summary>
    /// Does nothing if the effect already exists; otherwise it parents the effect under the
    /// HonorActionFleet_FxSlot child found anywhere in the hierarchy, or under this transform when
    /// that child is missing, then resets it to local origin, unit scale and no rotation.
    /// </summary>
    protected void CreateOrRegenerateCitadelFXIFN()
    {
        if (this.citadelFXObject == null)
        {
            this.citadelFXObject = (GameObject)UnityEngine.Object.Instantiate(this.citadelFXPrefab);
            this.citadelFXObject.name = this.citadelFXPrefab.name;
            this.citadelFXObject.transform.parent = (this.transform.FindDeepChild("HonorActionFleet_FxSlot") ?? this.transform);
            this.citadelFXObject.transform.localPosition = Vector3.zero;
            this.citadelFXObject.transform.localScale = Vector3.one;
            this.citadelFXObject.transform.localRotation = UnityEngine.Quaternion.identity;
        }
    }

    /// <summary>
    /// Keeps the citadel effect present exactly while some docked fleet holds a mothership with a
    /// citadel; it runs every frame from Update, so it follows fleet changes without any
    /// notification.
    /// </summary>
    protected void UpdateCitadelFXState()
    {

        // With no empire (before Init or after Release) the effect is left in whatever state it
        // has.
        if (this.Empire == null)
        {
            return;
        }
        bool isCitadelPresentOnPist =false;

        for (int i = 0; i < this.galaxyFleets.Count; i++)
        {
            if(this.galaxyFleets[i].Fleet == null)
            {
                continue;
            }
            for (int j = 0; j < this.galaxyFleets[i].Fleet.Ships.Count; j++)
            {
                Mothership mothership = this.galaxyFleets[i].Fleet.Ships[j] as Mothership;
                if(mothership == null)
                {
                    continue;
                }
                if (mothership.HasACitadel)
                {
                    isCitadelPresentOnPist = true;
                    // Leaves only the ship loop; the flag stays true, so later fleets cannot clear
                    // it.
                    break;
                }
            }
        }

        // Objects are created or destroyed only when the wanted state differs from the current
        // one, so frames without a change instantiate nothing.
        if(isCitadelPresentOnPist && this.citadelFXObject == null)
        {
            this.CreateOrRegenerateCitadelFXIFN();
        }
        else if(!isCitadelPresentOnPist && this.citadelFXObject != null)
        {
            this.DestroyCitadelFXObject();
        }
        return;
    }

    protected void DestroyCitadelFXObject()
    {
        if (this.citadelFXObject != null)
        {
            UnityEngine.Object.DestroyImmediate(this.citadelFXObject);
            this.citadelFXObject = null;
        }
    }

    /// <summary>
    /// Only fleets of the active player's empire count. For example, one own fleet with a visible
    /// honor action plus an enemy kamikaze fleet turns the honor effect on and keeps the kamikaze
    /// effect hidden.
    /// </summary>
    private void RefreshHonorActionVisuals()
    {
        // While the slot is inactive in the hierarchy the effects keep their last state until a
        // later refresh.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        var playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        View.AssertNotNull(playerControllerRepositoryService);
        var activeEmpire = (Empire)playerControllerRepositoryService.ActivePlayerController.Empire;
        bool hasEmpirePistHonor = false;
        bool hasEmpirePistKamikaze = false;
        for (int i = 0; i < galaxyFleets.Count; i++)
        {
            Fleet fleet = galaxyFleets[i].Fleet;
            if (fleet.Empire != activeEmpire)
            {
                continue;
            }

            // Flags accumulate with |=, so a single qualifying fleet is enough to show each
            // effect.
            hasEmpirePistHonor |= fleet.HasVisibleHonorAction;
            hasEmpirePistKamikaze |= fleet.IsKamikaze;
        }

        if (!hasEmpirePistHonor && !hasEmpirePistKamikaze)
        {
            HideAllHonorFX();
            return;
        }

        // Both effects attach under this child; if it cannot be found, everything is hidden
        // instead of being placed elsewhere.
        UnityEngine.Transform HonorActionFleet_FxSlot = transform.FindDeepChild("HonorActionFleet_FxSlot");
        if (HonorActionFleet_FxSlot == null)
        {
            HideAllHonorFX();
            return;
        }
        if (hasEmpirePistHonor)
        {
            // Unity's overloaded boolean test also treats a destroyed object as missing, so the
            // effect is recreated after it has been destroyed.
            if (!honorActionObject)
            {
                // Instantiated at the slot child's world pose and parented to it, then its scale
                // is reset to one.
                honorActionObject = (GameObject)Instantiate(honorActionPrefab, 
                    HonorActionFleet_FxSlot.position,
                    HonorActionFleet_FxSlot.rotation, 
                    HonorActionFleet_FxSlot);
                honorActionObject.transform.localScale = Vector3.one;
            }
            honorActionObject.SetActive(true);
        }
        else if (honorActionObject != null && honorActionObject.activeInHierarchy)
        {
            honorActionObject.SetActive(false);
        }

        if (hasEmpirePistKamikaze)
        {
            if (!honorKamikazeObject)
            {
                honorKamikazeObject = (GameObject)Instantiate(honorKamikazePrefab, 
                    HonorActionFleet_FxSlot.position, 
                    HonorActionFleet_FxSlot.rotation, 
                    HonorActionFleet_FxSlot);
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
    /// Deactivates rather than destroys, so the instances are reused on the next refresh.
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

    #region Raid feedback
    /// <summary>
    /// Instantiates the raid effect through the mapping service by class key instead of a
    /// serialized prefab; without the service nothing is created, and the object is named after the
    /// asset the service last instantiated.
    /// </summary>
    protected void CreateOrRegenerateRaidSystemFXIFN()
    {
        var instantiationService = Cyrotor.Unity.Framework.Services.GetService<IGalaxyEntityMappingService>();
        if (instantiationService == null)
        {
            return;
        }
        if (this.raidSystemFXObject == null)
        {
            this.raidSystemFXObject = instantiationService.Instantiate("ClassRaidSystemFX", null, null);
            this.raidSystemFXObject.name = instantiationService.LastInstanciedObjectAssetName;
            this.raidSystemFXObject.transform.parent = this.transform;
            this.raidSystemFXObject.transform.localPosition = Vector3.zero;
            this.raidSystemFXObject.transform.localScale = Vector3.one;
            this.raidSystemFXObject.transform.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// The raid effect shows while any docked fleet whose label is hidden is leeching; fleets that
    /// show their own label do not count.
    /// </summary>
    protected void UpdateRaidSystemFXState()
    {
        if (this.Empire == null)
        {
            return;
        }
        bool isRaidedInvisible = false;

        for (int i = 0; i < this.galaxyFleets.Count; i++)
        {
            if(!this.galaxyFleets[i].IsLabelVisible && this.galaxyFleets[i].Fleet != null && this.galaxyFleets[i].Fleet.IsLeeching)
            {
                isRaidedInvisible = true;
                break;
            }
        }

        if (isRaidedInvisible && this.raidSystemFXObject == null)
        {
            this.CreateOrRegenerateRaidSystemFXIFN();
        }
        else if (!isRaidedInvisible && this.raidSystemFXObject != null)
        {
            this.DestroyRaidSystemFXObject();
        }
        return;
    }

    protected void DestroyRaidSystemFXObject()
    {
        if (this.raidSystemFXObject != null)
        {
            UnityEngine.Object.DestroyImmediate(this.raidSystemFXObject);
            this.raidSystemFXObject = null;
        }
    }
    #endregion

    #region Root feedback
    /// <summary>
    /// Same scheme as the raid effect, using the root effect class key.
    /// </summary>
    protected void CreateOrRegenerateRootSystemFXIFN()
    {
        var instantiationService = Cyrotor.Unity.Framework.Services.GetService<IGalaxyEntityMappingService>();
        if (instantiationService == null)
        {
            return;
        }
        if (this.rootSystemFXObject == null)
        {
            this.rootSystemFXObject = instantiationService.Instantiate("ClassRootSystemFX", null, null);
            this.rootSystemFXObject.name = instantiationService.LastInstanciedObjectAssetName;
            this.rootSystemFXObject.transform.parent = this.transform;
            this.rootSystemFXObject.transform.localPosition = Vector3.zero;
            this.rootSystemFXObject.transform.localScale = Vector3.one;
            this.rootSystemFXObject.transform.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// The root effect shows while any docked fleet with a hidden label is rooting; this is
    /// evaluated every frame from Update.
    /// </summary>
    protected void UpdateRootSystemFXState()
    {
        if (this.Empire == null)
        {
            return;
        }
        bool isRootedInvisible = false;

        for (int i = 0; i < this.galaxyFleets.Count; i++)
        {
            if (!this.galaxyFleets[i].IsLabelVisible && this.galaxyFleets[i].Fleet != null && this.galaxyFleets[i].Fleet.IsRooting)
            {
                isRootedInvisible = true;
                break;
            }
        }

        if (isRootedInvisible && this.rootSystemFXObject == null)
        {
            this.CreateOrRegenerateRootSystemFXIFN();
        }
        else if (!isRootedInvisible && this.rootSystemFXObject != null)
        {
            this.DestroyRootSystemFXObject();
        }
        return;
    }

    protected void DestroyRootSystemFXObject()
    {
        if (this.rootSystemFXObject != null)
        {
            UnityEngine.Object.DestroyImmediate(this.rootSystemFXObject);
            this.rootSystemFXObject = null;
        }
    }
    #endregion

    /// <summary>
    /// Unlike the honor effects, fleets of any empire count here, and the effect sits at the slot's
    /// own pose rather than under the effect slot child.
    /// </summary>
    private void RefreshTerraformationActionVisual()
    {
        bool hasPlanetRestoration = false;

        var playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
        View.AssertNotNull(playerControllerRepositoryService);

        for (int i = 0; i < galaxyFleets.Count; i++)
        {
            Fleet fleet = galaxyFleets[i].Fleet;
            hasPlanetRestoration |= fleet.IsTerraforming;
        }

        if (hasPlanetRestoration)
        {
            if (!planetRestorationObject)
            {
                planetRestorationObject = (GameObject)Instantiate(planetRestorationPrefab, transform.position, transform.rotation, transform);
                planetRestorationObject.transform.localScale = UnityEngine.Vector3.one;
            }
            planetRestorationObject.SetActive(true);
        }
        else if (planetRestorationObject != null && planetRestorationObject.activeInHierarchy)
        {
            planetRestorationObject.SetActive(false);
        }
    }

    /// <summary>
    /// Raised by AddFleet with Add and the added fleet, and by ClearFleet with Refresh and a null
    /// element.
    /// </summary>
    public event CollectionChangeEventHandler GalaxyGarrisonsCollectionChanged;

    public Empire Empire { get; private set; }

    public GameNode GameNode { get; private set; }

    /// <summary>
    /// Hangar belonging to the slot's node, even if hidden by an attached mothership fleet.
    /// </summary>
    public GalaxyGarrison GalaxyHangar
    {
        get
        {
            if (galaxyHangar == null)
            {
                this.RetrieveGalaxyHangar();
            }
            return galaxyHangar;
        }
    }

    /// <summary>
    /// Offers the hangar's cursor target only when a hangar resolves and no attached mothership
    /// hides it; otherwise it returns null.
    /// </summary>
    public IGalaxyGarrisonContainer LinkedContainer
    {
        get
        {
            if (this.GalaxyHangar == null || ContainsAttachedMothership)
            {
                return null;
            }
            return this.GalaxyHangar.GetComponent<GalaxyHangarCursorTarget>();
        }
    }

    /// <summary>
    /// True as soon as any docked garrison is a fleet whose mothership is attached; this hides the
    /// hangar from GalaxyGarrisons and LinkedContainer, and stops selection syncing.
    /// </summary>
    public bool ContainsAttachedMothership
    {
        get
        {
            for (int i = 0; i < galaxyFleets.Count; i++)
            {
                var fleet = galaxyFleets[i].Garrison as Fleet;
                if (fleet != null)
                {
                    var mothership = Mothership.GetMothershipInFleet(fleet);
                    if (mothership != null && mothership.IsAttached)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// A single automated fleet makes the whole slot refuse selection and highlight through the two
    /// Validate overrides.
    /// </summary>
    public bool ContainsAutomatedFleets
    {
        get
        {
            for (int i = 0; i < this.GalaxyFleets.Count; i++)
            {
                if (this.GalaxyFleets[i].Fleet != null && this.GalaxyFleets[i].Fleet.IsAutomated)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public ReadOnlyCollection<GalaxyFleet> GalaxyFleets
    {
        get
        {
            return this.readOnlyGalaxyFleets ?? (this.readOnlyGalaxyFleets = this.galaxyFleets.AsReadOnly());
        }
    }

    /// <summary>
    /// Yields in this order: docked fleets, then the hangar (only when no attached mothership is
    /// present and it resolves), then the additional fleets. Because it is an iterator, each
    /// enumeration re-evaluates these conditions.
    /// </summary>
    public IEnumerable<GalaxyGarrison> GalaxyGarrisons
    {
        get
        {
            for (int i = 0; i < galaxyFleets.Count; i++)
            {
                yield return galaxyFleets[i];
            }

            if (!ContainsAttachedMothership)
            {
                if (galaxyHangar == null)
                {
                    RetrieveGalaxyHangar();
                }
                if (galaxyHangar != null)
                {
                    yield return galaxyHangar;
                }
            }

            for (int i = 0; i < additionalGalaxyFleets.Count; i++)
            {
                yield return additionalGalaxyFleets[i];
            }
        }
    }

    public FleetDockingDiplomaticGroup DiplomaticGroup { get; set;}

    /// <summary>
    /// Must run before anything that reaches RetrieveGalaxyHangar, which dereferences both Empire
    /// and GameNode; the hangar lookup happens right away.
    /// </summary>
    public void Init(Empire empire, GameNode gameNode)
    {
        this.Empire = empire;
        this.GameNode = gameNode;
        this.RetrieveGalaxyHangar();
    }

    /// <summary>
    /// Duplicates are not checked, so adding the same fleet twice lists and reports it twice.
    /// </summary>
    public void AddFleet(GalaxyFleet galaxyFleet)
    {
        galaxyFleets.Add(galaxyFleet);
        this.OnGalaxyGarrisonsCollectionChanged(CollectionChangeAction.Add, galaxyFleet);
    }

    public void AddAdditionalFleet(GalaxyFleet galaxyFleet)
    {
        
    }

    /// <summary>
    /// Empties both fleet lists but keeps the resolved hangar.
    /// </summary>
    public void ClearFleet()
    {
        galaxyFleets.Clear();
        additionalGalaxyFleets.Clear();
        this.OnGalaxyGarrisonsCollectionChanged(CollectionChangeAction.Refresh, null);
    }

    /// <summary>
    /// Uses the thresholds of GetFirstGalaxyFleetToDisplay: the label must be hidden and the
    /// visibility must reach Visible.
    /// </summary>
    public bool HasAnyGalaxyFleetToDisplay(Empire empire)
    {
        return this.GetFirstGalaxyFleetToDisplay(empire) != null;
    }

    /// <summary>
    /// Counts every docked fleet, whether or not its label is shown, once its visibility for the
    /// empire reaches Known.
    /// </summary>
    public bool HasAnyVisibleGalaxyFleets(Empire empire)
    {
        for (int i = 0; i < galaxyFleets.Count; i++)
        {
            if (galaxyFleets[i].Fleet.Visibility[empire] >= EntityVisibility.Layer.Known)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Among fleets whose label is hidden, it picks the one with the highest GetHighestVisualScore,
    /// rebuilds or clears the mesh, then refreshes the action effects. For example, scores 2 and 5
    /// pick the second fleet, while equal scores keep the earlier one because the comparison is
    /// strict.
    /// </summary>
    public void RefreshVisual()
    {
        // Starting from float.MinValue lets the first candidate win even with a negative score.
        float highestVisualScore = float.MinValue;
        Fleet visualFleet = null;

        for (int i = 0; i < galaxyFleets.Count; i++)
        {
            // The implicit Unity boolean skips entries whose component has been destroyed.
            if (galaxyFleets[i] && !galaxyFleets[i].IsLabelVisible)
            {
                Fleet fleet = galaxyFleets[i].Fleet;
                float currentVisualScore = fleet.GetHighestVisualScore();
                if (currentVisualScore > highestVisualScore)
                {
                    highestVisualScore = currentVisualScore;
                    visualFleet = fleet;
                }
            }
        }

        if (visualFleet != null)
        {
            this.UpdateVisual(visualFleet);
        }
        else
        {
            this.ClearVisual();
        }

        this.RefreshFleetActionVisuals();
    }

    public void RefreshFleetActionVisuals()
    {
        RefreshHonorActionVisuals();
        RefreshTerraformationActionVisual();
    }

    /// <summary>
    /// The object is active only when both label and mesh are visible, while repository
    /// registration follows the label flag against the previous active state. For example, an
    /// inactive slot shown with labelVisible true registers even if meshVisible false keeps it
    /// inactive.
    /// </summary>
    public void SetVisible(bool labelVisible, bool meshVisible)
    {
        bool wasActive = this.gameObject.activeSelf;
        this.gameObject.SetActive(labelVisible && meshVisible);
        // Runs after the activation change, so the honor refresh sees the new active state.
        this.RefreshVisual();
        if (!wasActive && labelVisible)
        {
            var service = Services.GetService<IVisibleDockingSlotRepositoryService>();
            Gui.AssertNotNull(service);
            service.Register(this);
        }
        else if (wasActive && !labelVisible)
        {
            var service = Services.GetService<IVisibleDockingSlotRepositoryService>();
            Gui.AssertNotNull(service);
            service.Unregister(this);
        }
    }

    public override bool ValidateSelection()
    {
        if (ContainsAutomatedFleets)
        {
            return false;
        }
        return base.ValidateSelection();
    }

    public override bool ValidateHighlight()
    {
        if (ContainsAutomatedFleets)
        {
            return false;
        }
        return base.ValidateHighlight();
    }

    /// <summary>
    /// Lets the hangar drive this slot's selection; passing the current Selected as the previous
    /// state means the link-blink step fires only if the slot was not already selected.
    /// </summary>
    public void OnHangarSelectionChanged(bool selected)
    {
        this.OnSelectionChanged(this.Selected, selected);
    }

    /// <summary>
    /// The slot compares greater than any object that is not a slot, null included.
    /// </summary>
    public override int CompareTo(object obj)
    {
        var other = obj as DockingSlotCursorTarget;
        if (other == null)
        {
            return 1;
        }
        return this.CompareTo(other);
    }

    #region IComparable<DockingSlotCursorTarget> Members

    /// <summary>
    /// Orders by creation id only; other must not be null.
    /// </summary>
    public int CompareTo(DockingSlotCursorTarget other)
    {
        return this.comparisonId.CompareTo(other.comparisonId);
    }

    #endregion

    /// <summary>
    /// After this, Empire is null, so the per-frame effect checks in Update return early.
    /// </summary>
    public override void Release()
    {
        if (this.statusColorIndex != -1)
        {
            this.colorEvolutionService.FreeColorSlot(this.statusColorIndex);
            this.statusColorIndex = -1;
        }
        if (this.highlightAndSelectionFeedback != null)
        {
            this.highlightAndSelectionFeedback.Release();
            this.highlightAndSelectionFeedback = null;
        }
        this.colorEvolutionService = null;
        this.galaxyHangar = null;
        this.GameNode = null;
        this.Empire = null;
        this.DestroyRaidSystemFXObject();
        base.Release();
    }

    /// <summary>
    /// Takes the comparison id and reserves a white opaque GPU color slot, whose index UpdateVisual
    /// encodes into renderer colors.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        this.LoadIFN();
        bool firstTime;
        this.comparisonId = comparisonIdGenerator.GetId(this, out firstTime);
        this.colorEvolutionService = Cyrotor.Unity.Graphics.Services.GetService<IGPUColorEvolutionService>(5);
        this.statusColorIndex = this.colorEvolutionService.GetPredefinedColorSlotIndex(PredefinedGPUColor.WhiteOpaque);
    }

    /// <summary>
    /// Frees the color slot only if Release has not already done so; the -1 sentinel prevents a
    /// double free.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (this.statusColorIndex != -1)
        {
            this.colorEvolutionService.FreeColorSlot(this.statusColorIndex);
            this.statusColorIndex = -1;
        }
    }

    protected override void OnHighlightChanged(bool previouslyHighlighted, bool highlighted)
    {
        base.OnHighlightChanged(previouslyHighlighted, highlighted);
        // LoadIFN only checks a flag after the first call, so calling it from each handler is
        // cheap.
        this.LoadIFN();
        if (highlighted)
        {
            this.AddMouseKey(ClassNameMouseKey);
        }
        else
        {
            this.RemoveMouseKeyAdded();
        }
        if (this.highlightAndSelectionFeedback)
        {
            this.highlightAndSelectionFeedback.Highlighted = highlighted;
        }
    }

    protected override void OnSelectionChanged(bool previouslySelected, bool selected)
    {
        base.OnSelectionChanged(previouslySelected, selected);
        this.LoadIFN();
        if (this.highlightAndSelectionFeedback)
        {
            this.highlightAndSelectionFeedback.Selected = selected;
        }
        if (previouslySelected == false && selected)
        {
            var playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();

            // The null-conditional chain gives -1 when the service, controller or empire is
            // missing; the check below requires the index to be at least 0, so two unknown indices
            // (-1 and -1) never count as a match.
            int activePlayerIndex = playerControllerRepositoryService?.ActivePlayerController?.Empire?.Index ?? -1;
            int activeEmpireIndex = this.Empire?.Index ?? -1;
            GameNode thisGameNode = this.GameNode;

            // while selecting a pist on the universe
            // if pist is from the active empire,
            // then signal unexplored GalaxyLinks that they should blink
            if (activeEmpireIndex == activePlayerIndex
                && thisGameNode != null
                && thisGameNode.Links != null
                && activeEmpireIndex >= 0)
            {
                var links = thisGameNode.Links;
                var linkCount = links.Count;
                for (int linkIndex = 0; linkIndex < linkCount; linkIndex++)
                {
                    var link = links[linkIndex];
                    var extremityNode1 = link.ExtremityNode1;
                    var extremityNode2 = link.ExtremityNode2;

                    // A link counts as explored only when neither endpoint is Unrevealed for the
                    // active empire, so one unrevealed end is enough to make it blink.
                    bool isExplored = extremityNode1.Exploration[activeEmpireIndex] != EntityExploration.State.Unrevealed &&
                                      extremityNode2.Exploration[activeEmpireIndex] != EntityExploration.State.Unrevealed;


                    // if it is not already explored
                    if (!isExplored)
                    {
                        // Links with no GalaxyLink view are skipped.
                        var galaxyLink = GalaxyEntity.GetGalaxyEntity(link) as GalaxyLink;
                        if (galaxyLink != null)
                        {
                            galaxyLink.RequestBlink();
                        }
                    }
                }
            }
        }

        // The hangar follows this slot's selection only while it is reachable, and it is notified
        // only when its state differs.
        if (this.GalaxyHangar != null && !this.ContainsAttachedMothership)
        {
            var hangarCursorTarget = this.GalaxyHangar.GetComponent<GalaxyHangarCursorTarget>();
            if (hangarCursorTarget.Selected != selected)
            {
                hangarCursorTarget.OnDockingSlotSelectionChanged(selected);
            }
        }
    }

    /// <summary>
    /// Effect states are polled every frame instead of being driven by fleet events.
    /// </summary>
    protected virtual void Update()
    {
        this.UpdateRaidSystemFXState();
        this.UpdateRootSystemFXState();
        this.UpdateCitadelFXState();
    }

    /// <summary>
    /// Finds the hangar through DepartmentOfDefense at the node position, then maps its GUID to the
    /// spawned game object; any failing step leaves galaxyHangar null, so GalaxyHangar retries on
    /// its next access.
    /// </summary>
    private void RetrieveGalaxyHangar()
    {
        var department = this.Empire.GetAgency<DepartmentOfDefense>();
        if (department != null)
        {
            var hangar = department.GetHangar(this.GameNode.NodePosition);
            if (hangar != null)
            {
                var galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
                GameObject hangarGameObject;
                if (galaxyEntityFactoryService.TryGetValue(hangar.GUID, out hangarGameObject))
                {
                    this.galaxyHangar = hangarGameObject.GetComponent<GalaxyGarrison>();
                }
            }
        }
    }

    private void OnGalaxyGarrisonsCollectionChanged(CollectionChangeAction changeAction, object element)
    {
        if (this.GalaxyGarrisonsCollectionChanged != null)
        {
            this.GalaxyGarrisonsCollectionChanged(this, new CollectionChangeEventArgs(changeAction, element));
        }
    }

    private void LoadIFN()
    {
        if (!this.loaded)
        {
            this.highlightAndSelectionFeedback = this.selectorGameObject.GetComponent<GalaxyHighlightAndSelectionFeedback>();
            this.loaded = true;
        }
    }

    /// <summary>
    /// Returns the first match in list order, not the best-scoring one.
    /// </summary>
    private GalaxyFleet GetFirstGalaxyFleetToDisplay(Empire empire)
    {
        for (int i = 0; i < galaxyFleets.Count; i++)
        {
            var galaxyFleet = galaxyFleets[i];
            if (!galaxyFleet.IsLabelVisible && galaxyFleet.Fleet.Visibility.GetLayer(empire) >= EntityVisibility.Layer.Visible)
            {
                return galaxyFleets[i];
            }
        }
        return null;
    }

    private void ClearVisual()
    {
        if (this.visualObject != null)
        {
            UnityEngine.Object.DestroyImmediate(this.visualObject);
            this.visualObject = null;
        }
        // Resetting the prefab forces the next UpdateVisual to rebuild, even when the same prefab
        // resolves.
        this.visualPrefab = null;
    }

    /// <summary>
    /// Rebuilds the instance only when the resolved prefab changes, but reapplies the encoded info
    /// and empire glow to every DashedMeshRenderer on each call.
    /// </summary>
    private void UpdateVisual(IGameEntity gameEntity)
    {
        View.AssertNotNull(gameEntity);

        var galaxyEntityMappingService = Services.GetService<IGalaxyEntityMappingService>();
        View.AssertNotNull(galaxyEntityMappingService);

        var galaxyEntityMappingOverride = gameEntity as IGalaxyEntityMappingOverride;
        InterpreterContext interpreterContext = null;
        // The resolved context feeds the prefab lookup and stays null when the override resolves
        // none.
        galaxyEntityMappingOverride.TryResolve(out interpreterContext);

        GameObject prefab = galaxyEntityMappingService.GetPrefab(gameEntity, DockingSlotCursorTarget.DockedFleetMapping, interpreterContext);

        // When the prefab is unchanged, the existing instance is kept; when it resolves to null,
        // the slot is left without a mesh.
        if (prefab != this.visualPrefab)
        {
            if (this.visualObject != null)
            {
                UnityEngine.Object.DestroyImmediate(this.visualObject);
                this.visualObject = null;
            }
            this.visualPrefab = prefab;
            if (this.visualPrefab != null)
            {
                this.visualObject = UnityEngine.Object.Instantiate(this.visualPrefab);
                this.visualObject.name = galaxyEntityMappingService.LastInstanciedObjectAssetName;

                var transform = this.visualObject.transform;
                transform.parent = this.transform;
                transform.localPosition = Vector3.zero;
                transform.localRotation = UnityEngine.Quaternion.identity;
                // Non-fleet entities keep scale 1; a fleet with a ScaleMultiplier of 1.5 gets a
                // uniform local scale of 1.5.
                var scale = 1.0f;
                if (gameEntity is Fleet)
                {
                    var fleet = (Fleet)gameEntity;
                    scale = fleet.GetPropertyValue(SimulationProperties.Fleet.ScaleMultiplier);
                }
                transform.localScale = (Vector3.one * scale);
            }
        }

        var invisible = false;
        if (gameEntity is Fleet)
        {
            var fleet = (Fleet)gameEntity;
            invisible = fleet.IsInvisible;
        }

        Empire empire = this.Empire;
        Color empireColor = Color.white;
        if (empire != null)
        {
            empireColor = empire.Color;
        }

        #region Fleet information encoded in MaterialPropertyBlock
        // Splits statusColorIndex into its low byte (red) and its second byte (green); for
        // example, index 300 gives red 44 and green 1. Blue is 0 for an invisible fleet and 1
        // otherwise, alpha is 0, and bits above the second byte are dropped.
        int transformCodeR = 255;
        int transformCodeG = 65280;
        byte transformCodeB = (byte)(invisible ? 0 : 1);
        UnityEngine.Color32 transformCode = new UnityEngine.Color32(
            (byte)(this.statusColorIndex & transformCodeR),
            (byte)((this.statusColorIndex & transformCodeG) >> 8),
            transformCodeB,
            0);
        #endregion

        if (this.visualObject != null)
        {
            // Passing true also includes renderers on inactive children.
            var dashedMeshRenderers = this.visualObject.GetComponentsInChildren<DashedMeshRenderer>(true);
            for (int i = 0; i < dashedMeshRenderers.Length; i++)
            {
                dashedMeshRenderers[i].MaterialPropertyBlock.SetColor(GalaxyFleet.EncodedInfoColorMaterialPropertyId, transformCode);
                dashedMeshRenderers[i].MaterialPropertyBlock.SetColor(DashedMeshRenderer.GlowColorMaterialPropertyId, empireColor);
            }
        }                        
    }
}
