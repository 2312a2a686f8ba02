/*
 * Lists the player empire's GUI notifications as a scrollable table of NotificationItems. After a
 * game is created it waits for the notification and end-turn services and keeps weak references
 * whose setters move the event subscriptions. A change in the notification collection marks the
 * window dirty only in turn states where refreshing is allowed; otherwise the refresh is deferred
 * until the end-turn service reports such a state. Refresh drops null and invalid notifications,
 * binds the rest, shows the frame only when some remain and toggles on the current one.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;

public class NotificationItemsWindow : GuiWindow, IInputHandler
{
  // Fields
  public AgeControlScrollView NotificationItemsSW;

  public UnityEngine.Transform NotificationItemPrefab;

  public AgeTransform NotificationItemsTable;
  
  public AgeTransform Frame;

  public AgeTransform Background;

  public AgeTransform BlurMask;

  private Type currentGameClientStateType;
  
  private bool refreshAsSoonAsPossible;

  private Cyrotor.WeakReference<IGuiNotificationService> privateGuiNotificationService;

  private Cyrotor.WeakReference<IEndTurnService> privateEndTurnService;

  // Properties
  public Empire PlayerEmpire { get; private set; }

  /// <summary>
  /// Setting unsubscribes from the old service, if still alive, before subscribing to the new one;
  /// assigning null only unsubscribes.
  /// </summary>
  private Cyrotor.WeakReference<IGuiNotificationService> GuiNotificationService
  {
    get
    {
      return privateGuiNotificationService;
    }

    set
    {
      if (privateGuiNotificationService != null && privateGuiNotificationService.Target != null)
      {
        privateGuiNotificationService.Target.PlayerEmpireNotificationsCollectionChanged -= GuiNotificationService_PlayerEmpireNotificationsCollectionChanged;
      }

      privateGuiNotificationService = value;

      if (privateGuiNotificationService != null && privateGuiNotificationService.Target != null)
      {
        privateGuiNotificationService.Target.PlayerEmpireNotificationsCollectionChanged += GuiNotificationService_PlayerEmpireNotificationsCollectionChanged;
      }
    }
  }

  private Cyrotor.WeakReference<IEndTurnService> EndTurnService
  {
    get
    {
      return privateEndTurnService;
    }

    set
    {
      if (privateEndTurnService != null && privateEndTurnService.Target != null)
      {
        privateEndTurnService.Target.GameClientStateChange -= IEndTurnService_GameClientStateChange;
      }

      privateEndTurnService = value;

      if (privateEndTurnService != null && privateEndTurnService.Target != null)
      {
        privateEndTurnService.Target.GameClientStateChange += IEndTurnService_GameClientStateChange;
      }
    }
  }

  /// <summary>
  /// Reads the last client state type from the end-turn service only when nothing is cached; the
  /// cache is then updated by GameClientStateChange and cleared on game release. True only in the
  /// main turn state or the two finished-turn states.
  /// </summary>
  private bool CanRefreshNotificationItems
  {
    get
    {
      if (currentGameClientStateType == null)
      {
        IEndTurnControl endTurnControl = this.EndTurnService.Target as IEndTurnControl;
        Gui.AssertNotNull(endTurnControl);

        currentGameClientStateType = endTurnControl.LastGameClientState.GetType();
      }
      return currentGameClientStateType == typeof(GameClientState_Turn_Main) || currentGameClientStateType == typeof(GameClientState_Turn_Finished) || currentGameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked);
    }
  }

  // Methods
  public bool HandleInput(StaticString inputAction)
  {
    if (inputAction == InputAction.RightClick)
    {
      // Right-click dismisses the notification under the cursor, if any; otherwise the method
      // returns false and the input stays unhandled.
      foreach (NotificationItem notificationItem in NotificationItemsTable.GetChildren<NotificationItem>(true))
      {
        if (notificationItem.AgeTransform.GetGlobalPosition().Contains(AgeManager.Instance.Cursor))
        {
          Gui.GuiNotificationService.DismissGuiNotification(notificationItem.GuiNotification, false);
          notificationItem.Tootlip.DirtyTarget = true;
          Gui.PlaySound(202926010u);
          return true;
        }
      }
    }

    return false;
  }

  protected override IEnumerator Load()
  {
    yield return base.Load();

    // The thumb calls back by method name on this GameObject, so OnDragStartedCb and
    // OnDragCompletedCb must keep their names.
    var verticalThumb = NotificationItemsSW.VerticalScrollBar.Thumb.GetComponent<AgeControlDragArea>();

    verticalThumb.UseDragStarted = true;
    verticalThumb.OnDragStartedMethod = "OnDragStartedCb";
    verticalThumb.OnDragStartedObject = this.gameObject;

    verticalThumb.UseDragCompleted = true;
    verticalThumb.OnDragCompletedMethod = "OnDragCompletedCb";
    verticalThumb.OnDragCompletedObject = this.gameObject;
  }

  protected override IEnumerator OnGameCreated()
  {
    yield return base.OnGameCreated();

    // The frame starts hidden until a Refresh finds notifications.
    this.Frame.Alpha = 0f;
    this.Background.Alpha = this.Frame.Alpha;
    this.BlurMask.Alpha = this.Frame.Alpha;
    // The waits run in sequence, so the notification service is assigned before the end-turn
    // service.
    yield return Gui.WaitForServiceThenAssignWeakRef<IGuiNotificationService>((serviceWeakRef) => GuiNotificationService = serviceWeakRef);
    yield return Gui.WaitForServiceThenAssignWeakRef<IEndTurnService>((serviceWeakRef) => EndTurnService = serviceWeakRef);
  }

  protected override void OnGameReleasing()
  {
    this.Dirty = false;

    // Clearing the services also removes their event subscriptions, and the cached state type is
    // cleared so the next game reads it afresh.
    this.GuiNotificationService = null;
    this.EndTurnService = null;
    this.currentGameClientStateType = null;

    base.OnGameReleasing();
  }

  protected override void OnBeginShow(bool instant)
  {
    base.OnBeginShow(instant);

    this.Dirty = true;
  }

  protected override void OnEndHide()
  {
    base.OnEndHide();

    if (this.GuiNotificationService != null && this.GuiNotificationService.Target != null)
    {
      this.GuiNotificationService.Target.HideAllGuiNotifications();
    }
  }

  protected override void Refresh()
  {
    base.Refresh();

    List<GuiNotification> notifications = this.GuiNotificationService.Target.GetPlayerEmpireGuiNotifications();

    // Walks backwards so RemoveAt does not shift entries not yet visited; invalid notifications
    // are dismissed as well as removed.
    for (int i = notifications.Count - 1; i >= 0; i--)
    {
      GuiNotification notification = notifications[i];

      if (notification == null)
      {
        notifications.RemoveAt(i);
      }
      else if (notification.IsInvalid)
      {
        Gui.LogWarning("Auto-dismissed a Invalid Notification: " + (string)notification.GuiElement.Name);
        this.GuiNotificationService.Target.DismissGuiNotification(notification, false);
        notifications.RemoveAt(i);
      }
    }

    this.NotificationItemsTable.ReserveChildren(notifications.Count, this.NotificationItemPrefab, "NotificationItem");
    this.NotificationItemsTable.RefreshChildrenIList(notifications, this.BindNotificationItem);

    // Frame, background and blur are shown together only when at least one notification remains.
    this.Frame.Alpha = notifications.Count > 0 ? 1f : 0f;
    this.Background.Alpha = this.Frame.Alpha;
    this.BlurMask.Alpha = this.Frame.Alpha;

    foreach (NotificationItem notificationItem in this.NotificationItemsTable.GetChildren<NotificationItem>(true))
    {
      notificationItem.Toggle.State = notificationItem.GuiNotification == this.GuiNotificationService.Target.CurrentGuiNotification;
    }
  }

  private void BindNotificationItem(AgeTransform tableItem, GuiNotification guiNotification, int index)
  {
    NotificationItem notificationItem = tableItem.GetComponent<NotificationItem>();
    if (notificationItem != null)
    {
      notificationItem.Bind(guiNotification);
    }
  }

  private void OnDragStartedCb(GameObject obj)
  {
    // Set while the scrollbar thumb is dragged and cleared when the drag completes.
    this.NotificationItemsSW.AgeTransform.CoversMouse = true;
  }

  private void OnDragCompletedCb(GameObject obj)
  {
    this.NotificationItemsSW.AgeTransform.CoversMouse = false;
  }

  private void OnPlayerEmpireChanged(Empire playerEmpire)
  {
    this.PlayerEmpire = playerEmpire;

    if (this.PlayerEmpire != null)
    {
      this.Dirty = true;
    }
  }

  private void GuiNotificationService_PlayerEmpireNotificationsCollectionChanged(object sender, CollectionChangeEventArgs e)
  {
    if (this.CanRefreshNotificationItems)
    {
      this.Dirty = true;
    }
    else
    {
      // Remembered here and applied by IEndTurnService_GameClientStateChange once an allowed state
      // arrives.
      this.refreshAsSoonAsPossible = true;
    }
  }

  private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
  {
    // The cache is updated first so CanRefreshNotificationItems tests the new state.
    this.currentGameClientStateType = e.GameClientStateType;

    if (this.refreshAsSoonAsPossible && this.CanRefreshNotificationItems)
    {
      this.refreshAsSoonAsPossible = false;
      this.Dirty = true;
    }
  }

  /// <summary>
  /// Alt dismisses all notifications and Shift only hides them; Alt is checked first, so with both
  /// held all are dismissed, and with neither nothing happens.
  /// </summary>
  void OnCloseAllCb(GameObject obj = null)
  {
    if(UnityEngine.Input.IsAltKeyDown())
    {
      this.GuiNotificationService.Target.DismissAllGuiNotifications();

      return;
    }

    if (UnityEngine.Input.IsShiftKeyDown())
    {
      this.GuiNotificationService.Target.HideAllGuiNotifications();

      return;
    }
  }
}
