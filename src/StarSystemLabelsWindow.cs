/*
 * Places one label over each star system of the galaxy and keeps those labels matched to the
 * camera, the culling state and what the player's empire can see. Game nodes are sorted and paired
 * by index with pooled label instances, so every per-node loop reads starSystemLabels[i] for
 * gameNodes[i]. On every update where the camera has moved, each label is culled from its galaxy
 * node's visibility, then shown or hidden for LookingEmpire, then positioned. Events from the
 * player's departments and from the game services only mark the shown labels dirty. OnGameCreated
 * must run before the update loop, and OnGameReleasing unbinds everything and stops it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.View;
using UnityEngine;

public class StarSystemLabelsWindow : GuiWindow
{
    /// <summary>
    /// Template copied by InstantiateLabel for each label that is added to the pool.
    /// </summary>
    public UnityEngine.Transform StarSystemLabelPrefab;
    public float StarPoleBottomOffsetFactor;
    public float LabelHeightFactor;
    public float MaximumPoleHeight;
    /// <summary>
    /// Authored at a base resolution, like the other layout values here; the matching Real*
    /// property scales it for the current display.
    /// </summary>
    public float MinimumLabelWidth = 42f;
    public float MaximumLabelWidth = 84f;
    public float OffsetDueToMinorFactionButton = 24f;
    public float OffsetDueToHackingBeaconButton = 24f;

    /// <summary>
    /// Pool of labels that is reused across games. It only grows, so it can hold more labels than
    /// the current game has nodes.
    /// </summary>
    private List<StarSystemLabel> starSystemLabels = new List<StarSystemLabel>();
    /// <summary>
    /// The galaxy's nodes, in the order given by StarSystemLabelComparer. The index of a node is
    /// also the index of its label.
    /// </summary>
    private List<GameNode> gameNodes = new List<GameNode>();
    private Cyrotor.WeakReference<ICameraService> cameraService;
    /// <summary>
    /// Camera position seen by the last processed update. SpecificUpdate compares against it so
    /// culling reruns only when the camera moves.
    /// </summary>
    private Vector3 previousCameraPosition = Vector3.zero;
    private Cyrotor.WeakReference<IEncounterRepositoryService> privateEncounterRepositoryService;
    private Cyrotor.WeakReference<ILayerService> privateLayerService;
    private IPiratesManagementService privatePirateService;
    private DepartmentOfScience privatePlayerDepartmentOfScience;
    private DepartmentOfCommerce privatePlayerDepartmentOfCommerce;
    private DepartmentOfTheTreasury privatePlayerDepartmentOfTheTreasury;
    private DepartmentOfForeignAffairs privateDepartmentOfForeignAffairs;
    private DepartmentOfInternalAffairs privateDepartmentOfInternalAffairs;
    /// <summary>
    /// Set once the game is released so that SpecificUpdate stops touching labels and services.
    /// Cleared at the end of OnGameCreated, after every service wait has finished.
    /// </summary>
    private bool gameHasBeenReleased = false;
    private GuiBlurBackground[] blurs;

    public MajorEmpire LookingEmpire
    {
        get;
        private set;
    }
    public float RealStarPoleBottomOffsetFactor
    {
        get
        {
            // Recomputed on each read, so it follows changes to the upscale factor. With a factor
            // of 2, a field value of 0.5 reads as 1.0.
            return this.StarPoleBottomOffsetFactor * AgeUtils.CurrentUpscaleFactor();
        }
    }
    public float RealLabelHeightFactor
    {
        get
        {
            return this.LabelHeightFactor * AgeUtils.CurrentUpscaleFactor();
        }
    }
    public float RealMaximumPoleHeight
    {
        get
        {
            return this.MaximumPoleHeight * AgeUtils.CurrentUpscaleFactor();
        }
    }
    public float RealMinimumLabelWidth
    {
        get
        {
            // For example, the default 42 with an upscale factor of 2 gives 84.
            return this.MinimumLabelWidth * AgeUtils.CurrentUpscaleFactor();
        }
    }
    public float RealMaximumLabelWidth
    {
        get
        {
            return this.MaximumLabelWidth * AgeUtils.CurrentUpscaleFactor();
        }
    }
    public float RealOffsetDueToMinorFactionButton
    {
        get
        {
            return this.OffsetDueToMinorFactionButton * AgeUtils.CurrentUpscaleFactor();
        }
    }
    public float RealOffsetDueToHackingBeaconButton
    {
        get
        {
            return this.OffsetDueToHackingBeaconButton * AgeUtils.CurrentUpscaleFactor();
        }
    }
    public StaticString CurrentLayerDescriptor
    {
        get;
        private set;
    }
    public DepartmentOfScience PlayerDepartmentOfScience
    {
        get
        {
            return this.privatePlayerDepartmentOfScience;
        }
        set
        {
            // Detaches from the previous department before attaching the new one, so no handler is
            // registered twice and the old department can no longer mark labels dirty. Assigning
            // null only detaches.
            if (this.privatePlayerDepartmentOfScience != null)
            {
                this.privatePlayerDepartmentOfScience.TechnologyUnlocked -= this.DepartmentOfScience_TechnologyUnlocked;
            }
            this.privatePlayerDepartmentOfScience = value;
            if (this.privatePlayerDepartmentOfScience != null)
            {
                this.privatePlayerDepartmentOfScience.TechnologyUnlocked += this.DepartmentOfScience_TechnologyUnlocked;
            }
        }
    }
    public DepartmentOfCommerce PlayerDepartmentOfCommerce
    {
        get
        {
            return this.privatePlayerDepartmentOfCommerce;
        }
        set
        {
            // Both commerce events are moved together, so the window listens to them from one
            // department at a time.
            if (this.privatePlayerDepartmentOfCommerce != null)
            {
                this.privatePlayerDepartmentOfCommerce.TradingCompanyCollectionChange -= this.DepartmentOfCommerce_TradingCompanyCollectionChange;
                this.privatePlayerDepartmentOfCommerce.TradingCompanyStructureCollectionChanged -= this.DepartmentOfCommerce_TradingCompanyStructureCreated;
            }
            this.privatePlayerDepartmentOfCommerce = value;
            if (this.privatePlayerDepartmentOfCommerce != null)
            {
                this.privatePlayerDepartmentOfCommerce.TradingCompanyCollectionChange += this.DepartmentOfCommerce_TradingCompanyCollectionChange;
                this.privatePlayerDepartmentOfCommerce.TradingCompanyStructureCollectionChanged += this.DepartmentOfCommerce_TradingCompanyStructureCreated;
            }
        }
    }
    public DepartmentOfTheTreasury PlayerDepartmentOfTheTreasury
    {
        get
        {
            return this.privatePlayerDepartmentOfTheTreasury;
        }
        set
        {
            if (this.privatePlayerDepartmentOfTheTreasury != null)
            {
                this.privatePlayerDepartmentOfTheTreasury.ResourcePropertyChange -= this.DepartmentOfTheTreasury_ResourcePropertyChange;
                this.privatePlayerDepartmentOfTheTreasury.ResourceCollectionPassEnded -= this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }
            this.privatePlayerDepartmentOfTheTreasury = value;
            if (this.privatePlayerDepartmentOfTheTreasury != null)
            {
                this.privatePlayerDepartmentOfTheTreasury.ResourcePropertyChange += this.DepartmentOfTheTreasury_ResourcePropertyChange;
                this.privatePlayerDepartmentOfTheTreasury.ResourceCollectionPassEnded += this.DepartmentOfTheTreasury_ResourceCollectionPassEnded;
            }
        }
    }

    public DepartmentOfForeignAffairs PlayerDepartmentOfForeignAffairs
    {
        get
        {
            return this.privateDepartmentOfForeignAffairs;
        }
        set
        {
            if (this.privateDepartmentOfForeignAffairs != null)
            {
                this.privateDepartmentOfForeignAffairs.DiplomaticRelationStateChange -= this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
            }
            this.privateDepartmentOfForeignAffairs = value;
            if (this.privateDepartmentOfForeignAffairs != null)
            {
                this.privateDepartmentOfForeignAffairs.DiplomaticRelationStateChange += this.DepartmentOfForeignAffairs_DiplomaticRelationStateChange;
            }
        }
    }

    public DepartmentOfInternalAffairs PlayerDepartmentOfInternalAffairs
    {
        get
        {
            return this.privateDepartmentOfInternalAffairs;
        }
        set
        {
            if (this.privateDepartmentOfInternalAffairs != null)
            {
                // The handler sits on the department's quest journal and not on the department, so
                // the old journal is detached before the reference is replaced.
                this.privateDepartmentOfInternalAffairs.QuestJournal.JournalChange -= this.DepartmentOfInternalAffairs_QuestJournalChange;
            }
            this.privateDepartmentOfInternalAffairs = value;
            if (this.privateDepartmentOfInternalAffairs != null)
            {
                this.privateDepartmentOfInternalAffairs.QuestJournal.JournalChange += this.DepartmentOfInternalAffairs_QuestJournalChange;
            }
        }
    }
    private Cyrotor.WeakReference<IEncounterRepositoryService> EncounterRepositoryService
    {
        get
        {
            return this.privateEncounterRepositoryService;
        }
        set
        {
            // Detaching is only possible while the weak reference still reaches its service. If
            // the target is gone there is nothing to detach.
            if (this.privateEncounterRepositoryService != null && this.privateEncounterRepositoryService.Target != null)
            {
                this.privateEncounterRepositoryService.Target.EncounterRepositoryChange -= this.EncounterRepository_EncounterRepositoryChange;
            }
            this.privateEncounterRepositoryService = value;
            if (this.privateEncounterRepositoryService != null && this.privateEncounterRepositoryService.Target != null)
            {
                this.privateEncounterRepositoryService.Target.EncounterRepositoryChange += this.EncounterRepository_EncounterRepositoryChange;
            }
        }
    }
    private Cyrotor.WeakReference<ILayerService> LayerService
    {
        get
        {
            return this.privateLayerService;
        }
        set
        {
            // Same detach/attach pattern as EncounterRepositoryService. Setting null here is how
            // OnGameReleasing stops layer notifications.
            if (this.privateLayerService != null && this.privateLayerService.Target != null)
            {
                this.privateLayerService.Target.LayerDescriptorChanged -= this.LayerService_LayerDescriptorChanged;
            }
            this.privateLayerService = value;
            if (this.privateLayerService != null && this.privateLayerService.Target != null)
            {
                this.privateLayerService.Target.LayerDescriptorChanged += this.LayerService_LayerDescriptorChanged;
            }
        }
    }

    private IPiratesManagementService PirateService
    {
        get
        {
            return this.privatePirateService;
        }
        set
        {
            // Holds a strong reference rather than a weak one, unlike the other two services, and
            // follows the same detach-then-attach order.
            if (this.privatePirateService != null)
            {
                this.privatePirateService.MarksByEmpireCollectionChanged -= this.PirateService_MarksByEmpireCollectionChanged;
            }
            this.privatePirateService = value;
            if (this.privatePirateService != null)
            {
                this.privatePirateService.MarksByEmpireCollectionChanged += this.PirateService_MarksByEmpireCollectionChanged;
            }
        }
    }

    protected override IEnumerator Load()
    {
        yield return base.Load();
        // Waits until the camera service exists. SpecificUpdate and
        // RefreshLabelsVisibilityAndPosition read its Camera through this reference.
        yield return Gui.WaitForServiceThenAssignWeakRef<ICameraService>((Cyrotor.WeakReference<ICameraService> serviceWeakRef) =>
        {
            this.cameraService = serviceWeakRef;
        });
        // The blur backgrounds are collected once here and then switched on and off in OnBeginShow
        // and OnBeginHide.
        this.blurs = this.GetComponentsInChildren<GuiBlurBackground>();
    }

    protected override void Unload()
    {
        this.cameraService = null;
        base.Unload();
    }

    protected override IEnumerator OnGameCreated()
    {
        yield return base.OnGameCreated();

        // Rebuilds the node list from scratch, so calling this for a new game replaces the nodes
        // of the previous one.
        this.gameNodes.Clear();
        for (int i = 0; i < Gui.Game.Galaxy.GameNodes.Length; i++)
        {
            this.gameNodes.Add(Gui.Game.Galaxy.GameNodes[i]);
        }
        // Sorts by descending galaxy Y before pairing, which fixes which label instance serves
        // which node.
        this.gameNodes.Sort(new StarSystemLabelsWindow.StarSystemLabelComparer());
        for (int i = 0; i < this.gameNodes.Count; i++)
        {
            // Creates labels only when the pool is smaller than the node count. After this loop
            // the pool covers every index of gameNodes, which the later loops rely on.
            if (i >= this.starSystemLabels.Count)
            {
                this.InstantiateLabel();
            }
            this.starSystemLabels[i].Parent = this;
            this.starSystemLabels[i].BindStarSystemNode(this.gameNodes[i]);
            // Each label starts hidden. The first culling pass decides which ones to show.
            this.starSystemLabels[i].Hide();
        }
        // The three services are attached only after the labels are bound, so their handlers
        // always find labels paired with nodes.
        yield return Gui.WaitForServiceThenAssignWeakRef<IEncounterRepositoryService>((Cyrotor.WeakReference<IEncounterRepositoryService> serviceWeakRef) =>
        {
            this.EncounterRepositoryService = serviceWeakRef;
        });
        yield return Gui.WaitForServiceThenAssignWeakRef<ILayerService>((Cyrotor.WeakReference<ILayerService> serviceWeakRef) =>
        {
            this.LayerService = serviceWeakRef;
        });
        yield return Gui.WaitForServiceThenAssign<IPiratesManagementService>((IPiratesManagementService service) =>
        {
            this.PirateService = service;
        });
        this.gameHasBeenReleased = false;
    }

    protected override void OnGameReleasing()
    {
        // Unbinds every pooled label, including any left over beyond the current node count.
        for (int i = 0; i < this.starSystemLabels.Count; i++)
        {
            this.starSystemLabels[i].UnbindStarSystemNode();
        }
        // With the node list empty, every per-node loop becomes a no-op until the next game is
        // created.
        this.gameNodes.Clear();
        this.LayerService = null;
        this.EncounterRepositoryService = null;
        this.PirateService = null;
        // Set before base.OnGameReleasing so that an update arriving during release returns early.
        this.gameHasBeenReleased = true;
        base.OnGameReleasing();
    }
    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        for (int i = 0; i < this.blurs.Length; i++)
        {
            this.blurs[i].AgeTransform.Visible = true;
        }
        // Marks the window dirty so that culling, visibility and content are recomputed for the
        // newly shown window.
        this.Dirty = true;
    }
    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);
        for (int i = 0; i < this.blurs.Length; i++)
        {
            this.blurs[i].AgeTransform.Visible = false;
        }
        // Every label is marked culled out first, so the refresh that follows hides all of them no
        // matter what the empire can see.
        this.MarkLabelsCulledOut();
        this.RefreshLabelsVisibilityAndPosition();
    }
    protected override void Refresh()
    {
        base.Refresh();
        // Order matters here. Culling sets CulledIn, visibility then uses CulledIn to decide
        // Shown, and RefreshLabelsContent only dirties labels that are Shown.
        this.MarkLabelsCulling();
        this.RefreshLabelsVisibilityAndPosition();
        this.RefreshLabelsContent();
    }
    protected override void SpecificUpdate()
    {
        if (this.gameHasBeenReleased)
        {
            return;
        }
        base.SpecificUpdate();
        // Only a change in the camera's position triggers the culling and visibility pass. Content
        // is not refreshed on camera movement.
        Vector3 position = this.cameraService.Target.Camera.transform.position;
        if (this.previousCameraPosition == position)
        {
            return;
        }
        this.previousCameraPosition = position;
        this.MarkLabelsCulling();
        this.RefreshLabelsVisibilityAndPosition();
    }
    private void RefreshLabelsVisibilityAndPosition()
    {
        for (int i = 0; i < this.gameNodes.Count; i++)
        {
            StarSystemLabel starSystemLabel = this.starSystemLabels[i];
            // A culled-out label is hidden even when the empire can see its system. A culled-in
            // label still needs the looking empire's visibility before it appears.
            if (!starSystemLabel.CulledIn)
            {
                starSystemLabel.Hide();
            }
            else
            {
                starSystemLabel.ShowOrHideIfVisibleByEmpire(this.LookingEmpire);
                if (starSystemLabel.Shown)
                {
                    // Screen position is only computed for labels that ended up shown.
                    starSystemLabel.RefreshPositionAndSize(this.cameraService.Target.Camera);
                }
            }
        }
    }
    private void RefreshLabelsContent()
    {
        for (int i = 0; i < this.gameNodes.Count; i++)
        {
            // Guards the index pairing: if there are fewer labels than nodes, the rest are skipped
            // and a warning is logged.
            if (i >= this.starSystemLabels.Count)
            {
                Gui.LogWarning("Not enough star system labels to handle all game nodes.");
                break;
            }
            // Hidden labels are not marked dirty, so their content is refreshed when they become
            // shown instead.
            if (this.starSystemLabels[i].Shown)
            {
                this.starSystemLabels[i].Dirty = true;
            }
        }
    }
    private void MarkLabelsCulling()
    {
        IGalaxyEntityFactoryService service = Cyrotor.Unity.Framework.Services.GetService<IGalaxyEntityFactoryService>();
        // Without the factory service the culling flags are left as they were, so labels keep
        // their previous visibility.
        if (service == null)
        {
            return;
        }
        int count = this.gameNodes.Count;
        for (int i = 0; i < count; i++)
        {
            StarSystemLabel starSystemLabel = this.starSystemLabels[i];
            bool culledIn = false;
            GameObject gameObject;
            // The node's scene object is found by GUID. If there is no object, or it has no
            // GalaxyNode component, culledIn stays false and the label is hidden.
            service.TryGetValue(starSystemLabel.GameNode.GUID, out gameObject);
            GalaxyNode galaxyNode = (gameObject != null) ? gameObject.GetComponent<GalaxyNode>() : null;
            if (galaxyNode != null)
            {
                // The galaxy node's own culling visibility becomes the label's CulledIn flag.
                culledIn = ((IGalaxyEntityWithCulling)galaxyNode).Visible;
            }
            starSystemLabel.CulledIn = culledIn;
        }
    }

    private void MarkLabelsCulledOut()
    {
        for (int i = 0; i < this.gameNodes.Count; i++)
        {
            StarSystemLabel starSystemLabel = this.starSystemLabels[i];
            starSystemLabel.CulledIn = false;
        }
    }
    private StarSystemLabel InstantiateLabel()
    {
        // The new label is appended, so its index is the next node index to be paired in
        // OnGameCreated.
        StarSystemLabel starSystemLabel = base.AgeTransform.InstantiateChild<StarSystemLabel>(this.StarSystemLabelPrefab, "Child");
        this.starSystemLabels.Add(starSystemLabel);
        return starSystemLabel;
    }
    private void OnPlayerEmpireChanged(Empire playerEmpire)
    {
        // Every department is cleared first, so each one detaches its handlers from the previous
        // empire even when the new empire is not a MajorEmpire.
        this.PlayerDepartmentOfScience = null;
        this.PlayerDepartmentOfCommerce = null;
        this.PlayerDepartmentOfTheTreasury = null;
        this.PlayerDepartmentOfForeignAffairs = null;
        this.PlayerDepartmentOfInternalAffairs = null;
        // A non-major empire gives a null LookingEmpire and leaves all departments null.
        // Visibility checks then run against null.
        this.LookingEmpire = (playerEmpire as MajorEmpire);
        if (this.LookingEmpire != null)
        {
            this.PlayerDepartmentOfScience = this.LookingEmpire.GetAgency<DepartmentOfScience>();
            this.PlayerDepartmentOfCommerce = this.LookingEmpire.GetAgency<DepartmentOfCommerce>();
            this.PlayerDepartmentOfTheTreasury = this.LookingEmpire.GetAgency<DepartmentOfTheTreasury>();
            this.PlayerDepartmentOfForeignAffairs = this.LookingEmpire.GetAgency<DepartmentOfForeignAffairs>();
            this.PlayerDepartmentOfInternalAffairs = this.LookingEmpire.GetAgency<DepartmentOfInternalAffairs>();
            this.Dirty = true;
        }
        // Runs whether or not the new empire is major, so every pooled label rebuilds its own
        // colonized-system list.
        for (int i = 0; i < this.starSystemLabels.Count; i++)
        {
            this.starSystemLabels[i].RebuildColonizedStarSystemsListIFN();
        }
    }
    private void LayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
    {
        // Stored so the current layer can be read later. Only labels shown right now are notified
        // of the change.
        this.CurrentLayerDescriptor = e.TargetLayerDescriptor;
        for (int i = 0; i < this.gameNodes.Count; i++)
        {
            if (this.starSystemLabels[i].Shown)
            {
                this.starSystemLabels[i].OnLayerDescriptorChanged(this.CurrentLayerDescriptor);
            }
        }
    }
    private void PirateService_MarksByEmpireCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        // Only pirate attack actions matter here. Any other element, and any action besides Add or
        // Remove, is ignored.
        AttackSystemPirateDiplomaticAction attackSystemPirateDiplomaticAction = e.Element as AttackSystemPirateDiplomaticAction;
        if (attackSystemPirateDiplomaticAction == null)
        {
            return;
        }
        if (e.Action == CollectionChangeAction.Add)
        {
            // On Add, only the label whose main colonized system is the attack's target colony is
            // marked dirty. The search stops at the first GUID match, even if that label is
            // hidden.
            ColonizedStarSystem targetColony = attackSystemPirateDiplomaticAction.GetTargetColony();
            if (targetColony != null)
            {
                for (int i = 0; i < this.gameNodes.Count; i++)
                {
                    if (i >= this.starSystemLabels.Count)
                    {
                        Gui.LogWarning("Not enough star system labels to handle all game nodes.");
                        break;
                    }
                    if (this.starSystemLabels[i].MainColonizedStarSystem != null)
                    {
                        if (this.starSystemLabels[i].MainColonizedStarSystem.GUID == targetColony.GUID)
                        {
                            if (this.starSystemLabels[i].Shown)
                            {
                                this.starSystemLabels[i].Dirty = true;
                            }
                            break;
                        }
                    }
                }
            }
        }
        else if (e.Action == CollectionChangeAction.Remove)
        {
            // On Remove, the removed mark's target is not looked up. Every shown label whose
            // pirate mark group is visible is marked dirty, so each one redraws its marks.
            for (int i = 0; i < this.gameNodes.Count; i++)
            {
                if (i >= this.starSystemLabels.Count)
                {
                    Gui.LogWarning("Not enough star system labels to handle all game nodes.");
                    break;
                }
                if (this.starSystemLabels[i].MainColonizedStarSystem != null)
                {
                    if (this.starSystemLabels[i].Shown)
                    {
                        if (this.starSystemLabels[i].PirateMarkGroup.Visible)
                        {
                            this.starSystemLabels[i].Dirty = true;
                        }
                    }
                }
            }
        }
    }
    private void EncounterRepository_EncounterRepositoryChange(object sender, EncounterRepositoryChangeEventArgs e)
    {
        Encounter encounter;
        // Encounters that are no longer in the repository are ignored.
        if (this.EncounterRepositoryService.Target.TryGetValue((GameEntityGUID)e.EncounterGUID, out encounter))
        {
            for (int i = 0; i < this.gameNodes.Count; i++)
            {
                // The match is on the encounter's orbit GUID against the node GUID. The loop stops
                // only once a shown matching label has been marked dirty.
                if (this.starSystemLabels[i].GameNode.GUID == encounter.Orbit.GUID)
                {
                    if (this.starSystemLabels[i].Shown)
                    {
                        this.starSystemLabels[i].Dirty = true;
                        break;
                    }
                }
            }
        }
    }
    private void DepartmentOfScience_TechnologyUnlocked(object sender, ConstructibleElement e)
    {
        // Each of these department handlers does the same thing: it marks every shown label dirty,
        // so each one can re-evaluate its content.
        this.RefreshLabelsContent();
    }
    private void DepartmentOfCommerce_TradingCompanyCollectionChange(object sender, TradingCompanyCollectionChangeEventArgs e)
    {
        this.RefreshLabelsContent();
    }
    private void DepartmentOfCommerce_TradingCompanyStructureCreated(object sender, TradingCompanyStructureCollectionChangedEventArgs e)
    {
        this.RefreshLabelsContent();
    }
    private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs eventArgs)
    {
        this.RefreshLabelsContent();
    }
    private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
    {
        this.RefreshLabelsContent();
    }
    private void DepartmentOfForeignAffairs_DiplomaticRelationStateChange(object sender, DiplomaticRelationStateChangeEventArgs e)
    {
        this.RefreshLabelsContent();
    }
    private void DepartmentOfInternalAffairs_QuestJournalChange(object sender, QuestJournalChangeEventArgs e)
    {
        this.RefreshLabelsContent();
    }
    private void OnApplyHighDefinition(float scale)
    {
        // Marks the window dirty after a change of display scale, so the scaled Real* sizes are
        // applied again.
        this.Dirty = true;
    }
    private class StarSystemLabelComparer : IComparer<GameNode>
    {
        public StarSystemLabelComparer()
        {
        }
        public int Compare(GameNode left, GameNode right)
        {
            GalaxyPosition galaxyPosition = left.GalaxyPosition;
            // The CompareTo result is negated, so a higher Y sorts first. For example, left.Y = 5
            // and right.Y = 2 gives 5.CompareTo(2) = 1, negated to -1, which puts left before
            // right.
            return -galaxyPosition.Y.CompareTo(right.GalaxyPosition.Y);
        }
    }
}
