/*
 * Shows the player empire's scan notifications as a column of items, sized to the widest item.
 * When animated, the column opens on hover and otherwise collapses to its first item. Services
 * arrive through the OnGameCreated coroutine and are detached in OnGameReleasing. While the panel
 * is shown, notification changes mark it Dirty only in the main, finished or finished-and-locked
 * turn states; in other states the request is parked in refreshAsSoonAsPossible until a state
 * change allows it. Refresh rebuilds the items, the table size, the Height modifier target and the
 * pulse circle shown for unread notifications.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class ScanNotificationItemsPanel : GuiPanel
{
	public Transform NotificationItemPrefab;

	public AgeTransform NotificationItemsTable;

	public bool Animated;

	public AgeTransform PulseCircle;

	public AgeControlHoverArea HoverArea;

	private float maxItemWidth;

	/// <summary>
	/// Starts at -1 so that the first animated refresh always resets the table modifiers.
	/// </summary>
	private int previousItemCount = -1;

	private List<ScanNotificationItem> notificationItems = new List<ScanNotificationItem>();

	/// <summary>
	/// Null means unknown; CanRefreshNotificationItems then reads the end-turn control's last state
	/// and caches its type.
	/// </summary>
	private Type currentGameClientStateType;

	private bool refreshAsSoonAsPossible;

	private bool hasNewNotifications;

	private IGuiNotificationService privateGuiNotificationService;

	private IEndTurnService privateEndTurnService;

	public Empire PlayerEmpire
	{
		get;
		private set;
	}

	private IGuiNotificationService GuiNotificationService
	{
		get
		{
			return privateGuiNotificationService;
		}
		set
		{
			if (privateGuiNotificationService != null)
			{
				privateGuiNotificationService.PlayerEmpireNotificationsCollectionChanged -= GuiNotificationService_PlayerEmpireNotificationsCollectionChanged;
			}
			privateGuiNotificationService = value;
			if (privateGuiNotificationService != null)
			{
				privateGuiNotificationService.PlayerEmpireNotificationsCollectionChanged += GuiNotificationService_PlayerEmpireNotificationsCollectionChanged;
			}
		}
	}

	private IEndTurnService EndTurnService
	{
		get
		{
			return privateEndTurnService;
		}
		set
		{
			if (privateEndTurnService != null)
			{
				privateEndTurnService.GameClientStateChange -= IEndTurnService_GameClientStateChange;
			}
			privateEndTurnService = value;
			if (privateEndTurnService != null)
			{
				privateEndTurnService.GameClientStateChange += IEndTurnService_GameClientStateChange;
			}
		}
	}

	private bool CanRefreshNotificationItems
	{
		get
		{
			if (currentGameClientStateType == null)
			{
				IEndTurnControl endTurnControl = EndTurnService as IEndTurnControl;
				Gui.AssertNotNull(endTurnControl);
				currentGameClientStateType = endTurnControl.LastGameClientState.GetType();
			}
			// Refresh is allowed only in GameClientState_Turn_Main, GameClientState_Turn_Finished
			// and GameClientState_Turn_FinishedAndLocked.
			if (!(currentGameClientStateType == typeof(GameClientState_Turn_Main)) && !(currentGameClientStateType == typeof(GameClientState_Turn_Finished)))
			{
				return currentGameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked);
			}
			return true;
		}
	}

	public IEnumerator OnGameCreated()
	{
		// The notification service is awaited before the end-turn service. Each assignment goes
		// through a setter that moves the event subscriptions.
		yield return Gui.WaitForServiceThenAssign<IGuiNotificationService>(delegate(IGuiNotificationService service)
		{
			GuiNotificationService = service;
		});
		yield return Gui.WaitForServiceThenAssign<IEndTurnService>(delegate(IEndTurnService service)
		{
			EndTurnService = service;
		});
	}

	public void OnGameReleasing()
	{
		Hide(true);
		Dirty = false;
		GuiNotificationService = null;
		EndTurnService = null;
		// Forgetting the cached state type makes the next game read it afresh.
		currentGameClientStateType = null;
	}

	public override void Show(bool instant)
	{
		base.Show(instant);
		RefreshNow();
		if (Animated)
		{
			// With animation on, items jump straight to the current hover state. Hovered opens all
			// items; otherwise only the first item's button stays enabled.
			HoverArea.OnResetInteraction();
			NotificationItemsTable.ResetAllModifiers(!HoverArea.Hovered);
			for (int i = 0; i < notificationItems.Count; i++)
			{
				ScanNotificationItem scanNotificationItem = notificationItems[i];
				scanNotificationItem.Animate(HoverArea.Hovered, instant: true);
				scanNotificationItem.Button.PropagateInteraction = (HoverArea.Hovered || i == 0);
				scanNotificationItem.Button.Enable = (HoverArea.Hovered || i == 0);
			}
		}
	}

	public override void Hide(bool instant)
	{
		base.Hide(instant);
		// Clearing Dirty on hide drops any rebuild requested while the panel was visible; Show
		// calls RefreshNow instead.
		Dirty = false;
	}

	/// <summary>
	/// Opening enables every item's button. Leaving restores the rule that only index 0 is enabled.
	/// </summary>
	public void OnMouseEnterCb(GameObject obj = null)
	{
		if (Animated)
		{
			NotificationItemsTable.StartAllModifiers(forward: true);
			for (int i = 0; i < notificationItems.Count; i++)
			{
				ScanNotificationItem scanNotificationItem = notificationItems[i];
				scanNotificationItem.Animate(forward: true, instant: false);
				scanNotificationItem.Button.PropagateInteraction = true;
				scanNotificationItem.Button.Enable = true;
			}
			RefreshPulseCircle();
		}
	}

	public void OnMouseLeaveCb(GameObject obj = null)
	{
		if (Animated)
		{
			NotificationItemsTable.StartAllModifiers(forward: false);
			for (int i = 0; i < notificationItems.Count; i++)
			{
				ScanNotificationItem scanNotificationItem = notificationItems[i];
				scanNotificationItem.Animate(forward: false, instant: false);
				scanNotificationItem.Button.PropagateInteraction = (i == 0);
				scanNotificationItem.Button.Enable = (i == 0);
			}
			RefreshPulseCircle();
		}
	}

	protected override void Refresh()
	{
		base.Refresh();
		// With no service or no notification list, the previous items and sizes stay as they were.
		if (GuiNotificationService == null)
		{
			return;
		}
		List<GuiNotification> playerEmpireScanGuiNotifications = GuiNotificationService.GetPlayerEmpireScanGuiNotifications();
		if (playerEmpireScanGuiNotifications == null)
		{
			return;
		}
		notificationItems.Clear();
		maxItemWidth = 0f;
		// IsTable is on only while the children are filled and arranged, then switched off again.
		NotificationItemsTable.IsTable = true;
		NotificationItemsTable.ReserveChildren(playerEmpireScanGuiNotifications.Count, NotificationItemPrefab, "ScanNotificationItem");
		NotificationItemsTable.RefreshChildrenIList(playerEmpireScanGuiNotifications, RefreshNotificationItem);
		// The table takes the widest item's RealWidth, gathered by RefreshNotificationItem, and
		// the panel takes the table's height.
		NotificationItemsTable.Width = maxItemWidth;
		NotificationItemsTable.ArrangeChildren();
		NotificationItemsTable.IsTable = false;
		base.AgeTransform.Height = NotificationItemsTable.Height;
		NotificationItemsTable.Enable = (playerEmpireScanGuiNotifications.Count > 0);
		hasNewNotifications = playerEmpireScanGuiNotifications.Any((GuiNotification match) => !match.AlreadyRead);
		RefreshPulseCircle();
		if (Animated)
		{
			// The Height modifier's value at index 1 is set to the table height divided by the
			// upscale factor: a height of 300 at factor 1.5 gives 200.
			if (NotificationItemsTable.AgeFirstModifierSet.TryGetModifierItem("AgeTransform", "Height", out AgeModifierItem ageModifierItem))
			{
				ageModifierItem.SetValue(1, NotificationItemsTable.Height / AgeUtils.CurrentUpscaleFactor());
			}
			// Modifiers are reset only when the item count changes; a refresh with the same count
			// leaves them as they are.
			if (notificationItems.Count != previousItemCount)
			{
				NotificationItemsTable.ResetAllModifiers(forceVisible: true);
				previousItemCount = notificationItems.Count;
			}
		}
	}

	private void RefreshNotificationItem(AgeTransform tableItem, GuiNotification guiNotification, int index)
	{
		ScanNotificationItem refreshedItem = tableItem.GetComponent<ScanNotificationItem>();
		if (!(refreshedItem != null))
		{
			return;
		}
		refreshedItem.Refresh(guiNotification, index, this, Animated, HoverArea != null && HoverArea.Hovered);
		if (Animated)
		{
			refreshedItem.Button.PropagateInteraction = (HoverArea.Hovered || index == 0);
			refreshedItem.Button.Enable = (HoverArea.Hovered || index == 0);
		}
		else
		{
			refreshedItem.Button.PropagateInteraction = true;
			refreshedItem.Button.Enable = true;
		}
		// maxItemWidth was zeroed in Refresh, so this yields the widest item of the current pass.
		maxItemWidth = Mathf.Max(maxItemWidth, refreshedItem.RealWidth);
		notificationItems.Add(refreshedItem);
	}

	private void RefreshPulseCircle()
	{
		if (PulseCircle != null)
		{
			// Shown only when there is a hover area, it is not hovered, and at least one
			// notification is unread.
			PulseCircle.Visible = (HoverArea != null && !HoverArea.Hovered && hasNewNotifications);
		}
	}

	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		PlayerEmpire = playerEmpire;
		// Only a non-null empire on a shown panel marks it Dirty.
		if (PlayerEmpire != null && base.Shown)
		{
			Dirty = true;
		}
	}

	private void GuiNotificationService_PlayerEmpireNotificationsCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		// Changes that arrive while the panel is hidden are ignored, not deferred.
		if (!base.Shown)
		{
			return;
		}
		if (CanRefreshNotificationItems)
		{
			Dirty = true;
		}
		else
		{
			refreshAsSoonAsPossible = true;
		}
	}

	private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		currentGameClientStateType = e.GameClientStateType;
		// A parked refresh fires once, on the first state change into a state that allows it.
		if (refreshAsSoonAsPossible && CanRefreshNotificationItems)
		{
			refreshAsSoonAsPossible = false;
			Dirty = true;
		}
	}
}
