/*
 * Keeps one HangarLabel per hangar in the visible hangar repository. Load waits for the end-turn
 * service, and OnGameCreated waits for the hangar repository. Each arrives as a weak reference,
 * and the property setters move event subscriptions whenever the reference is replaced, so
 * assigning null unsubscribes. The start of a turn marks the window dirty, and repository changes
 * add, hide or reposition single labels or reset them all.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using System;
using System.Collections;
using System.ComponentModel;
using UnityEngine;

/// <summary>
/// This window manages a set of labels, one for each hangar visible in the current game.
/// </summary>
public class HangarLabelsWindow : BaseGarrisonsLabelsWindow<HangarLabel>
{
    private Cyrotor.WeakReference<IVisibleGalaxyHangarRepositoryService> privateVisibleGalaxyHangarRepository;
    private Cyrotor.WeakReference<IEndTurnService> privateEndTurnService;


    /// <summary>
    /// The setter detaches from the previous target before storing the new one, then attaches to
    /// the new target if it is still alive.
    /// </summary>
    private Cyrotor.WeakReference<IEndTurnService> EndTurnService
    {
        get
        {
            return this.privateEndTurnService;
        }
        set
        {
            if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
            {
                this.privateEndTurnService.Target.GameClientStateChange -= IEndTurnService_GameClientStateChange;
            }

            this.privateEndTurnService = value;

            if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
            {
                this.privateEndTurnService.Target.GameClientStateChange += IEndTurnService_GameClientStateChange;
            }
        }
    }

    private Cyrotor.WeakReference<IVisibleGalaxyHangarRepositoryService> VisibleGalaxyHangarRepository
    {
        get
        {
            return this.privateVisibleGalaxyHangarRepository;
        }
        set
        {
            if (this.privateVisibleGalaxyHangarRepository != null && this.privateVisibleGalaxyHangarRepository.Target != null)
            {
                this.privateVisibleGalaxyHangarRepository.Target.GalaxyHangarCollectionChanged -= VisibleGalaxyHangarRepository_GalaxyHangarCollectionChanged;
            }

            this.privateVisibleGalaxyHangarRepository = value;

            if (this.privateVisibleGalaxyHangarRepository != null && this.privateVisibleGalaxyHangarRepository.Target != null)
            {
                this.privateVisibleGalaxyHangarRepository.Target.GalaxyHangarCollectionChanged += VisibleGalaxyHangarRepository_GalaxyHangarCollectionChanged;
            }
        }
    }

    protected override IEnumerator Load()
    {
        yield return base.Load();

        yield return Gui.WaitForServiceThenAssignWeakRef<IEndTurnService>((serviceWeakRef) =>
        {
            EndTurnService = serviceWeakRef;
        });
        
    }

    /// <summary>
    /// Setting the service to null unsubscribes from GameClientStateChange before the base unload.
    /// </summary>
    protected override void Unload()
    {
        this.EndTurnService = null;

        base.Unload();
    }

    protected override IEnumerator OnGameCreated()
    {
        yield return base.OnGameCreated();

        yield return Gui.WaitForServiceThenAssignWeakRef<IVisibleGalaxyHangarRepositoryService>(serviceWeakRef => { this.VisibleGalaxyHangarRepository = serviceWeakRef; });
    }

    /// <summary>
    /// Labels are hidden while the repository is still held, then its subscription is dropped and
    /// no refresh stays pending.
    /// </summary>
    protected override void OnGameReleasing()
    {
        this.HideAllLabels();

        this.VisibleGalaxyHangarRepository = null;

        this.Dirty = false;

        base.OnGameReleasing();
    }


    protected override void ShowAllLabels()
    {
        if (this.VisibleGalaxyHangarRepository != null && this.VisibleGalaxyHangarRepository.Target != null)
        {
            for (int garrisonIndex = 0; garrisonIndex < this.VisibleGalaxyHangarRepository.Target.GalaxyHangars.Count; garrisonIndex++)
            {
                var galaxyHangar = this.VisibleGalaxyHangarRepository.Target.GalaxyHangars[garrisonIndex];
                this.ShowLabel(galaxyHangar, galaxyHangar.transform);
            }
        }
    }

    private void ShowLabel(GalaxyHangar galaxyHangar, Transform labelAnchor)
    {
        // Read once here and captured, so the delegate returns the ship state at the time
        // ShowLabel is called, after binding the label.
        var hasShip = galaxyHangar.Hangar.ShipsCount > 0;
        this.ShowLabel(
         delegate (HangarLabel label)
             {
                 label.Bind(this, galaxyHangar, labelAnchor);
                 return hasShip;
                 }
        );
    }

    /// <summary>
    /// Matches a label by reference to the bound hangar object.
    /// </summary>
    private void HideLabel(GalaxyGarrison galaxyHangar)
    {
        this.HideLabel((HangarLabel label) =>
        {
            return label.GalaxyHangar == galaxyHangar;
        });
    }

    private Hangar GetHangarFromDockingSlot(DockingSlotCursorTarget dockingSlot)
    {
        // Looks the hangar up at the docking slot's node position through the slot empire's
        // DepartmentOfDefense, returning null if that agency is absent.
        var departmentOfDefense = dockingSlot.Empire.GetAgency<DepartmentOfDefense>();
        if (departmentOfDefense != null)
        {
            return departmentOfDefense.GetHangar(dockingSlot.GameNode.NodePosition);
        }
        return null;
    }

    /// <summary>
    /// Only the GameClientState_Turn_Begin state triggers a refresh.
    /// </summary>
    private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        // Refresh the label content.
        if (e.GameClientStateType == typeof(GameClientState_Turn_Begin))
        {
            this.Dirty = true;
        }
    }

    private void VisibleGalaxyHangarRepository_GalaxyHangarCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        // An element that is not a GalaxyHangar resets every label. Otherwise Add shows a label,
        // Remove hides one, and any other action repositions the matching label; the window is
        // marked dirty in every case.
        var galaxyHangar = e.Element as GalaxyHangar;
        if (galaxyHangar == null)
        {
            this.ResetAllLabels();
        }
        else if (e.Action == CollectionChangeAction.Add)
        {
            this.ShowLabel(galaxyHangar, galaxyHangar.transform);
        }
        else if (e.Action == CollectionChangeAction.Remove)
        {
            this.HideLabel(galaxyHangar);
        }
        else
        {
            this.RefreshLabelPositionAndSize((HangarLabel label) => { return label.GalaxyHangar == galaxyHangar; });
        }

        this.Dirty = true;
    }
}
