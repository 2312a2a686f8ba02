/*
 * Lists population changes, one line per star system entry. It looks the systems up through a weak
 * reference to the entity repository, taken once the game is created and cleared on release.
 * Refresh rebuilds the lines and rearranges the content. A selection callback closes the
 * notification and opens the chosen system's management view.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

#endregion

public class PopulationChangeNotificationWindow : NotificationWindow
{
    public Transform PopulationChangeLinePrefab;
    public AgeTransform PopulationChangeLinesTable;
    public AgeTransform ContentContainer;

    public float MaxMainContainerHeight;

    /// <summary>
    /// Assigned by the wait in OnGameCreated and cleared in OnGameReleasing;
    /// BindPopulationChangeLine reads its Target.
    /// </summary>
    private Cyrotor.WeakReference<IGameEntityRepositoryService> gameEntityRepository;

    private bool isPopLost;

    public PopulationChangeNotificationWindow() {}

    private NotificationPopulationChange NotificationPopulationChange { get; set; }

    protected override IEnumerator OnGameCreated()
    {
        yield return base.OnGameCreated();
        yield return Gui.WaitForServiceThenAssignWeakRef<IGameEntityRepositoryService>(serviceWeakRef => this.gameEntityRepository = serviceWeakRef);
    }

    protected override void OnGameReleasing()
    {
        gameEntityRepository = null;
        base.OnGameReleasing();
    }

    protected override void Refresh()
    {
        base.Refresh();

        this.NotificationPopulationChange = this.GuiNotification as NotificationPopulationChange;
        // An exact type comparison: only NotificationPopulationLost sets the flag, not a subclass
        // of it.
        isPopLost = (this.NotificationPopulationChange.GetType() == typeof(NotificationPopulationLost)) ? true : false;

        Gui.AssertNotNull(this.NotificationPopulationChange);

        // Children are reserved, bound, and then the table and the outer container are arranged in
        // that order so the layout reflects the new lines.
        this.PopulationChangeLinesTable.ReserveChildren(this.NotificationPopulationChange.PopulationChanges.Count,
                                                        this.PopulationChangeLinePrefab, "PopulationChangeLine");
        this.PopulationChangeLinesTable.RefreshChildrenIList(this.NotificationPopulationChange.PopulationChanges,
                                                             this.BindPopulationChangeLine);

        this.PopulationChangeLinesTable.ArrangeChildren();
        this.ContentContainer.ArrangeChildren();
    }

    private void BindPopulationChangeLine(AgeTransform tableItem, NotificationPopulationChange.PopulationChange populationChange,
                                          int index)
    {
        var component = tableItem.GetComponent<PopulationChangeNotificationLine>();
        if (component != null)
        {
            IGameEntity gameEntity;
            // A line whose system is found is bound and refreshed; one whose system is missing is
            // unbound.
            if (gameEntityRepository.Target.TryGetValue(populationChange.StarSystemGUID, out gameEntity))
            {
                component.Bind(gameEntity as ColonizedStarSystem, populationChange.PopulationAffinity, this.gameObject, isPopLost);
                component.RefreshContent();
            }
            else
            {
                component.Unbind();
            }
        }
    }

    private void OnSelectSystemCb(ColonizedStarSystem colonizeStarSystem)
    {
        Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, false);
        Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(colonizeStarSystem.Node.GUID);
    }
}
