/*
 * Draws a diplomacy label over each galaxy node in the scan view and keeps the labels current
 * while the view is open. OnGameCreated builds a pool of labels, binds label i to game node i and
 * hides them all. Events from foreign affairs, the encounter repository and the inspected empire
 * only set Dirty flags, so rebuilding waits for the next Refresh. Refresh marks shown labels
 * dirty, then recomputes each label's visibility for the player empire and places the shown ones
 * with the scan camera. SpecificUpdate repeats that placement whenever the camera moves, and
 * OnGameReleasing unbinds and destroys every label.
 */
#region #USINGS

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using Object = UnityEngine.Object;
using Cyrotor.Unity.Audio;

#endregion

public class DiplomacyScanViewWindow : GuiLayeredScanViewWindow
{
    #region Editor Data

    /// <summary>
    /// Prefab cloned once per game node by InstantiateNodeLabel.
    /// </summary>
    public Transform ScanViewDiplomacyLabelPrefab;

    /// <summary>
    /// Parent of every label; DestroyAllNodeLabels clears it by destroying its children.
    /// </summary>
    public AgeTransform NodeLabelsContainer;

    public float StarPoleBottomOffsetFactor;
    /// <summary>
    /// Inspector value scaled by the current upscale factor; for example, 0.5 with a factor of 2
    /// returns 1.0.
    /// </summary>
    public float RealStarPoleBottomOffsetFactor
    {
        get { return this.StarPoleBottomOffsetFactor * AgeUtils.CurrentUpscaleFactor(); }
    }

    public float LabelHeightFactor;
    /// <summary>
    /// Label height factor scaled the same way as the star pole offset.
    /// </summary>
    public float RealLabelHeightFactor
    {
        get { return this.LabelHeightFactor * AgeUtils.CurrentUpscaleFactor(); }
    }

    public float MaximumPoleHeight;
    /// <summary>
    /// Pole height cap scaled by the upscale factor, so the cap grows with the upscaled interface.
    /// </summary>
    public float RealMaximumPoleHeight
    {
        get { return this.MaximumPoleHeight * AgeUtils.CurrentUpscaleFactor(); }
    }

    #endregion

    #region Fields

    /// <summary>
    /// Raised by the WatchingEmpire setter, which calls it directly, so a handler must be attached
    /// before that setter runs, including the call in OnBeginShow.
    /// </summary>
    public EventHandler WatchingEmpireChange;

    private DepartmentOfForeignAffairs privateDepartmentOfForeignAffairs;

    /// <summary>
    /// Label pool indexed like GameNodes: the label at index i is bound to GameNodes[i].
    /// </summary>
    private List<ScanViewDiplomacyLabel> scanViewDiplomacyLabels = new List<ScanViewDiplomacyLabel>();

    /// <summary>
    /// Assigned in Load once the camera service exists and cleared in Unload; SpecificUpdate and
    /// the positioning pass read its Target.
    /// </summary>
    private Cyrotor.WeakReference<ICameraService> cameraService;

    private Cyrotor.WeakReference<IEncounterRepositoryService> privateEncounterRepositoryService;

    /// <summary>
    /// Cache for the GameNodes property, reset on release so the next game reads its own galaxy.
    /// </summary>
    private GameNode[] privateGameNodes;

    private Empire privateInspectedEmpire;

    /// <summary>
    /// Last camera position seen by SpecificUpdate; labels are repositioned only when it changes.
    /// </summary>
    private Vector3 previousCameraPosition = Vector3.zero;

    #endregion

    #region Properties

    public DepartmentOfForeignAffairs DepartmentOfForeignAffairs
    {
        get
        {
            return this.privateDepartmentOfForeignAffairs;
        }

        // The handler is moved from the old agency to the new one, so at most one agency can mark
        // this window dirty; assigning null detaches it.
        private set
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

    public Cyrotor.WeakReference<IEncounterRepositoryService> EncounterRepositoryService
    {
        get
        {
            return this.privateEncounterRepositoryService;
        }

        // The handler is removed only while the old weak target is still alive, then added to the
        // new target if it is alive.
        set
        {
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

    public Empire WatchingEmpire
    {
        get
        {
            return this.privateInspectedEmpire;
        }

        // Setting the empire raises WatchingEmpireChange and forces a refresh even when the value
        // is unchanged.
        set
        {
            this.privateInspectedEmpire = value;
            this.WatchingEmpireChange(this, null);
            this.Dirty = true;
        }
    }

    /// <summary>
    /// Read from the galaxy on first use and cached until OnGameReleasing clears it.
    /// </summary>
    private GameNode[] GameNodes
    {
        get
        {
            if (this.privateGameNodes == null)
            {
                this.privateGameNodes = Gui.Game.Galaxy.GameNodes;
            }

            return this.privateGameNodes;
        }
    }

    #endregion

    #region GuiWindow

    protected override IEnumerator Load()
    {
        yield return base.Load();

        // Waits for the camera service before the window counts as loaded, so the later camera
        // reads have a target.
        yield return Gui.WaitForServiceThenAssignWeakRef<ICameraService>(delegate(Cyrotor.WeakReference<ICameraService> serviceWeakRef)
                                                                              {
                                                                                  this.cameraService = serviceWeakRef;
                                                                              });
    }

    protected override void Unload()
    {
        this.cameraService = null;

        base.Unload();
    }

    protected override IEnumerator OnGameCreated()
    {
        yield return base.OnGameCreated();

        // Sets the field directly, so WatchingEmpireChange is not raised during game setup.
        this.privateInspectedEmpire = Gui.PlayerEmpire;

        this.DepartmentOfForeignAffairs = Gui.PlayerEmpire.GetAgency<DepartmentOfForeignAffairs>();

        for (int i = 0; i < this.GameNodes.Length; i++)
        {
            GameNode gameNode = this.GameNodes[i];

            // Labels are created only when the pool is shorter than the node list, so existing
            // ones are rebound.
            if (i >= this.scanViewDiplomacyLabels.Count)
            {
                this.InstantiateNodeLabel();
            }

            this.scanViewDiplomacyLabels[i].Parent = this;
            this.scanViewDiplomacyLabels[i].BindGameNode(gameNode);
            // Every label starts hidden; RefreshLabelsVisibilityAndPosition decides later which
            // ones show.
            this.scanViewDiplomacyLabels[i].Hide();
        }

        yield return Gui.WaitForServiceThenAssignWeakRef<IEncounterRepositoryService>(
            delegate (Cyrotor.WeakReference<IEncounterRepositoryService> serviceWeakRef)
                {
                    this.EncounterRepositoryService = serviceWeakRef;
                });

        yield return Gui.WaitForServiceThenAssignWeakRef<ILayerService>(
            delegate(Cyrotor.WeakReference<ILayerService> serviceWeakRef)
                {
                    this.LayerService = serviceWeakRef;
                });
    }

    protected override void OnGameReleasing()
    {
        // Labels are unbound before they are destroyed, so none keeps a reference to a node of the
        // finished game.
        for (int i = 0; i < this.scanViewDiplomacyLabels.Count; i++)
        {
            this.scanViewDiplomacyLabels[i].UnbindGameNode();
        }

        // Also empties the pool, so the next OnGameCreated creates new labels.
        this.DestroyAllNodeLabels();

        this.DepartmentOfForeignAffairs = null;
        this.privateGameNodes = null;

        this.LayerService = null;

        base.OnGameReleasing();
    }

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);

        this.WatchingEmpire = Gui.PlayerEmpire;

        this.Dirty = true;
    }

    protected override void OnBeginHide(bool instant)
    {
        base.OnBeginHide(instant);

        // Recomputes label visibility as the window starts to hide.
        this.RefreshLabelsVisibilityAndPosition();
    }

    protected override void Refresh()
    {
        base.Refresh();

        // Marks the labels that are already shown.
        this.RefreshLabelsContent();
        this.RefreshLabelsVisibilityAndPosition();

        // The second pass also marks labels that the visibility pass has just shown.
        this.RefreshLabelsContent();
    }

    protected override void SpecificUpdate()
    {
        base.SpecificUpdate();

        Vector3 position = this.cameraService.Target.Camera.transform.position;

        // Unity's Vector3 equality is approximate, so tiny camera jitter does not trigger a
        // reposition.
        if (this.previousCameraPosition == position)
        {
            return;
        }

        this.previousCameraPosition = position;

        this.RefreshLabelsVisibilityAndPosition();
    }

    protected override void OnPlayerEmpireChanged(Empire playerEmpire)
    {
        base.OnPlayerEmpireChanged(playerEmpire);

        // InspectedEmpire has already been set from playerEmpire by the base call, so the foreign
        // affairs handler now follows the new empire.
        if (this.InspectedEmpire != null)
        {
            this.DepartmentOfForeignAffairs = this.InspectedEmpire.GetAgency<DepartmentOfForeignAffairs>();
        }

        this.Dirty = true;
    }

    #endregion

    #region Privates

    private void RefreshLabelsVisibilityAndPosition()
    {
        for (int i = 0; i < this.scanViewDiplomacyLabels.Count; i++)
        {
            ScanViewDiplomacyLabel scanViewDiplomacyLabel = this.scanViewDiplomacyLabels[i];

            // Visibility is always judged from the player empire, not from WatchingEmpire.
            scanViewDiplomacyLabel.RefreshVisibility(Gui.PlayerEmpire);

            if (scanViewDiplomacyLabel.Shown)
            {
                // Only shown labels are projected through the camera, which skips work for hidden
                // ones.
                scanViewDiplomacyLabel.RefreshPositionAndSize(this.cameraService.Target.Camera);
            }
        }
    }

    private void RefreshLabelsContent()
    {
        for (int i = 0; i < this.scanViewDiplomacyLabels.Count; i++)
        {
            // Hidden labels are skipped; they get marked on a later pass once they are shown.
            if (!this.scanViewDiplomacyLabels[i].Shown)
            {
                continue;
            }

            this.scanViewDiplomacyLabels[i].Dirty = true;
        }
    }

    private ScanViewDiplomacyLabel InstantiateNodeLabel()
    {
        // The new label is appended, so its index matches the node index used by OnGameCreated.
        ScanViewDiplomacyLabel planetLabel = this.NodeLabelsContainer.InstantiateChild<ScanViewDiplomacyLabel>(
            this.ScanViewDiplomacyLabelPrefab,
            "Child");

        this.scanViewDiplomacyLabels.Add(planetLabel);

        return planetLabel;
    }

    private void DestroyAllNodeLabels()
    {
        // The container can already be gone during teardown, but the list is cleared either way.
        if (this.NodeLabelsContainer != null)
        {
            this.NodeLabelsContainer.DestroyAllChildren();
        }

        this.scanViewDiplomacyLabels.Clear();
    }

    #endregion

    #region Events

    private void DepartmentOfForeignAffairs_DiplomaticRelationStateChange(object sender, DiplomaticRelationStateChangeEventArgs e)
    {
        if (this.Shown == true)
        {
            this.Dirty = true;
        }
    }

    private void EncounterRepository_EncounterRepositoryChange(object sender, EncounterRepositoryChangeEventArgs e)
    {
        Encounter encounter;

        // Works only while the window is shown and the encounter GUID resolves in the repository.
        if (this.Shown &&
            this.EncounterRepositoryService.Target.TryGetValue(e.EncounterGUID, out encounter))
        {
            for (int index = 0; index < this.scanViewDiplomacyLabels.Count; index++)
            {
                // Marks only the first shown label whose node GUID matches the encounter's orbit,
                // then stops the search.
                if ((this.scanViewDiplomacyLabels[index].GameNode != null) &&
                    (this.scanViewDiplomacyLabels[index].GameNode.GUID == encounter.Orbit.GUID) &&
                    (this.scanViewDiplomacyLabels[index].Shown == true))
                {
                    this.scanViewDiplomacyLabels[index].Dirty = true;

                    break;
                }
            }
        }
    }

    private void OnApplyHighDefinition(float scale)
    {
        // A redraw re-reads the Real* sizes, which depend on the upscale factor.
        if (this.Shown == true)
        {
            this.Dirty = true;
        }
    }

    #endregion
}
