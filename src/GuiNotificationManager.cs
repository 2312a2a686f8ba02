/*
 * Keeps GUI notifications for each empire in two per-empire sets: a main set that can pop up and
 * can block the end of a turn, and a scan set filled from hacking and traitor events. BindServices
 * subscribes to the event and end-turn services and builds two tables that map event types to
 * notification types. Each raised event then goes through EventService_EventRaised to
 * RecordEventForEmpire, which either rebinds a related stackable notification or creates, binds,
 * loads and inserts a new one by priority. The lists are serialized, and LoadGame sizes them to
 * the empire count and drops entries that fail to load; events raised while the lists are null are
 * ignored. Show, hide, toggle, dismiss and navigation act on the player empire's main list and
 * keep CurrentGuiNotification and the collection-changed event in step, each finished-and-locked
 * turn counts notifications down to auto-dismissal, and the end-turn validator refuses the turn
 * while a blocker remains.
 */
#define ENABLE_DIAGNOSTICS

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Version 1 adds the scan lists to the save. SerializeElements reads or writes them only when the
/// version is at least 1, and LoadGame creates empty scan lists when a save does not provide them.
/// </summary>
[SerializationVersion(1u)]
public class GuiNotificationManager : GameAncillary, ISerializable, IGuiNotificationService, IService
{
	/// <summary>
	/// One list per empire, indexed by Empire.Index and kept in ascending Priority order. It holds
	/// notifications whose event type is found only in the scan table. These never auto-pop, and
	/// the end-turn validator does not look at them.
	/// </summary>
	protected List<GuiNotification>[] scanGuiNotificationsByEmpireIndex;
	/// <summary>
	/// Filled once by BuildGameEventToScanNotificationMapping. Dictionary.Add throws on a duplicate
	/// key, so each event type may be bound only once.
	/// </summary>
	protected Dictionary<Type, Type> scanGuiNotificationTypeByEventType = new Dictionary<Type, Type>();

	/// <summary>
	/// Raised only for changes that concern the player empire or the current notification. The
	/// action is Add for a new notification, Refresh when a notification is stacked or the current
	/// one changes, and Remove when one is dismissed.
	/// </summary>
	public event CollectionChangeEventHandler PlayerEmpireNotificationsCollectionChanged;

	/// <summary>
	/// Main notifications, one list per empire, indexed by Empire.Index and ordered by ascending
	/// Priority through InsertNotificationBasedOnPriority. The array stays null until
	/// deserialization or LoadGame creates it, and UnbindServices sets it back to null.
	/// </summary>
	private List<GuiNotification>[] guiNotificationsByEmpireIndex;

	/// <summary>
	/// Written only through the CurrentGuiNotification setter, so every change raises the Refresh
	/// event while the lists exist.
	/// </summary>
	private GuiNotification privateCurrentGuiNotification;

	/// <summary>
	/// While true, ShowGuiNotification skips notifications whose CanBeDelayed is set. Notifications
	/// that cannot be delayed still show.
	/// </summary>
	private bool pauseNotificationPopping = false;

	/// <summary>
	/// Main event-to-notification table. Its entries also decide which registry auto-popup settings
	/// BindEventAndNotification reads.
	/// </summary>
	private Dictionary<Type, Type> guiNotificationTypeByEventType = new Dictionary<Type, Type>();

	/// <summary>
	/// Held weakly. Assignment goes through the EventService property so that the EventRaised
	/// handler moves with it.
	/// </summary>
	private Cyrotor.WeakReference<IEventService> privateEventService;

	/// <summary>
	/// Held weakly. Assignment goes through the EndTurnService property so that the state-change
	/// handler moves with it.
	/// </summary>
	private Cyrotor.WeakReference<IEndTurnService> privateEndTurnService;

	/// <summary>
	/// Master switch. While false, ShowGuiNotification shows nothing and RecordEventForEmpire does
	/// not auto-pop.
	/// </summary>
	private bool canShowNotifications = true;

	public GuiNotification CurrentGuiNotification
	{
		get
		{
			return this.privateCurrentGuiNotification;
		}
		private set
		{
			// Assigning the same reference does nothing. The Refresh event is raised only once the
			// main lists exist, so setting the value during binding or after unbinding stays
			// silent.
			if (this.privateCurrentGuiNotification != value)
			{
				this.privateCurrentGuiNotification = value;
				if (this.guiNotificationsByEmpireIndex != null)
				{
					// The element passed is the new current notification, which is null when the
					// current notification is cleared.
					this.OnPlayerEmpireNotificationsCollectionChanged(CollectionChangeAction.Refresh, this.privateCurrentGuiNotification);
				}
			}
		}
	}

	public bool CanShowNotifications
	{
		get
		{
			return this.canShowNotifications;
		}
		set
		{
			// Only a real change has an effect. Switching off hides every visible player
			// notification, and switching on at once shows the first unread auto-popup
			// notification, if there is one.
			if (this.canShowNotifications != value)
			{
				this.canShowNotifications = value;

				if (!this.canShowNotifications)
				{
					this.HideAllGuiNotifications();
				}
				else
				{
					this.ShowNextUnreadGuiNotification();
				}
			}
		}
	}

	public bool PauseNotificationPopping
	{
		get
		{
			return this.pauseNotificationPopping;
		}
		set
		{
			// There is no change check here. Every assignment of false calls
			// ShowNextUnreadGuiNotification, even when popping was already unpaused.
			this.pauseNotificationPopping = value;
			if (!this.pauseNotificationPopping)
			{
				this.ShowNextUnreadGuiNotification();
			}
		}
	}

	private Cyrotor.WeakReference<IEventService> EventService
	{
		get
		{
			return this.privateEventService;
		}
		set
		{
			// The handler is removed from the old target before the field is replaced. A
			// reassignment therefore never leaves this manager subscribed twice or still listening
			// to a service it dropped. Assigning null only unsubscribes.
			if (this.privateEventService != null && this.privateEventService.Target != null)
			{
				this.privateEventService.Target.EventRaised -= this.EventService_EventRaised;
			}
			this.privateEventService = value;
			if (this.privateEventService != null && this.privateEventService.Target != null)
			{
				this.privateEventService.Target.EventRaised += this.EventService_EventRaised;
			}
		}
	}

	private Cyrotor.WeakReference<IEndTurnService> EndTurnService
	{
		get
		{
			return this.privateEndTurnService;
		}
		set
		{
			// The same swap as EventService: unsubscribe from the old target, store the new
			// reference, then subscribe when its target exists.
			if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
			{
				this.privateEndTurnService.Target.GameClientStateChange -= this.IEndTurnService_GameClientStateChange;
			}
			this.privateEndTurnService = value;
			if (this.privateEndTurnService != null && this.privateEndTurnService.Target != null)
			{
				this.privateEndTurnService.Target.GameClientStateChange += this.IEndTurnService_GameClientStateChange;
			}
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		// The steps run in order: base binding, then waiting for each service, which subscribes
		// through the property setters. Next the validator is registered and both tables are
		// built. The manager is published as IGuiNotificationService only after that.
		yield return base.BindServices(serviceContainer);
		yield return Gui.WaitForServiceThenAssignWeakRef<IEventService>(delegate(Cyrotor.WeakReference<IEventService> serviceWeakRef)
		{
			// Assigning through the property, not the field, is what attaches
			// EventService_EventRaised.
			EventService = serviceWeakRef;
		});
		yield return Gui.WaitForServiceThenAssignWeakRef<IEndTurnService>(delegate (Cyrotor.WeakReference<IEndTurnService> serviceWeakRef)
		{
			EndTurnService = serviceWeakRef;
		});
		// The validator is registered only when the end-turn service's target is alive at this
		// point.
		if (EndTurnService.IsAlive)
		{
			EndTurnService.Target.RegisterValidator(EndTurnValidator);
		}

		// The main table is built first, so it is complete before the scan table is built.
		BuildGameEventToNotificationMapping();
		BuildGameEventToScanNotificationMapping();

		Services.AddService<IGuiNotificationService>(this);
		// Clears any current notification. A Refresh event is raised only if the main lists
		// already exist.
		CurrentGuiNotification = null;
	}

	/// <summary>
	/// Unloads and unbinds every notification in both sets and drops the arrays, then releases the
	/// validator and both service subscriptions before removing the service.
	/// </summary>
	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		if (guiNotificationsByEmpireIndex != null)
		{
			for (int i = 0; i < guiNotificationsByEmpireIndex.Length; i++)
			{
				List<GuiNotification> empireNotifications = guiNotificationsByEmpireIndex[i];
				for (int j = 0; j < empireNotifications.Count; j++)
				{
					empireNotifications[j].Unload();
					empireNotifications[j].Unbind();
				}
				empireNotifications.Clear();
			}
			// From here on the event handler and the getters see null lists, so incoming events
			// are ignored and the getters return null or 0.
			guiNotificationsByEmpireIndex = null;
		}

		if (scanGuiNotificationsByEmpireIndex != null)
		{
			for (int i = 0; i < scanGuiNotificationsByEmpireIndex.Length; i++)
			{
				List<GuiNotification> empireScanNotifications = scanGuiNotificationsByEmpireIndex[i];
				for (int j = 0; j < empireScanNotifications.Count; j++)
				{
					empireScanNotifications[j].Unload();
					empireScanNotifications[j].Unbind();
				}
				empireScanNotifications.Clear();
			}
			scanGuiNotificationsByEmpireIndex = null;
		}

		// Unlike BindServices, this checks the weak reference for null before IsAlive, because it
		// can be reached when no end-turn service was ever assigned.
		if (EndTurnService != null && EndTurnService.IsAlive)
		{
			EndTurnService.Target.UnregisterValidator(EndTurnValidator);
		}
		// This runs after the main array was set to null, so the setter clears the field without
		// raising Refresh.
		CurrentGuiNotification = null;
		// Setting the services to null removes both event handlers through their property setters.
		EventService = null;
		EndTurnService = null;

		serviceContainer.RemoveService<IGuiNotificationService>();
		base.UnbindServices(serviceContainer);
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// The same call serves both directions: it takes the current array and returns the value
		// to keep, which replaces the array when a save is read.
		guiNotificationsByEmpireIndex = serializer.SerializeElement<List<GuiNotification>>("GuiNotificationsByEmpireIndex", guiNotificationsByEmpireIndex, "GuiNotifications");
		uint version = versionProvider.GetVersionNumber();
		// Saves older than version 1 have no scan element, so the scan array keeps its previous
		// value, normally null, and LoadGame builds it.
		if (version >= 1U)
		{
			scanGuiNotificationsByEmpireIndex = serializer.SerializeElement<List<GuiNotification>>("ScanGuiNotificationsByEmpireIndex", scanGuiNotificationsByEmpireIndex, "ScanGuiNotifications");
		}
	}

	/// <summary>
	/// Makes sure that every empire has a main list and a scan list. Entries restored from a save
	/// are reloaded, and any entry whose Load returns false is unloaded, unbound and removed.
	/// </summary>
	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);

		if (guiNotificationsByEmpireIndex == null)
		{
			// The arrays are indexed by Empire.Index, so each empire's Index must lie below
			// game.EmpiresCount.
			guiNotificationsByEmpireIndex = new List<GuiNotification>[game.EmpiresCount];
		}

		if (scanGuiNotificationsByEmpireIndex == null)
		{
			scanGuiNotificationsByEmpireIndex = new List<GuiNotification>[game.EmpiresCount];
		}

		for (int i = 0; i < game.Empires.Length; i++)
		{
			// Normal bits

			if (guiNotificationsByEmpireIndex[game.Empires[i].Index] == null)
			{
				guiNotificationsByEmpireIndex[game.Empires[i].Index] = new List<GuiNotification>();
			}
			else
			{
				List<GuiNotification> empireNotifications = guiNotificationsByEmpireIndex[game.Empires[i].Index];
				// The walk runs backwards so that RemoveAt never shifts an entry that has not been
				// visited yet. In a list of three, removing index 1 leaves index 0 still to check,
				// in place.
				for (int j = empireNotifications.Count - 1; j >= 0; j--)
				{
					GuiNotification guiNotification = empireNotifications[j];
					if (!guiNotification.Load())
					{
						// A notification whose Load failed is still given Unload and Unbind before
						// it is removed.
						guiNotification.Unload();
						guiNotification.Unbind();
						empireNotifications.RemoveAt(j);
					}
				}
			}

			// Scan bits

			if (scanGuiNotificationsByEmpireIndex[game.Empires[i].Index] == null)
			{
				scanGuiNotificationsByEmpireIndex[game.Empires[i].Index] = new List<GuiNotification>();
			}
			else
			{
				List<GuiNotification> empireScanNotifications = scanGuiNotificationsByEmpireIndex[game.Empires[i].Index];
				// Scan entries get the same backward reload-and-remove pass as the main entries.
				for (int j = empireScanNotifications.Count - 1; j >= 0; j--)
				{
					GuiNotification guiNotification = empireScanNotifications[j];
					if (!guiNotification.Load())
					{
						guiNotification.Unload();
						guiNotification.Unbind();
						empireScanNotifications.RemoveAt(j);
					}
				}
			}
		}
	}

	/// <summary>
	/// Looks only in the operation's own empire's scan list and dismisses every
	/// NotificationHackingStatusChanged whose HackingOperationGUID equals the operation's GUID.
	/// Other notification types are left in place.
	/// </summary>
	public void DismissScanNotificationsRelatedToOperation(HackingOperation hackingOperation)
	{
		Gui.AssertNotNull(hackingOperation);
		Gui.Assert(hackingOperation.EmpireIndex < scanGuiNotificationsByEmpireIndex.Length);

		List<GuiNotification> empireScanNotifications = scanGuiNotificationsByEmpireIndex[hackingOperation.EmpireIndex];

		// A missing or empty scan list for that empire means there is nothing to dismiss.
		if (empireScanNotifications == null || empireScanNotifications.Count == 0)
			return;

		// Backwards, because DismissGuiNotification removes matching entries from this same list.
		// Entries that are not dismissible are skipped by DismissGuiNotification and stay.
		for (int i = empireScanNotifications.Count - 1; i >= 0; i--)
		{
			if (empireScanNotifications[i] is NotificationHackingStatusChanged guiNotification)
			{
				if (guiNotification.HackingOperationGUID == hackingOperation.GUID)
				{
					DismissGuiNotification(guiNotification);
				}
			}
		}
	}

	/// <summary>
	/// Unlike BindEventAndNotification, this reads no auto-popup setting. Add throws if the event
	/// type was bound before.
	/// </summary>
	private void BindEventAndScanNotification(Type eventType, Type notificationType)
	{
		scanGuiNotificationTypeByEventType.Add(eventType, notificationType);
	}

	/// <summary>
	/// Most of these event types share NotificationHackingStatusChanged, so one notification type
	/// can be created from many different events. Any event type absent from both tables produces
	/// no notification.
	/// </summary>
	private void BuildGameEventToScanNotificationMapping()
	{
		BindEventAndScanNotification(typeof(EventHackingOperationSuccessful), typeof(NotificationHackingOperationSuccessful));
		BindEventAndScanNotification(typeof(EventHackingOperationNodeStepComplete), typeof(NotificationHackingStatusChanged));
		BindEventAndScanNotification(typeof(EventHackingOperationMoveStepComplete), typeof(NotificationHackingStatusChanged));

		BindEventAndScanNotification(typeof(EventHackingOperationBackdoorDestroyed), typeof(NotificationHackingStatusChanged));
		BindEventAndScanNotification(typeof(EventHackingOperationBackdoorDiscovered), typeof(NotificationHackingOperationBackdoorDiscovered));
		BindEventAndScanNotification(typeof(EventHackingOperationBackdoorLost), typeof(NotificationHackingStatusChanged));
		BindEventAndScanNotification(typeof(EventHackingOperationBackdoorSoonDestroyed), typeof(NotificationHackingStatusChanged));

		BindEventAndScanNotification(typeof(EventHackingOperationCanceledByTargetLoss), typeof(NotificationHackingStatusChanged));
		BindEventAndScanNotification(typeof(EventHackingOperationCanceledByStartLoss), typeof(NotificationHackingStatusChanged));
		BindEventAndScanNotification(typeof(EventHackingOperationCanceledByRerouteLoss), typeof(NotificationHackingStatusChanged));
		BindEventAndScanNotification(typeof(EventHackingOperationTargetReplaced), typeof(NotificationHackingStatusChanged));
		BindEventAndScanNotification(typeof(EventHackingOperationTraceSuccessful), typeof(NotificationHackingStatusChanged));

		BindEventAndScanNotification(typeof(EventDefenseHackingProgramEncountered), typeof(NotificationHackingStatusChanged));

		BindEventAndScanNotification(typeof(EventTraitorPopulationDiscovered), typeof(NotificationHackingStatusChanged));
		BindEventAndScanNotification(typeof(EventTraitorPopulationRemovalFailed), typeof(NotificationHackingStatusChanged));
		BindEventAndScanNotification(typeof(EventTraitorPopulationRemovalSuccessful), typeof(NotificationHackingStatusChanged));

		BindEventAndScanNotification(typeof(EventHackingOperationDetected), typeof(NotificationHackingStatusChanged));
		BindEventAndScanNotification(typeof(EventHackingOperationOutcomesInvalid), typeof(NotificationHackingStatusChanged));
		BindEventAndScanNotification(typeof(EventHackingProgramActivationFailed), typeof(NotificationHackingStatusChanged));

		BindEventAndScanNotification(typeof(EventTraitorRemoved), typeof(NotificationTraitorRemoved));
	}

	/// <summary>
	/// Returns the stored list itself, not a copy, so changes made by a caller change the manager's
	/// data. It returns null when the lists do not exist, there is no player empire, or the
	/// player's index is outside the array.
	/// </summary>
	public List<GuiNotification> GetPlayerEmpireGuiNotifications()
	{
		if (guiNotificationsByEmpireIndex != null && Gui.PlayerEmpire != null)
		{
			if (0 <= Gui.PlayerEmpire.Index && Gui.PlayerEmpire.Index < guiNotificationsByEmpireIndex.Length)
			{
				return guiNotificationsByEmpireIndex[Gui.PlayerEmpire.Index];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the player's live scan list, with the same null cases as
	/// GetPlayerEmpireGuiNotifications.
	/// </summary>
	public List<GuiNotification> GetPlayerEmpireScanGuiNotifications()
	{
		if (scanGuiNotificationsByEmpireIndex != null && Gui.PlayerEmpire != null)
		{
			if (0 <= Gui.PlayerEmpire.Index && Gui.PlayerEmpire.Index < scanGuiNotificationsByEmpireIndex.Length)
			{
				return scanGuiNotificationsByEmpireIndex[Gui.PlayerEmpire.Index];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns 0 in the same cases where GetPlayerEmpireScanGuiNotifications returns null.
	/// </summary>
	public int GetPlayerEmpireScanGuiNotificationsCount()
	{
		if (scanGuiNotificationsByEmpireIndex != null && Gui.PlayerEmpire != null)
		{
			if (0 <= Gui.PlayerEmpire.Index && Gui.PlayerEmpire.Index < scanGuiNotificationsByEmpireIndex.Length)
			{
				return scanGuiNotificationsByEmpireIndex[Gui.PlayerEmpire.Index].Count;
			}
		}
		return 0;
	}

	/// <summary>
	/// Returns the first notification of type T in the player's main list. Because the list is
	/// priority-ordered, that is the one with the lowest Priority among matches. It returns null
	/// when no entry matches or the lists do not exist.
	/// </summary>
	public GuiNotification GetNotification<T>()
	{
		if (guiNotificationsByEmpireIndex == null)
		{
			return null;
		}
		if (0 <= Gui.PlayerEmpire.Index && Gui.PlayerEmpire.Index < guiNotificationsByEmpireIndex.Length)
		{
			return guiNotificationsByEmpireIndex[Gui.PlayerEmpire.Index].Find((GuiNotification guiNotification) => guiNotification is T);
		}
		return null;
	}

	/// <summary>
	/// If this notification is the one shown in its visible window, it is hidden, and the next
	/// unread notification can optionally be shown. Otherwise every player notification is hidden
	/// and this one is shown.
	/// </summary>
	public void ToggleGuiNotification(GuiNotification guiNotification, bool showNextUnread = false)
	{
		if (guiNotification.NotificationWindow.Visible && guiNotification.NotificationWindow.GuiNotification == guiNotification)
		{
			GuiNotification nextUnreadNotification = null;

			if (this.CanShowNotifications && showNextUnread)
			{
				// The next unread notification is found before the hide. When it uses the same
				// window as the one being hidden, the hide is made instant so the window can move
				// straight to the new content.
				nextUnreadNotification = GetNextUnreadGuiNotification();
			}

			HideGuiNotification(guiNotification, nextUnreadNotification != null && nextUnreadNotification.NotificationWindow == guiNotification.NotificationWindow);
			if (nextUnreadNotification != null)
			{
				ShowGuiNotification(nextUnreadNotification);
			}
		}
		else
		{
			HideAllGuiNotifications();
			ShowGuiNotification(guiNotification);
		}
	}

	/// <summary>
	/// Non-dismissible notifications are ignored. Otherwise the notification is hidden if its
	/// window is visible, then removed from whichever empire list holds it, in both sets. Each
	/// removal unloads and unbinds it, and a removal from a player list raises Remove.
	/// </summary>
	public void DismissGuiNotification(GuiNotification guiNotification, bool showNextUnread = false)
	{
		if (!guiNotification.IsDismissible)
		{
			return;
		}
		if (guiNotification.NotificationWindow != null && guiNotification.NotificationWindow.Visible)
		{
			HideGuiNotification(guiNotification);
		}
		// Both arrays and every list in them must exist, as they do after LoadGame, because each
		// entry is dereferenced without a null check.
		for (int i = 0; i < guiNotificationsByEmpireIndex.Length; i++)
		{
			List<GuiNotification> empireNotifications = guiNotificationsByEmpireIndex[i];
			if (empireNotifications.Remove(guiNotification))
			{
				guiNotification.Unload();
				guiNotification.Unbind();
				if (Gui.PlayerEmpire != null && Gui.PlayerEmpire.Index == i)
				{
					OnPlayerEmpireNotificationsCollectionChanged(CollectionChangeAction.Remove, guiNotification);
					// showNextUnread is honoured only for removals from the player's main list.
					// Scan removals never pop another notification.
					if (this.CanShowNotifications && showNextUnread)
					{
						ShowNextUnreadGuiNotification();
					}
				}
			}
		}

		for (int i = 0; i < scanGuiNotificationsByEmpireIndex.Length; i++)
		{
			List<GuiNotification> empireScanNotifications = scanGuiNotificationsByEmpireIndex[i];
			if (empireScanNotifications.Remove(guiNotification))
			{
				guiNotification.Unload();
				guiNotification.Unbind();
				if (Gui.PlayerEmpire != null && Gui.PlayerEmpire.Index == i)
				{
					OnPlayerEmpireNotificationsCollectionChanged(CollectionChangeAction.Remove, guiNotification);
				}
			}
		}
	}

	/// <summary>
	/// Hides, instantly, the window of every visible notification in the player's main list and
	/// clears the current notification. Scan notifications are not touched, and unlike
	/// HideGuiNotification no hide sound is played.
	/// </summary>
	public void HideAllGuiNotifications()
	{
		List<GuiNotification> playerEmpireGuiNotifications = this.GetPlayerEmpireGuiNotifications();
		
		if (playerEmpireGuiNotifications == null)
		{
			return;
		}

		for (int i = 0; i < playerEmpireGuiNotifications.Count; i++)
		{
			if (playerEmpireGuiNotifications[i] == null || playerEmpireGuiNotifications[i].NotificationWindow == null || !playerEmpireGuiNotifications[i].NotificationWindow.Visible)
			{
				continue;
			}
			Gui.GuiService.HideWindow(playerEmpireGuiNotifications[i].NotificationWindow, true);
			this.CurrentGuiNotification = null;
		}
	}

	/// <summary>
	/// Dismisses the player's main notifications, walking backwards because each dismissal removes
	/// the entry from this list. Entries without a window, and entries that are not dismissible,
	/// stay. Nothing new pops up, since showNextUnread keeps its default of false.
	/// </summary>
	public void DismissAllGuiNotifications()
	{
		List<GuiNotification> playerEmpireGuiNotifications = this.GetPlayerEmpireGuiNotifications();
		
		if (playerEmpireGuiNotifications == null)
		{
			return;
		}

		for (int i = playerEmpireGuiNotifications.Count - 1; i >= 0; i--)
		{
			if (playerEmpireGuiNotifications[i] == null || playerEmpireGuiNotifications[i].NotificationWindow == null)
			{
				continue;
			}
			this.DismissGuiNotification(playerEmpireGuiNotifications[i]);
			// The current notification is cleared on every visited entry, even when the dismissal
			// itself was skipped.
			this.CurrentGuiNotification = null;
		}
	}

	/// <summary>
	/// Even when a candidate is found, ShowGuiNotification may still refuse it because of
	/// CanShowNotifications or pausing.
	/// </summary>
	public void ShowNextUnreadGuiNotification()
	{
		GuiNotification nextUnreadNotification = this.GetNextUnreadGuiNotification();

		if (nextUnreadNotification != null)
		{
			ShowGuiNotification(nextUnreadNotification);
		}
	}

	/// <summary>
	/// Returns the first entry in priority order that is unread and either auto-pops or is forced
	/// to pop. It returns null when there is no such entry or no player list.
	/// </summary>
	public GuiNotification GetNextUnreadGuiNotification()
	{
		List<GuiNotification> playerEmpireGuiNotifications = this.GetPlayerEmpireGuiNotifications();
		
		if (playerEmpireGuiNotifications != null)
		{
			for (int i = 0; i < playerEmpireGuiNotifications.Count; i++)
			{
				GuiNotification guiNotification = playerEmpireGuiNotifications[i];
				if(!guiNotification.AlreadyRead && (guiNotification.AutoPopUp || guiNotification.ForceAutoPopup))
				{
					return guiNotification;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Runs the navigation in check-only mode with a step of +1, so nothing is shown or hidden.
	/// </summary>
	public bool CanNavigateToNextNotification(GuiNotification fromNotification)
	{
		bool result = false;

		this.ProcessNotificationNavigation(fromNotification, 1, out result, true);
		
		return result;
	}

	/// <summary>
	/// Runs the navigation in check-only mode with a step of -1.
	/// </summary>
	public bool CanNavigateToPreviousNotification(GuiNotification fromNotification)
	{
		bool result = false;
		
		this.ProcessNotificationNavigation(fromNotification, -1, out result, true);
		
		return result;
	}

	/// <summary>
	/// Runs the navigation for real with a step of +1. The can-navigate result is not needed here.
	/// </summary>
	public void NavigateToNextNotification(GuiNotification fromNotification)
	{
		bool unusedCanNavigate;
		this.ProcessNotificationNavigation(fromNotification, 1, out unusedCanNavigate, false);
	}

	public void NavigateToPreviousNotification(GuiNotification fromNotification)
	{
		bool unusedCanNavigate;
		this.ProcessNotificationNavigation(fromNotification, -1, out unusedCanNavigate, false);
	}

	/// <summary>
	/// Refuses when notifications are switched off, or when popping is paused and this notification
	/// can be delayed. Otherwise it makes this the current notification, plays the first-show or
	/// show sound according to AlreadyRead, binds and opens its window, and only then marks it
	/// read.
	/// </summary>
	public void ShowGuiNotification(GuiNotification guiNotification)
	{
		if ((this.PauseNotificationPopping && guiNotification.CanBeDelayed) || !this.CanShowNotifications)
		{
			return;
		}

		CurrentGuiNotification = guiNotification;

		if (!guiNotification.AlreadyRead)
		{
			Gui.PlaySoundTag(Gui.GetSoundDefinition(guiNotification.GuiElement, GuiNotification.SoundTag.OnFirstShow));
		}
		else
		{
			Gui.PlaySoundTag(Gui.GetSoundDefinition(guiNotification.GuiElement, GuiNotification.SoundTag.OnShow));
		}
		
		if (guiNotification.NotificationWindow != null)
		{
			guiNotification.NotificationWindow.GuiNotification = guiNotification;
			// FirstShow and the sound choice both read AlreadyRead before it is set to true below.
			// If the order were reversed, every notification would look already read.
			guiNotification.NotificationWindow.FirstShow = !guiNotification.AlreadyRead;
			Gui.GuiService.ShowWindow(guiNotification.NotificationWindow, false);
		}
		
		// Marks the current notification read, which is normally the one just shown. From then on
		// GetNextUnreadGuiNotification and soft end-turn blocking skip it.
		if (this.CurrentGuiNotification != null)
		{
			this.CurrentGuiNotification.AlreadyRead = true;
		}
	}

	/// <summary>
	/// Acts only when the notification's window is bound to it, so hiding a notification whose
	/// window now shows another one leaves that window alone. It plays the hide sound and clears
	/// the current notification.
	/// </summary>
	private void HideGuiNotification(GuiNotification guiNotification, bool instant = false)
	{
		if (guiNotification.NotificationWindow != null && guiNotification.NotificationWindow.IsBoundTo(guiNotification))
		{
			Gui.GuiService.HideWindow(guiNotification.NotificationWindow, instant);
			Gui.PlaySoundTag(Gui.GetSoundDefinition(guiNotification.GuiElement, GuiNotification.SoundTag.OnHide));
			CurrentGuiNotification = null;
		}
	}

	/// <summary>
	/// Navigation is refused when the player list is missing or empty, or when it does not contain
	/// fromNotification. A real move toggles fromNotification, which hides it when it is shown,
	/// then toggles the target, which normally hides all player notifications and shows the target.
	/// </summary>
	private void ProcessNotificationNavigation(GuiNotification fromNotification, int delta, out bool canNavigate, bool checkOnly)
	{
		canNavigate = false;

		List<GuiNotification> playerEmpireGuiNotifications = this.GetPlayerEmpireGuiNotifications();
		
		if (playerEmpireGuiNotifications != null && playerEmpireGuiNotifications.Count > 0 && playerEmpireGuiNotifications.Contains(fromNotification))
		{
			int currentIndex = playerEmpireGuiNotifications.IndexOf(fromNotification);
			// targetIndex receives the index after the shift, so it is the target position; currentIndex is also
			// advanced but not read again. From index 2 with delta -1, targetIndex is 1; from index 0
			// with delta -1, targetIndex is -1 and navigation is refused.
			int targetIndex = currentIndex += delta;

			// The bound is checked on the side that the step moves toward. From index 4 of 5 with
			// a step of +1, the target is 5, which is not below Count 5, so navigation is refused.
			if ((delta > 0 && playerEmpireGuiNotifications.Count > targetIndex) || (delta < 0 && targetIndex >= 0))
			{
				if (checkOnly)
				{
					canNavigate = true;
				}
				else
				{
					this.ToggleGuiNotification(fromNotification, false);
					this.ToggleGuiNotification(playerEmpireGuiNotifications[targetIndex], false);
				}
			}
		}
	}

	/// <summary>
	/// Adds the event mapping, then looks by reflection for a public property on this object's
	/// runtime type named "AutoPopup" plus the notification type's name from ToString. If that
	/// property exists, it is set from the registry setting with the same suffix, defaulting to
	/// true. Otherwise no setting is read.
	/// </summary>
	private void BindEventAndNotification(Type eventType, Type notificationType)
	{
		guiNotificationTypeByEventType.Add(eventType, notificationType);

		// Several event types map to the same notification type, so the same key can be read and
		// the same property set more than once.
		string registryKey = "Settings/Notifications/NotificationsCategory/AutoPopup" + notificationType.ToString();

		PropertyInfo property = GetType().GetProperty("AutoPopup" + notificationType.ToString());

		if (property != null)
		{
			property.SetValue(this, Cyrotor.Unity.Framework.Application.Registry.GetValue<bool>((StaticString)registryKey, true), null);
		}
	}

	/// <summary>
	/// Only event types listed here produce main-list notifications that can pop up and block the
	/// end of a turn. An event type that appeared in both tables would use its main entry, because
	/// RecordEventForEmpire tries this table first.
	/// </summary>
	private void BuildGameEventToNotificationMapping()
	{
		BindEventAndNotification(typeof(EventAcademyColonized), typeof(NotificationAcademyColonized));
		BindEventAndNotification(typeof(EventAcademyDiscovered), typeof(NotificationAcademyDiscovered));
		BindEventAndNotification(typeof(EventAcademyLevelup), typeof(NotificationAcademyLevelup));
		// Five alliance events share NotificationAllianceUpdate. Whether they merge into one entry
		// depends on that type being stackable.
		BindEventAndNotification(typeof(EventAllianceCreated), typeof(NotificationAllianceUpdate));
		BindEventAndNotification(typeof(EventAllianceDestroyed), typeof(NotificationAllianceUpdate));
		BindEventAndNotification(typeof(EventEmpireJoinedAlliance), typeof(NotificationAllianceUpdate));
		BindEventAndNotification(typeof(EventLeaveAlliance), typeof(NotificationAllianceUpdate));
		BindEventAndNotification(typeof(EventAllianceRenamed), typeof(NotificationAllianceUpdate));
		BindEventAndNotification(typeof(EventAnarchyStarted), typeof(NotificationAnarchyStarted));
		BindEventAndNotification(typeof(EventAutomatedFleetLost), typeof(NotificationAutomatedFleetLost));
		BindEventAndNotification(typeof(EventBailiffImminent), typeof(NotificationBailiffImminent));
		BindEventAndNotification(typeof(EventBailiffReport), typeof(NotificationBailiffReport));
		BindEventAndNotification(typeof(EventBattleSetup), typeof(NotificationBattleSetup));
		BindEventAndNotification(typeof(EventBattleReport), typeof(NotificationBattleReport));
		BindEventAndNotification(typeof(EventConstructionCompleted), typeof(NotificationConstructionsCompleted));
		BindEventAndNotification(typeof(EventConstructionQueueEmpty), typeof(NotificationConstructionQueueEmpty));
		BindEventAndNotification(typeof(EventContextualDiplomaticExchangeCancelled), typeof(NotificationContextualDiplomaticExchangeCancelled));
		BindEventAndNotification(typeof(EventContextualDiplomaticExchangeStarted), typeof(NotificationContextualDiplomaticExchangeStarted));
		BindEventAndNotification(typeof(EventContextualDiplomaticExchangeUpdated), typeof(NotificationContextualDiplomaticExchangeUpdated));
		BindEventAndNotification(typeof(EventCuriosityDiscovered), typeof(NotificationCuriosityDiscovered));
		BindEventAndNotification(typeof(EventCuriosityDiscoveredWithFleet), typeof(NotificationCuriosityDiscovered));
		BindEventAndNotification(typeof(EventCuriosityFailed), typeof(NotificationCuriosityFailed));
		BindEventAndNotification(typeof(EventCuriosityGuardian), typeof(NotificationCuriosityGuardian));
		BindEventAndNotification(typeof(EventDeedCompleted), typeof(NotificationDeedCompleted));
		BindEventAndNotification(typeof(EventDiplomaticContractStateChange), typeof(NotificationDiplomaticContractStateChange));
		BindEventAndNotification(typeof(EventDiplomaticMoodMessage), typeof(NotificationDiplomaticMoodMessage));
		BindEventAndNotification(typeof(EventDiplomaticRelationChange), typeof(NotificationDiplomaticRelationChange));
		BindEventAndNotification(typeof(EventElectionSurvey), typeof(NotificationElectionSurvey));
		BindEventAndNotification(typeof(EventEmpireCancelledAttackRestriction), typeof(NotificationEmpireCancelledAttackRestriction));
		BindEventAndNotification(typeof(EventEmpireEliminated), typeof(NotificationEmpireEliminated));
		BindEventAndNotification(typeof(EventEmpireIntroduction), typeof(NotificationEmpireIntroduction));
		BindEventAndNotification(typeof(EventEnemyAutomatedFleetsDestroyed), typeof(NotificationEnemyAutomatedFleetsDestroyed));
		BindEventAndNotification(typeof(EventFactionSwitched), typeof(NotificationFactionSwitched));
		BindEventAndNotification(typeof(EventFleetFinishedAutoExplore), typeof(NotificationFleetFinishedAutoExplore));
		BindEventAndNotification(typeof(EventFleetFinishedSleep), typeof(NotificationFleetFinishedSleep));
		BindEventAndNotification(typeof(EventForcedLawActivated), typeof(NotificationForcedLawActivated));
		BindEventAndNotification(typeof(EventForceTruceProposed), typeof(NotificationForceTruceProposed));
		BindEventAndNotification(typeof(EventForceTruceAnswered), typeof(NotificationForceTruceAnswered));
		BindEventAndNotification(typeof(EventGalaxyDiscoveryMilestoneReached), typeof(NotificationGalaxyDiscoveryMilestoneReached));
		BindEventAndNotification(typeof(EventGovernmentStarted), typeof(NotificationGovernmentStarted));
		BindEventAndNotification(typeof(EventGroundBattleSetup), typeof(NotificationGroundBattleSetup));
		BindEventAndNotification(typeof(EventGroundBattleReport), typeof(NotificationGroundBattleReport));
		BindEventAndNotification(typeof(EventGroundBattleAborted), typeof(NotificationGroundBattleAborted));
		BindEventAndNotification(typeof(EventHeroUnlockGaugeFilled), typeof(NotificationHeroRecruitment));
		BindEventAndNotification(typeof(EventHeroInjured), typeof(NotificationHeroInjured));
		BindEventAndNotification(typeof(EventHeroLevelup), typeof(NotificationHeroLevelup));
		BindEventAndNotification(typeof(EventHeroRecovered), typeof(NotificationHeroRecovered));
		BindEventAndNotification(typeof(EventHeroRecruited), typeof(NotificationHeroRecruited));
		BindEventAndNotification(typeof(EventHeroLeftUnassigned), typeof(NotificationHeroLeftUnassigned));
		BindEventAndNotification(typeof(EventInformationMessage), typeof(NotificationInformationMessage));
		BindEventAndNotification(typeof(EventLawCancelled), typeof(NotificationLawCancelled));
		BindEventAndNotification(typeof(EventNewDownloadableContent), typeof(NotificationNewDownloadableContent));
		BindEventAndNotification(typeof(EventNewForeignOutpostOnRootedNode), typeof(NotificationNewForeignOutpostOnRootedNode));
		BindEventAndNotification(typeof(EventLostRootsConnectivity), typeof(NotificationLostRootsConnectivity));
		BindEventAndNotification(typeof(EventLowEmpireManpower), typeof(NotificationLowEmpireManpower));
		BindEventAndNotification(typeof(EventLuxuryDiscovered), typeof(NotificationLuxuryDiscovered));
		BindEventAndNotification(typeof(EventMajorEmpireMet), typeof(NotificationMajorEmpireMet));
		BindEventAndNotification(typeof(EventMinigameObjectiveSecured), typeof(NotificationMinigameObjectiveSecured));
		BindEventAndNotification(typeof(EventMinorEmpireMet), typeof(NotificationMinorEmpireMet));
		BindEventAndNotification(typeof(EventMinorEmpireIntegrated), typeof(NotificationMinorEmpireIntegrated));
		BindEventAndNotification(typeof(EventMinorEmpireDead), typeof(NotificationMinorEmpireDead));
		BindEventAndNotification(typeof(EventMinorEmpireRazed), typeof(NotificationMinorEmpireRazed));
		BindEventAndNotification(typeof(EventSuzerainChanged), typeof(NotificationMinorEmpireSuzerainChanged));
		BindEventAndNotification(typeof(EventMinorEmpireUnderInfluence), typeof(NotificationMinorEmpireUnderInfluence));
		BindEventAndNotification(typeof(EventMarketplaceEventStarted), typeof(NotificationMarketplaceEventStarted));
		BindEventAndNotification(typeof(EventMarketplaceAdvertisementPosted), typeof(NotificationMarketplaceAdvertisementPosted));
		BindEventAndNotification(typeof(EventMothershipLost), typeof(NotificationMothershipLost));
		BindEventAndNotification(typeof(EventMothershipReclaimed), typeof(NotificationMothershipReclaimed));
		BindEventAndNotification(typeof(EventNarrativeEventBegun), typeof(NotificationNarrativeEventBegun));
		BindEventAndNotification(typeof(EventNarrativeEventCompleted), typeof(NotificationNarrativeEventCompleted));
		BindEventAndNotification(typeof(EventOnPlanet), typeof(NotificationCuriosityDiscovered));
		BindEventAndNotification(typeof(EventOutpostConcurrenced), typeof(NotificationOutpostConcurrence));
		BindEventAndNotification(typeof(EventOutpostLocked), typeof(NotificationOutpostLocked));
		BindEventAndNotification(typeof(EventOutpostLockedWithHonor), typeof(NotificationOutpostLockedWithHonor));
		BindEventAndNotification(typeof(EventOutpostTurnedToColony), typeof(NotificationOutpostToColony));
		BindEventAndNotification(typeof(EventOutpostLost), typeof(NotificationColonizationFailed));
		BindEventAndNotification(typeof(EventConstellationOwnerChanged), typeof(NotificationConstellationOwnerChanged));
		BindEventAndNotification(typeof(EventPlayDeckFreeCost), typeof(NotificationPlayDeckFreeCost));
		BindEventAndNotification(typeof(EventPlayDeckNewSlot), typeof(NotificationPlayDeckNewSlot));
		BindEventAndNotification(typeof(EventPoliticsUnlocked), typeof(NotificationPoliticsUnlocked));
		BindEventAndNotification(typeof(EventPopulationCollectionThresholdReached), typeof(NotificationPopulationCollectionThresholdReached));
		BindEventAndNotification(typeof(EventPopulationAlmostLost), typeof(NotificationPopulationAlmostLost));
		BindEventAndNotification(typeof(EventPopulationBoostEnded), typeof(NotificationPopulationBoostEnded));
		BindEventAndNotification(typeof(EventPopulationGained), typeof(NotificationPopulationGained));
		BindEventAndNotification(typeof(EventPopulationLost), typeof(NotificationPopulationLost));
		BindEventAndNotification(typeof(EventResourcesTransferStartedOnSystem), typeof(NotificationResourcesTransferred));
		BindEventAndNotification(typeof(EventResourcesTransferEndedOnFleet), typeof(NotificationResourcesTransferred));
		BindEventAndNotification(typeof(EventQuestBegun), typeof(NotificationQuestBegun));
		BindEventAndNotification(typeof(EventQuestChoiceEnded), typeof(NotificationQuestBegun));
		BindEventAndNotification(typeof(EventQuestParticipantActivated), typeof(NotificationQuestBegun));
		BindEventAndNotification(typeof(EventQuestCompleted), typeof(NotificationQuestCompleted));
		BindEventAndNotification(typeof(EventCompetitiveQuestWarning), typeof(NotificationCompetitiveQuestWarning));
		BindEventAndNotification(typeof(EventRebellionRogueFleetCreated), typeof(NotificationRebellionRogueFleetCreated));
		BindEventAndNotification(typeof(EventRebellionImminent), typeof(NotificationRebellionImminent));
		BindEventAndNotification(typeof(EventRootsColonized), typeof(NotificationRootsColonized));
		BindEventAndNotification(typeof(EventSpecialNodeDiscovered), typeof(NotificationSpecialNodeDiscovered));
		BindEventAndNotification(typeof(EventSpecialNodeLost), typeof(NotificationSpecialNodeLost));
		BindEventAndNotification(typeof(EventSpecialNodeOwned), typeof(NotificationSpecialNodeOwned));
		BindEventAndNotification(typeof(EventSystemGainedFromInfluence), typeof(NotificationSystemGainedFromInfluence));
		BindEventAndNotification(typeof(EventSystemLostToInfluence), typeof(NotificationSystemLostToInfluence));
		BindEventAndNotification(typeof(EventSystemUnderInfluence), typeof(NotificationSystemUnderInfluence));
		BindEventAndNotification(typeof(EventTechnologyNeeded), typeof(NotificationTechnologyNeeded));
		BindEventAndNotification(typeof(EventTechnologyUnlocked), typeof(NotificationTechnologyUnlocked));
		BindEventAndNotification(typeof(EventTechnologyStageUnlocked), typeof(NotificationTechnologyStageUnlocked));
		BindEventAndNotification(typeof(EventTimeBubbleCreated), typeof(NotificationTimeBubbleCreated));
		BindEventAndNotification(typeof(EventTimeBubbleExpired), typeof(NotificationTimeBubbleExpired));
		BindEventAndNotification(typeof(EventTimeBubbleUnused), typeof(NotificationTimeBubbleUnused));
		BindEventAndNotification(typeof(EventTradingHeadquarterUnlocked), typeof(NotificationTradingHeadquarterUnlocked));
		BindEventAndNotification(typeof(EventTradingBlockade), typeof(NotificationTradingBlockade));
		BindEventAndNotification(typeof(EventTradingSubsidiaryLost), typeof(NotificationTradingSubsidiaryLost));
		BindEventAndNotification(typeof(EventTradingSubsidiaryDestroyed), typeof(NotificationTradingSubsidiaryDestroyed));
		BindEventAndNotification(typeof(EventTradingHeadquarterLost), typeof(NotificationTradingHeadquarterLost));
		BindEventAndNotification(typeof(EventTradingHeadquarterDestroyed), typeof(NotificationTradingHeadquarterDestroyed));
		BindEventAndNotification(typeof(EventUniquePlanetDiscovered), typeof(NotificationUniquePlanetDiscovered));
		BindEventAndNotification(typeof(EventEmpireVictoryImminent), typeof(NotificationVictoryImminent));
		BindEventAndNotification(typeof(EventAllianceVictoryImminent), typeof(NotificationAllianceVictoryImminent));
		BindEventAndNotification(typeof(EventPlanetDestroyedWarning), typeof(NotificationPlanetDestroyed));
		BindEventAndNotification(typeof(EventMetaplotBegun), typeof(NotificationMetaplotBegun));
		BindEventAndNotification(typeof(EventMetaplotFinished), typeof(NotificationMetaplotFinished));
		BindEventAndNotification(typeof(EventFactionPactCancelled), typeof(NotificationFactionPactCancelled));
		BindEventAndNotification(typeof(EventPirateEmpireEliminated), typeof(NotificationPirateEmpireEliminated));
		BindEventAndNotification(typeof(EventShipLockedInGarrison), typeof(NotificationShipLockedFromCombat));
		BindEventAndNotification(typeof(EventShipLockedInGarrisonRecovered), typeof(NotificationShipLockedReactivated));
		BindEventAndNotification(typeof(EventEmpireFreeSuperColonization), typeof(NotificationEmpireFreeSuperColonization));
		BindEventAndNotification(typeof(EventGroundBattleOutcomeSelection), typeof(NotificationGroundBattleOutcomeSelection));
		BindEventAndNotification(typeof(EventGroundBattleOutcomeApplied), typeof(NotificationGroundBattleOutcomeApplied));
		BindEventAndNotification(typeof(EventFleetActionReady), typeof(NotificationFleetActionReady));
		BindEventAndNotification(typeof(EventInfluencedSystemPopulationConsumed), typeof(NotificationInfluencedSystemPopulationConsumed));
		BindEventAndNotification(typeof(EventNewUnlockedContent), typeof(NotificationNewUnlockedContent));
		BindEventAndNotification(typeof(EventPirateMissionReport), typeof(NotificationPirateMissionReport));
		BindEventAndNotification(typeof(EventSystemMarkedByPirates), typeof(NotificationSystemMarkedByPirates));
		BindEventAndNotification(typeof(EventObliteratorAttackReport), typeof(NotificationObliteratorAttackReport));
		BindEventAndNotification(typeof(EventObliteratorVictimReport), typeof(NotificationObliteratorVictimReport));
		BindEventAndNotification(typeof(EventIonWaveReport), typeof(NotificationIonWaveReport));
		BindEventAndNotification(typeof(EventJuggernautLocalActionEnded), typeof(NotificationJuggernautLocalActionEnded));
		BindEventAndNotification(typeof(EventRemainsSpawned), typeof(NotificationRemainsSpawned));
		BindEventAndNotification(typeof(EventHackingOperationOutcomeSelection), typeof(NotificationHackingOperationOutcomeSelection));
		BindEventAndNotification(typeof(EventHackingOperationOutcomeApplied), typeof(NotificationHackingOperationOutcomeApplied));
		BindEventAndNotification(typeof(EventResourcesStolenFromPirates), typeof(NotificationResourcesStolenFromPirates));
		BindEventAndNotification(typeof(EventHiddenHomeSystemDetected), typeof(NotificationHiddenHomeSystemDetected));
		BindEventAndNotification(typeof(EventHackingBeaconCreationFailed), typeof(NotificationHackingBeaconCreationFailed));
		BindEventAndNotification(typeof(EventDisplacementReport), typeof(NotificationDisplacementReport));
		BindEventAndNotification(typeof(EventDisplacementFailed), typeof(NotificationDisplacementReport));
		BindEventAndNotification(typeof(EventGhostSystemLost), typeof(NotificationGhostSystemLost));
		BindEventAndNotification(typeof(EventGhostPlanetLost), typeof(NotificationGhostPlanetLost));
		BindEventAndNotification(typeof(EventHackingOperationLeftUnassigned), typeof(NotificationHackingOperationLeftUnassigned));
		BindEventAndNotification(typeof(EventHackingOperationCanceledByTrace), typeof(NotificationImportantHackingStatusChanged));
		BindEventAndNotification(typeof(EventHackingOperationTracedButNotCanceled), typeof(NotificationImportantHackingStatusChanged));
		BindEventAndNotification(typeof(EventGhostSystemDiscoveredOnOwnedSystem), typeof(NotificationGhostSystemDiscoveredOnOwnedSystem));
	}

	/// <summary>
	/// Uses empire.Index without a range check, and requires both arrays to exist, which the event
	/// handler checks. The event is dropped when its type is in neither table or when Bind returns
	/// false.
	/// </summary>
	private void RecordEventForEmpire(GameEvent gameEvent, Empire empire)
	{
		List<GuiNotification> guiNotificationsOfEmpire = guiNotificationsByEmpireIndex[empire.Index];

		List<GuiNotification> scanGuiNotificationsOfEmpire = scanGuiNotificationsByEmpireIndex[empire.Index];

		// The main mapping is tried first, and isMainNotification records which table matched. A new
		// notification goes into the main list when isMainNotification is true and into the scan list when it is
		// false, and only main-list notifications can auto-pop.
		bool isMainNotification = this.guiNotificationTypeByEventType.TryGetValue(gameEvent.GetType(), out Type notificationType);
		if (!isMainNotification)
		{
			if (!this.scanGuiNotificationTypeByEventType.TryGetValue(gameEvent.GetType(), out notificationType))
			{
				return;
			}
		}

		GuiNotification guiNotification = null;
		// Only notification types that implement IStackableNotification are eligible to be merged
		// with an existing entry.
		if (typeof(IStackableNotification).IsAssignableFrom(notificationType))
		{
			guiNotification = this.FindExistingGuiNotificationMultiple(notificationType, guiNotificationsOfEmpire, gameEvent);
		}

		if (guiNotification != null)
		{
			// A stacked event is bound onto the existing notification. Its position in the list
			// stays the same, and only a Refresh is raised.
			if (!guiNotification.Bind(gameEvent))
			{
				return;
			}
			if (empire == Gui.PlayerEmpire)
			{
				OnPlayerEmpireNotificationsCollectionChanged(CollectionChangeAction.Refresh, guiNotification);
			}
		}
		else
		{
			// Activator.CreateInstance needs a public parameterless constructor. Every mapped type
			// must derive from GuiNotification, or the as-cast gives null and the next call
			// throws.
			guiNotification = (Activator.CreateInstance(notificationType) as GuiNotification);
			// Components are registered before Bind, so Bind runs on a fully registered instance.
			guiNotification.RegisterComponents();
			if (!guiNotification.Bind(gameEvent))
			{
				return;
			}
			// The result of Load is not checked here, unlike in LoadGame, so a new notification is
			// inserted whatever Load returns.
			guiNotification.Load();

			if (isMainNotification)
			{
				InsertNotificationBasedOnPriority(guiNotificationsOfEmpire, guiNotification);
			}
			else
			{
				InsertNotificationBasedOnPriority(scanGuiNotificationsOfEmpire, guiNotification);
			}

			if (empire == Gui.PlayerEmpire)
			{
				OnPlayerEmpireNotificationsCollectionChanged(CollectionChangeAction.Add, guiNotification);

				// The load sound plays only when the notification's GUI element defines one. The
				// lookup is repeated for the call.
				GuiElementSoundCollection.SoundDefinition soundDefinition = Gui.GetSoundDefinition(guiNotification.GuiElement, GuiNotification.SoundTag.OnLoadEvent);
				if (soundDefinition != null)
				{
					Gui.PlaySoundTag(Gui.GetSoundDefinition(guiNotification.GuiElement, GuiNotification.SoundTag.OnLoadEvent));
				}
			}
		}
		// Auto-pop is limited to main-list notifications of the player empire, and only when
		// showing is enabled and nothing is current. AlreadyRead is not checked, so a stacked
		// notification that was already read can pop again.
		if (isMainNotification && empire == Gui.PlayerEmpire && this.CanShowNotifications && this.CurrentGuiNotification == null && (guiNotification.AutoPopUp || guiNotification.ForceAutoPopup))
		{
			// With no current notification, the toggle normally takes its hide-all-then-show path.
			ToggleGuiNotification(guiNotification);
		}
	}

	/// <summary>
	/// Inserts after every entry whose Priority is less than or equal to the new one, so lower
	/// values come first and equal priorities keep their arrival order. With priorities [1,2,2,5]
	/// and a new 2, i stops at 3 and the result is [1,2,2,2,5]. A new 9 reaches i = 4, which equals
	/// Count, so it is appended.
	/// </summary>
	private void InsertNotificationBasedOnPriority(IList<GuiNotification> guiNotificationsOfEmpire, GuiNotification guiNotification)
	{
		int i = 0;
		for (int j = 0; j < guiNotificationsOfEmpire.Count; j++)
		{
			if (guiNotificationsOfEmpire[j].Priority > guiNotification.Priority)
			{
				break;
			}
			i++;
		}
		if (i < guiNotificationsOfEmpire.Count)
		{
			guiNotificationsOfEmpire.Insert(i, guiNotification);
			return;
		}
		guiNotificationsOfEmpire.Add(guiNotification);
	}

	/// <summary>
	/// The type test uses exact equality, so an instance of a subclass of notificationType never
	/// matches. The first related entry in list order is returned, or null if none is related.
	/// </summary>
	private GuiNotification FindExistingGuiNotificationMultiple(Type notificationType, List<GuiNotification> guiNotificationsOfEmpire, GameEvent gameEvent)
	{
		for (int i = 0; i < guiNotificationsOfEmpire.Count; i++)
		{
			if (guiNotificationsOfEmpire[i].GetType() == notificationType)
			{
				// The cast cannot yield null, because RecordEventForEmpire calls this method only
				// for types that implement IStackableNotification.
				IStackableNotification stackableNotification = guiNotificationsOfEmpire[i] as IStackableNotification;
				if (stackableNotification.IsRelated(gameEvent))
				{
					return guiNotificationsOfEmpire[i];
				}
			}
		}
		return null;
	}

	private void OnPlayerEmpireNotificationsCollectionChanged(CollectionChangeAction changeAction, object element)
	{
		if (this.PlayerEmpireNotificationsCollectionChanged != null)
		{
			// The sender is always this manager. The element is either the notification concerned
			// or, for a change of the current notification, its new value.
			this.PlayerEmpireNotificationsCollectionChanged(this, new CollectionChangeEventArgs(changeAction, element));
		}
	}

	private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
	{
		// An EmpireEvent is recorded only for its own empire. Any other event is offered to every
		// empire in the game, and each empire gets its own notification instance.
		EmpireEvent empireEvent = e.RaisedEvent as EmpireEvent;
		if (empireEvent != null)
		{
			// Before LoadGame and after UnbindServices the lists are null, and the event is
			// dropped.
			if (this.guiNotificationsByEmpireIndex == null || this.scanGuiNotificationsByEmpireIndex == null)
			{
				return;
			}
			this.RecordEventForEmpire(empireEvent, empireEvent.Empire as Empire);
			return;
		}
		else
		{
			if (this.guiNotificationsByEmpireIndex == null || this.scanGuiNotificationsByEmpireIndex == null)
			{
				return;
			}
			for (int i = 0; i < Gui.Game.Empires.Length; i++)
			{
				Empire empire = Gui.Game.Empires[i];
				this.RecordEventForEmpire(e.RaisedEvent, empire);
			}
		}
	}

	/// <summary>
	/// Reacts only to the finished-and-locked turn state. Each notification in every empire's
	/// lists, in both sets, loses one turn, and entries reaching 0 or less are dismissed. A value
	/// of 2 is dismissed at the end of the second such turn.
	/// </summary>
	private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (e.GameClientStateType == typeof(GameClientState_Turn_FinishedAndLocked))
		{
			// Both arrays are used without a null check, so this handler needs the lists created
			// by LoadGame.
			for (int i = 0; i < this.guiNotificationsByEmpireIndex.Length; i++)
			{
				List<GuiNotification> empireNotifications = this.guiNotificationsByEmpireIndex[i];
				// Backwards, because a dismissal removes the entry from this list. A
				// non-dismissible entry stays and keeps counting below zero.
				for (int j = empireNotifications.Count - 1; j >= 0; j--)
				{
					empireNotifications[j].TurnsBeforeAutoDismiss--;
					if (empireNotifications[j].TurnsBeforeAutoDismiss <= 0)
					{
						// showNextUnread is left at false, so an auto-dismissal never pops another
						// notification.
						this.DismissGuiNotification(empireNotifications[j]);
					}
				}
			}

			for (int i = 0; i < this.scanGuiNotificationsByEmpireIndex.Length; i++)
			{
				List<GuiNotification> empireScanNotifications = this.scanGuiNotificationsByEmpireIndex[i];
				for (int j = empireScanNotifications.Count - 1; j >= 0; j--)
				{
					empireScanNotifications[j].TurnsBeforeAutoDismiss--;
					if (empireScanNotifications[j].TurnsBeforeAutoDismiss <= 0)
					{
						this.DismissGuiNotification(empireScanNotifications[j]);
					}
				}
			}
		}
	}

	/// <summary>
	/// Returning false refuses the end of the turn. Only the player's main list is checked, in
	/// priority order. A hard blocker always refuses, while a soft blocker refuses only while
	/// unread and only when force is false.
	/// </summary>
	private bool EndTurnValidator(bool force)
	{
		// This assumes LoadGame has filled the player's list; the player empire index is used
		// without a range check. With no game window there is no player empire nor its notifications.
		if (Gui.PlayerEmpire == null || guiNotificationsByEmpireIndex == null)
		{
			return true;
		}
		List<GuiNotification> playerNotifications = this.guiNotificationsByEmpireIndex[Gui.PlayerEmpire.Index];
		for (int i = 0; i < playerNotifications.Count; i++)
		{
			GuiNotification guiNotification = playerNotifications[i];
			if ((!force && guiNotification.SoftEndTurnBlocker && !guiNotification.AlreadyRead) || guiNotification.HardEndTurnBlocker)
			{
				// The first blocker found in priority order is shown, and end turn is refused. One
				// already shown in its window is not shown again each time end turn is asked.
				if (guiNotification.NotificationWindow == null || !guiNotification.NotificationWindow.Shown || !guiNotification.NotificationWindow.IsBoundTo(guiNotification))
				{
					ShowGuiNotification(guiNotification);
				}
				return false;
			}
		}
		return true;
	}
}
