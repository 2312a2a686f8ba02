/*
 * Runs the end-turn HUD: the end-turn button and turn counter, the common, overtime and
 * last-player timer arcs, idle-fleet cycling, the competitor ring and sync icon in multiplayer,
 * the alliance request toggle, and an optional real-time clock. OnGameCreated waits for each
 * service and assigns it through a property whose setter detaches handlers from the previous
 * instance before attaching them to the new one, and OnGameReleasing sets those properties back to
 * null to detach everything. Most event handlers only mark the window Dirty, leaving the rebuild
 * to Refresh, while SpecificUpdate does per-frame work such as the hover panel, global timer text,
 * arc dots and out-of-time effects. Timer fields written by the EndTurnTimeChanged handler are
 * shared by RefreshEndTurnTimer and RefreshOutOfTimeAnimations.
 */
#define ENABLE_DIAGNOSTICS
#region Using clauses.===================================================
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Extensions;
using Cyrotor.IO;
using Cyrotor.Path;
using Cyrotor.Unity;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.View;
using Cyrotor.Unity.AI;
#endregion Using clauses.

/// <summary>
/// Implementing IInputHandler lets the EndTurn input action reach HandleInput, next to the
/// on-screen button callbacks.
/// </summary>
public class EndTurnWindow : GuiWindow, IInputHandler
#region Properties.==================================================
{
	// Internal Inner Class
	private class IdleFleetsComparer : IComparer<Fleet>
	{
		public IdleFleetsComparer()
		{
		}

		/// <summary>
		/// Sorts by node index first and GUID second, so fleets on the same node end up next to
		/// each other and the order is stable across re-sorts. For example (node 3, guid 10), (node
		/// 1, guid 20) and (node 3, guid 5) become node1/20, node3/5, node3/10. That stability
		/// matters because nextIdleFleetId is a plain index into the sorted list.
		/// </summary>
		public int Compare(Fleet x, Fleet y)
		{
			if (x.NodePosition.NodeIndex == y.NodePosition.NodeIndex)
			{
				return x.GUID.CompareTo(y.GUID);
			}
			else
			{
				return x.NodePosition.NodeIndex.CompareTo(y.NodePosition.NodeIndex);
			}
		}
	}

	#region Public Scene links.=========================================

	[Header("Groups")]
	public GuiPanel NormalViewGroup;
	/// <summary>
	/// Tint written to BackgroundCircle and every entry of DynamicColorPrimitives while scan view
	/// is off; ScanColor replaces it while scan view is on.
	/// </summary>
	public Color NormalColor;
	public GuiPanel ScanViewGroup;
	public Color ScanColor;
	/// <summary>
	/// Each entry gets its TintColor overwritten whenever the scan-view state changes, or on the
	/// first refresh after showing.
	/// </summary>
	public AgePrimitive[] DynamicColorPrimitives;

	[Header("End Turn Buttons")]
	public AgeControlButton EndTurnButton;
	public AgePrimitive BackgroundCircle;
	/// <summary>
	/// When assigned, its OnRefresh callback sets the end-turn button's Enable, and Refresh defers
	/// to it; when absent, Refresh sets Enable itself.
	/// </summary>
	public GuiTutorialDisablerTarget EndTurnDisabler;
	public AgeControlButton GameMenuButton;
	public AgeControlButton ApplyMovementsButton;
	public AgeControlButton NextIdleFleetButton;
	/// <summary>
	/// Started while at least one idle fleet exists and reset as soon as none remain.
	/// </summary>
	public AgeModifierSet NextIdleFleetBlinkingAnimation;
	/// <summary>
	/// Shows the idle-fleet count, capped at the text "9+" from ten fleets upward.
	/// </summary>
	public AgePrimitiveLabel IdleFleetsCountLabel;
	/// <summary>
	/// Highlighted when an auto-popup notification arrives or an end turn is requested in scan
	/// view; clicking it toggles scan view.
	/// </summary>
	public AgeTransform PendingNotificationButton;
	/// <summary>
	/// Enabled only for the hosting player while the sync state is ChecksumMismatch; clicking it
	/// opens the return-to-lobby prompt.
	/// </summary>
	public AgeControlButton DesyncButton;
	public AgeControlToggle RequestToggle;
	public AgeTransform RequestTable;
	/// <summary>
	/// Visible whenever the request toggle is disabled or switched off.
	/// </summary>
	public AgePrimitiveImage ToggleIconCrossed;
	public AgePrimitiveLabel EndTurnTitle;
	public AgePrimitiveLabel TurnLabel;

	[Header("Timers")]
	public AgePrimitiveLabel GlobalTimerLabel;
	/// <summary>
	/// At most one of the common and last-player arcs is visible at a time, because each requires a
	/// different currentTimerType. The overtime arc can appear alongside the common arc as its
	/// leading segment.
	/// </summary>
	public AgePrimitiveArc CommonTimerArc;
	public AgePrimitiveArc OvertimeTimerArc;
	public AgePrimitiveArc LastPlayerTimerArc;
	/// <summary>
	/// Each dot is moved to the MaxAngle of its arc every frame while that arc is visible.
	/// </summary>
	public AgePrimitiveImage CommonTimerDot;
	public AgePrimitiveImage OvertimeTimerDot;
	public AgePrimitiveImage LastPlayerTimerDot;

	[Header("Animations")]
	public AgeTransform EndingTurnAnimation;
	public AgeTransform TurnEndedAnimation1;
	public AgeTransform TurnEndedAnimation2;
	public AgePrimitiveImage ChampagneCap;
	public AgePrimitiveImage FourTriangles;

	[Header("Competitors")]
	public AgeTransform CompetitorsCircularTable;
	public Transform CompetitorOrbitalPrefab;
	public PlayersListPanel PlayersListPanel;
	public RequestsListPanel RequestsListPanel;

	[Header("Sync Status")]
	public AgeTransform SyncGroup;
	public AgePrimitiveImage SyncIcon;
	public AgeTooltip SyncTooltip;

	[Header("Real Time Clock")]
	public AgePrimitiveLabel RealTimeClockLabel;
	#endregion Public Scene links.

	#region Internal fields===============================================

	/// <summary>
	/// Seconds the cursor must stay over the end-turn button before the players list fades in.
	/// </summary>
	private const float DelayBeforeShowingPlayersListPanel = 1f;
	/// <summary>
	/// Player count up to which the wider polar layout (the Min constants) is used for the
	/// competitor ring.
	/// </summary>
	private const int CompetitorThresholdForPolarAngle = 8;
	/// <summary>
	/// BindCompetitorOrbitalSlots hands these pairs to PolarStartAngle and PolarSpacing. With eight
	/// or fewer players the table gets 368 and -13; above eight it gets 390 and -11.
	/// </summary>
	private const float CompetitorCircularTablePolarStartAngleMin = 368.0f;
	private const float CompetitorCircularTablePolarStartAngleMax = 390.0f;
	private const float CompetitorCircularTablePolarSpacingMin = -13.0f;
	private const float CompetitorCircularTablePolarSpacingMax = -11.0f;

	/// <summary>
	/// Green is the normal common-arc tint and blue the normal overtime tint. All of these switch
	/// to red in out-of-time mode and are restored when leaving Turn_Main.
	/// </summary>
	private static Color greenColor = Gui.ColorFrom255Based(82, 206, 143, 255);
	private static Color blueColor = Gui.ColorFrom255Based(52, 177, 255, 255);
	private static Color redColor = Gui.ColorFrom255Based(255, 97, 97, 255);
	private CoordinationRequestLabelsWindow coordinationRequestLabelsWindow = null;
	/// <summary>
	/// Refilled and re-sorted by UpdateIdleFleetsCollectionAndButton on every fleet-related change;
	/// nextIdleFleetId indexes into it.
	/// </summary>
	private List<Fleet> idleFleets = new List<Fleet>();
	private IdleFleetsComparer idleFleetsComparer = new IdleFleetsComparer();
	private FleetsScreen fleetsScreen;
	/// <summary>
	/// GetNextIdleFleet increments this before reading. Starting from zero with three idle fleets,
	/// the first press therefore selects index 1, then 2, then wraps to 0.
	/// </summary>
	private int nextIdleFleetId;

	private Session session;
	private LobbySlot playerLobbySlot;
	private GameClient gameClient;

	/// <summary>
	/// Copied from lobby data in OnBeginShow, and cleared when the game is released.
	/// </summary>
	private bool useGlobalTimer = false;
	/// <summary>
	/// Set from EndTurnTimeChanged; currentTimerEndTime minus Game.Time gives the seconds left on
	/// whichever timer is current.
	/// </summary>
	private double currentTimerDuration;
	private double currentTimerEndTime;
	/// <summary>
	/// Updated only when the incoming timer type is None, so it keeps the common timer's length
	/// while an overtime or last-player timer runs; the arc ratios depend on this.
	/// </summary>
	private double commonTimerDuration;
	private GameTimerType currentTimerType = GameTimerType.None;
	/// <summary>
	/// Rebuilt on every Refresh from the competitor slots whose unready icon is visible.
	/// </summary>
	private List<CompetitorOrbitalSlot> unreadySlots = new List<CompetitorOrbitalSlot>();
	/// <summary>
	/// Gates the red tint and the beep loop. RefreshOutOfTimeAnimations sets it once per entry, and
	/// it is cleared on hide or when leaving Turn_Main, which also ends PlayCountdownBeeps at its
	/// next check.
	/// </summary>
	private bool inOutOfTimeMode;

	private bool endTurnValidated;
	/// <summary>
	/// Holds the one-frame delayed highlight started in scan view, so EndTurnValidated can stop it
	/// before it fires.
	/// </summary>
	private UnityEngine.Coroutine pendingNotificationCoroutine;

	/// <summary>
	/// Non-null exactly while the clock coroutine was started by this window and not yet stopped.
	/// </summary>
	private UnityEngine.Coroutine updateRealTimeClockCoroutine;
	/// <summary>
	/// Captured in Load from the localization service; used for the culture-dependent clock format.
	/// </summary>
	private CultureInfo currentCultureInfo;
	private bool displayRealTimeClock;
	/// <summary>
	/// Last scan-view state applied to the groups and tints, so the swap and recolour only run on a
	/// change or on firstRefresh.
	/// </summary>
	private bool isInScanViewCache;
	/// <summary>
	/// Minute last written to the clock label; -1 forces the next tick to rewrite it.
	/// </summary>
	private int lastRealTimeMinute = -1;
	/// <summary>
	/// Set on each show so the first Refresh applies the view groups and colours even if the
	/// scan-view state matches the cache.
	/// </summary>
	private bool firstRefresh = true;

	#endregion Internal fields.

	#region Services dependencies.=======================================

	/// <summary>
	/// Weak references whose setters subscribe handlers on Target, and only while the target is
	/// still alive.
	/// </summary>
	private Cyrotor.WeakReference<IEndTurnService> privateEndTurnService = null;
	private Cyrotor.WeakReference<ISynchronizationService> privateSynchronizationService = null;
	private Cyrotor.WeakReference<IPlayerRepositoryService> privatePlayerRepositoryService = null;
	private Cyrotor.WeakReference<IAIClientService> privateAIService = null;
	private Cyrotor.WeakReference<ISessionService> privateSessionService = null;
	private Cyrotor.WeakReference<Cyrotor.Unity.Event.IEventService> privateEventService = null;
	private Cyrotor.WeakReference<IEncounterRepositoryService> privateEncounterRepositoryService = null;
	private Cyrotor.WeakReference<IGuiGameWindowService> privateGuiGameWindowService = null;
	/// <summary>
	/// Held directly rather than weakly; their setters follow the same detach-then-attach pattern.
	/// </summary>
	private IAllianceRepositoryService privateAllianceRepositeryService = null;
	private ICoordinationRequestRepositoryService coordinationRequestRepositeryService = null;
	private ILayerService privateLayerService = null;
	private IGuiOptionsService privateGuiOptionsService = null;
	private IViewService privateViewService = null;
	private IGuiNotificationService privateGuiNotificationService = null;

	#endregion Services dependencies.

	#region Properties====================================================

	/// <summary>
	/// The setter unsubscribes from the old empire's labour, defense and education agencies before
	/// subscribing to the new one. Reassigning the same empire therefore never leaves a handler
	/// attached twice, and null simply detaches.
	/// </summary>
	public Empire PlayerEmpire
	{
		get
		{
			return privatePlayerEmpire;
		}
		set
		{
			if (privatePlayerEmpire != null)
			{
				DepartmentOfLabour departmentOfLabour = privatePlayerEmpire.GetAgency<DepartmentOfLabour>();
				if (departmentOfLabour != null)
				{
					departmentOfLabour.EntityActionsChanged -= DepartmentOfLabour_EntityActionsChanged;
				}
				DepartmentOfDefense departmentOfDefense = privatePlayerEmpire.GetAgency<DepartmentOfDefense>();
				if (departmentOfDefense != null)
				{
					departmentOfDefense.FleetsCollectionChange -= DepartmentOfDefense_FleetsCollectionChange;
				}
				DepartmentOfEducation departmentOfEducation = privatePlayerEmpire.GetAgency<DepartmentOfEducation>();
				if (departmentOfEducation != null)
				{
					departmentOfEducation.ActiveHeroesCollectionChange -= DepartmentOfEducation_ActiveHeroesCollectionChange;
				}
			}
			privatePlayerEmpire = value;
			if (privatePlayerEmpire != null)
			{
				DepartmentOfLabour departmentOfLabour = privatePlayerEmpire.GetAgency<DepartmentOfLabour>();
				if (departmentOfLabour != null)
				{
					departmentOfLabour.EntityActionsChanged += DepartmentOfLabour_EntityActionsChanged;
				}
				DepartmentOfDefense departmentOfDefense = privatePlayerEmpire.GetAgency<DepartmentOfDefense>();
				if (departmentOfDefense != null)
				{
					departmentOfDefense.FleetsCollectionChange += DepartmentOfDefense_FleetsCollectionChange;
				}
				DepartmentOfEducation departmentOfEducation = privatePlayerEmpire.GetAgency<DepartmentOfEducation>();
				if (departmentOfEducation != null)
				{
					departmentOfEducation.ActiveHeroesCollectionChange += DepartmentOfEducation_ActiveHeroesCollectionChange;
				}
			}
		}
	}

	/// <summary>
	/// Set to false at Turn_Begin on the host and true on clients. It becomes true again on the
	/// host when the AI client reports Sleeping.
	/// </summary>
	public bool AreAIsReady { get; set; }

	/// <summary>
	/// Checks Gui.PlayerEmpire, not the PlayerEmpire property, and reports false while no alliance
	/// service is assigned.
	/// </summary>
	public bool IsPlayerInAlliance
	{
		get
		{
			if (AllianceRepositeryService != null)
			{
				return (AllianceRepositeryService.FindAllianceOf(Gui.PlayerEmpire)) != null;
			}
			return false;
		}
	}

	/// <summary>
	/// Mirrors RequestToggle.State, and is pushed to the coordination request service whenever it
	/// changes.
	/// </summary>
	public bool CanSeeRequest { get; private set; }

	// private variable
	private Empire privatePlayerEmpire = null;

	/// <summary>
	/// Hooks the client-state, timer, end-turn-requested and end-turn-validated events, which drive
	/// Dirty, the timer fields and the pending-notification highlight.
	/// </summary>
	public Cyrotor.WeakReference<IEndTurnService> EndTurnService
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
				privateEndTurnService.Target.EndTurnTimeChanged -= IEndTurnService_EndTurnTimeChanged;
				privateEndTurnService.Target.EndTurnRequested -= IEndTurnService_EndTurnRequested;
				privateEndTurnService.Target.EndTurnValidated -= IEndTurnService_EndTurnValidated;
			}

			privateEndTurnService = value;

			if (privateEndTurnService != null && privateEndTurnService.Target != null)
			{
				privateEndTurnService.Target.GameClientStateChange += IEndTurnService_GameClientStateChange;
				privateEndTurnService.Target.EndTurnTimeChanged += IEndTurnService_EndTurnTimeChanged;
				privateEndTurnService.Target.EndTurnRequested += IEndTurnService_EndTurnRequested;
				privateEndTurnService.Target.EndTurnValidated += IEndTurnService_EndTurnValidated;
			}
		}
	}

	/// <summary>
	/// Hooked only in multiplayer sessions; its state changes go to RefreshSyncState.
	/// </summary>
	public Cyrotor.WeakReference<ISynchronizationService> SynchronizationService
	{
		get
		{
			return privateSynchronizationService;
		}

		set
		{
			if (privateSynchronizationService != null && privateSynchronizationService.Target != null)
			{
				privateSynchronizationService.Target.SynchronizationStateChanged -= ISynchronizationService_SynchronizationStateChanged;
			}

			privateSynchronizationService = value;

			if (privateSynchronizationService != null && privateSynchronizationService.Target != null)
			{
				privateSynchronizationService.Target.SynchronizationStateChanged += ISynchronizationService_SynchronizationStateChanged;
			}
		}
	}

	/// <summary>
	/// Any player repository change only marks the window Dirty.
	/// </summary>
	public Cyrotor.WeakReference<IPlayerRepositoryService> PlayerRepositoryService
	{
		get
		{
			return privatePlayerRepositoryService;
		}

		set
		{
			if (privatePlayerRepositoryService != null && privatePlayerRepositoryService.Target != null)
			{
				privatePlayerRepositoryService.Target.OnChange -= IPlayerRepositoryService_OnChange;
			}

			privatePlayerRepositoryService = value;

			if (privatePlayerRepositoryService != null && privatePlayerRepositoryService.Target != null)
			{
				privatePlayerRepositoryService.Target.OnChange += IPlayerRepositoryService_OnChange;
			}
		}
	}

	/// <summary>
	/// A Sleeping AI client state sets AreAIsReady and marks the window Dirty.
	/// </summary>
	public Cyrotor.WeakReference<IAIClientService> AIService
	{
		get
		{
			return privateAIService;
		}

		set
		{
			if (privateAIService != null && privateAIService.Target != null)
			{
				privateAIService.Target.CurrentClientStateChanged -= IAIService_CurrentStateChanged;
			}

			privateAIService = value;

			if (privateAIService != null && privateAIService.Target != null)
			{
				privateAIService.Target.CurrentClientStateChanged += IAIService_CurrentStateChanged;
			}
		}
	}

	/// <summary>
	/// Game events are filtered for garrison, docking and battle events in
	/// EventService_EventRaised.
	/// </summary>
	public Cyrotor.WeakReference<Cyrotor.Unity.Event.IEventService> EventService
	{
		get
		{
			return privateEventService;
		}

		set
		{
			if (privateEventService != null && privateEventService.Target != null)
			{
				privateEventService.Target.EventRaised -= EventService_EventRaised;
			}

			privateEventService = value;

			if (privateEventService != null && privateEventService.Target != null)
			{
				privateEventService.Target.EventRaised += EventService_EventRaised;
			}
		}
	}

	/// <summary>
	/// The session change handler re-reads the cached session from this service's Target.
	/// </summary>
	public Cyrotor.WeakReference<ISessionService> SessionService
	{
		get
		{
			return privateSessionService;
		}

		set
		{
			if (privateSessionService != null && privateSessionService.Target != null)
			{
				privateSessionService.Target.SessionChange -= SessionService_SessionChange;
			}

			privateSessionService = value;

			if (privateSessionService != null && privateSessionService.Target != null)
			{
				privateSessionService.Target.SessionChange += SessionService_SessionChange;
			}
		}
	}

	/// <summary>
	/// Encounter repository changes only mark the window Dirty.
	/// </summary>
	public Cyrotor.WeakReference<IEncounterRepositoryService> EncounterRepositoryService
	{
		get
		{
			return privateEncounterRepositoryService;
		}

		set
		{
			if (privateEncounterRepositoryService != null && privateSessionService.Target != null)
			{
				privateEncounterRepositoryService.Target.EncounterRepositoryChange -= EncounterRepositoryService_EncounterRepositoryChange;
			}

			privateEncounterRepositoryService = value;

			if (privateEncounterRepositoryService != null && privateSessionService.Target != null)
			{
				privateEncounterRepositoryService.Target.EncounterRepositoryChange += EncounterRepositoryService_EncounterRepositoryChange;
			}
		}
	}

	/// <summary>
	/// Saving-status changes dirty the window, and screen visibility changes enable or disable the
	/// request panel toggles.
	/// </summary>
	public Cyrotor.WeakReference<IGuiGameWindowService> GuiGameWindowService
	{
		get
		{
			return privateGuiGameWindowService;
		}

		set
		{
			if (privateGuiGameWindowService != null && privateGuiGameWindowService.Target != null)
			{
				privateGuiGameWindowService.Target.SavingStatusChanged -= IGuiGameWindowService_SavingStatusChanged;
				privateGuiGameWindowService.Target.ScreenVisibilityChanged -= IGuiGameWindowService_ScreenVisibilityChanged;
			}

			privateGuiGameWindowService = value;

			if (privateGuiGameWindowService != null && privateGuiGameWindowService.Target != null)
			{
				privateGuiGameWindowService.Target.SavingStatusChanged += IGuiGameWindowService_SavingStatusChanged;
				privateGuiGameWindowService.Target.ScreenVisibilityChanged += IGuiGameWindowService_ScreenVisibilityChanged;
			}
		}
	}

	/// <summary>
	/// Alliance collection changes may switch the request toggle on; see
	/// IAllianceRepositoryService_OnAllianceCollectionChange.
	/// </summary>
	public IAllianceRepositoryService AllianceRepositeryService
	{
		get
		{
			return privateAllianceRepositeryService;
		}

		set
		{
			if (privateAllianceRepositeryService != null)
			{
				privateAllianceRepositeryService.OnAllianceCollectionChange -= IAllianceRepositoryService_OnAllianceCollectionChange;
			}

			privateAllianceRepositeryService = value;

			if (privateAllianceRepositeryService != null)
			{
				privateAllianceRepositeryService.OnAllianceCollectionChange += IAllianceRepositoryService_OnAllianceCollectionChange;
			}
		}
	}

	/// <summary>
	/// A layer descriptor change decides whether the request panel toggles may be used on the new
	/// layer.
	/// </summary>
	public ILayerService LayerService
	{
		get
		{
			return privateLayerService;
		}

		set
		{
			if (privateLayerService != null)
			{
				privateLayerService.LayerDescriptorChanged -= PrivateLayerService_LayerDescriptorChanged;
			}

			privateLayerService = value;

			if (privateLayerService != null)
			{
				privateLayerService.LayerDescriptorChanged += PrivateLayerService_LayerDescriptorChanged;
			}
		}
	}

	/// <summary>
	/// Watches the clock display and clock format options.
	/// </summary>
	public IGuiOptionsService GuiOptionsService
	{
		get
		{
			return privateGuiOptionsService;
		}

		set
		{
			if (privateGuiOptionsService != null)
			{
				privateGuiOptionsService.OptionChanged -= GuiOptionsService_OptionChanged;
			}

			privateGuiOptionsService = value;

			if (privateGuiOptionsService != null)
			{
				privateGuiOptionsService.OptionChanged += GuiOptionsService_OptionChanged;
			}
		}
	}

	/// <summary>
	/// A scan view switch dirties the window and resets the pending-notification button.
	/// </summary>
	public IViewService ViewService
	{
		get
		{
			return privateViewService;
		}

		set
		{
			if (privateViewService != null)
			{
				privateViewService.ScanViewSwitched -= ViewService_ScanViewSwitched;
			}

			privateViewService = value;

			if (privateViewService != null)
			{
				privateViewService.ScanViewSwitched += ViewService_ScanViewSwitched;
			}
		}
	}

	/// <summary>
	/// Auto-popup notifications that are added to the player's empire highlight the
	/// pending-notification button.
	/// </summary>
	public IGuiNotificationService GuiNotificationService
	{
		get
		{
			return privateGuiNotificationService;
		}

		set
		{
			if (privateGuiNotificationService != null)
			{
				privateGuiNotificationService.PlayerEmpireNotificationsCollectionChanged -= IGuiNotificationService_PlayerEmpireNotificationsCollectionChanged;
			}

			privateGuiNotificationService = value;

			if (privateGuiNotificationService != null)
			{
				privateGuiNotificationService.PlayerEmpireNotificationsCollectionChanged += IGuiNotificationService_PlayerEmpireNotificationsCollectionChanged;
			}
		}
	}

	/// <summary>
	/// Not being in an alliance takes priority and yields the formatted failure text. Otherwise the
	/// text is the hide or show tooltip, depending on whether requests are currently visible.
	/// </summary>
	public string RequestToggleTooltipContent
	{
		get
		{
			List<FailureInfo> failureInfos = new List<FailureInfo>();

			if (!IsPlayerInAlliance)
			{
				FailureInfo.Add(FailureFlags.RequestEmpireNotInAnAlliance, failureInfos);
			}

			if (failureInfos.Count > 0)
			{
				string text = Gui.FormatFailureInfos(failureInfos, Gui.Rounding.None);
				return text;
			}

			return CanSeeRequest ? Gui.Localize("%CoordinationToolsButtonRequestsHideTooltip") : Gui.Localize("%CoordinationToolsButtonRequestsShowTooltip");
		}
	}

	#endregion
	#region Helpers=======================================================

	/// <summary>
	/// Fetched lazily from the arc's AgeModifierSet and cached, so the first access requires the
	/// arc to carry a MaxAngle item under AgePrimitiveArc. The asserts below it flag a missing
	/// item.
	/// </summary>
	private AgeModifierItem CommonTimerMaxAngleModifierItem
	{
		get
		{
			if (privateCommonTimerMaxAngleModifierItem == null)
			{
				privateCommonTimerMaxAngleModifierItem = CommonTimerArc.GetComponent<AgeModifierSet>().GetModifierItem("AgePrimitiveArc", "MaxAngle");
				Gui.AssertNotNull(privateCommonTimerMaxAngleModifierItem);
			}
			return privateCommonTimerMaxAngleModifierItem;
		}
	}
	private AgeModifierItem privateCommonTimerMaxAngleModifierItem = null;  // AgePrimitiveArc NormalMode Arc MaxAngle : Public Scene Links

	/// <summary>
	/// Same lazy lookup as the common arc, on the overtime arc.
	/// </summary>
	private AgeModifierItem OvertimeTimerMaxAngleModifierItem
	{
		get
		{
			if (privateOvertimeTimerMaxAngleModifierItem == null)
			{
				privateOvertimeTimerMaxAngleModifierItem = OvertimeTimerArc.GetComponent<AgeModifierSet>().GetModifierItem("AgePrimitiveArc", "MaxAngle");
				Gui.AssertNotNull(privateOvertimeTimerMaxAngleModifierItem);
			}
			return privateOvertimeTimerMaxAngleModifierItem;
		}
	}
	private AgeModifierItem privateOvertimeTimerMaxAngleModifierItem = null;  // AgePrimitiveArc OvertimeMode Arc MaxAngle : Public Scene Links

	/// <summary>
	/// Same lazy lookup, on the last-player arc.
	/// </summary>
	private AgeModifierItem LastPlayerTimerMaxAngleModifierItem
	{
		get
		{
			if (privateLastPlayerTimerMaxAngleModifierItem == null)
			{
				privateLastPlayerTimerMaxAngleModifierItem = LastPlayerTimerArc.GetComponent<AgeModifierSet>().GetModifierItem("AgePrimitiveArc", "MaxAngle");
				Gui.AssertNotNull(privateLastPlayerTimerMaxAngleModifierItem);
			}
			return privateLastPlayerTimerMaxAngleModifierItem;
		}
	}
	private AgeModifierItem privateLastPlayerTimerMaxAngleModifierItem = null;  // AgePrimitiveArc LastPlayerMode Arc MaxAngle : Public Scene Links

	/// <summary>
	/// Alpha modifier of the end-turn title, started in out-of-time mode and reset on leaving
	/// Turn_Main.
	/// </summary>
	private AgeModifierItem EndTurnTitleAlphaModifierItem
	{
		get
		{
			if (privateEndTurnTitleAlphaModifierItem == null)
			{
				privateEndTurnTitleAlphaModifierItem = EndTurnTitle.GetComponent<AgeModifierSet>().GetModifierItem("AgeTransform", "Alpha");
				Gui.AssertNotNull(privateEndTurnTitleAlphaModifierItem);
			}
			return privateEndTurnTitleAlphaModifierItem;
		}
	}
	private AgeModifierItem privateEndTurnTitleAlphaModifierItem = null;  // AgeTransform NormalMode Alpha : Public Scene Links

	/// <summary>
	/// Its StartDelay is switched every frame between the hover delay and zero by SpecificUpdate.
	/// </summary>
	private AgeModifierItem PlayersListPanelAlphaModifierItem
	{
		get
		{
			if (privatePlayersListPanelAlphaModifierItem == null)
			{
				privatePlayersListPanelAlphaModifierItem = PlayersListPanel.GetComponent<AgeModifierSet>().GetModifierItem("AgeTransform", "Alpha");
				Gui.AssertNotNull(privatePlayersListPanelAlphaModifierItem);
			}
			return privatePlayersListPanelAlphaModifierItem;
		}
	}
	private AgeModifierItem privatePlayersListPanelAlphaModifierItem = null;  // AgeTransform NormalMode Alpha : Public Scene Links

	#endregion
	#endregion Properties.

	#region IInputHandler Members.=======================================

	/// <summary>
	/// Returns true only when an end turn is actually attempted. That requires the shortcut to be
	/// allowed, the tutorial disabler not blocking it, and the end-turn service saying the turn can
	/// end. Any other input action is left for other handlers by returning false.
	/// </summary>
	public bool HandleInput(Cyrotor.StaticString inputAction)
	{
		if (inputAction != InputAction.EndTurn)
		{
			return false;
		}

		if (Gui.GuiGameWindowService.CanEndTurnByShortcut && !EndTurnDisabler.IsTargetDisabled() && EndTurnService != null && EndTurnService.Target != null && EndTurnService.Target.CanEndTurn())
		{
			ICursorService cursorService = Services.GetService<ICursorService>();
			Gui.AssertNotNull(cursorService);
			// Switches to GalaxyCursor first when another cursor type is active, the same step
			// OnEndTurnCb takes.
			if (cursorService != null && cursorService.CurrentCursor != null && cursorService.CurrentCursor.GetType() != typeof(GalaxyCursor))
			{
				cursorService.ChangeCursor(typeof(GalaxyCursor));
			}

			EndTurnService.Target.TryToEndTurn();
			return true;
		}

		return false;
	}

	#endregion IInputHandler Members.

	#region Gui overrides.================================================

	/// <summary>
	/// Runs after base.Load. It fetches the fleets screen and request labels windows, turns off
	/// pixel snapping on the three timer dots, and caches the current culture for the clock.
	/// </summary>
	protected override IEnumerator Load()
	{
		yield return base.Load();

		fleetsScreen = (FleetsScreen)Gui.GuiService.GetWindow<FleetsScreen>(true);
		coordinationRequestLabelsWindow = (CoordinationRequestLabelsWindow)Gui.GuiService.GetWindow<CoordinationRequestLabelsWindow>(true);
		// fix group positions
		CommonTimerDot.AgeTransform.PixelPerfect = false;
		OvertimeTimerDot.AgeTransform.PixelPerfect = false;
		LastPlayerTimerDot.AgeTransform.PixelPerfect = false;

		ILocalizationService localizationService = Services.GetService<ILocalizationService>();
		currentCultureInfo = localizationService.CultureInfo;
	}

	/// <summary>
	/// Drops the references taken in Load before the base class unloads.
	/// </summary>
	protected override void Unload()
	{
		currentCultureInfo = null;
		fleetsScreen = null;
		coordinationRequestLabelsWindow = null;
		base.Unload();
	}

	/// <summary>
	/// The order matters here. The session service must be assigned before the session is read.
	/// PlayerRepositoryService must be assigned before BindCompetitorOrbitalSlots, which reads its
	/// Target. The coordination request service is used immediately after lookup. The
	/// synchronization service is awaited only outside single-player sessions.
	/// </summary>
	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		yield return Gui.WaitForServiceThenAssignWeakRef<IEndTurnService>((serviceWeakRef) => EndTurnService = serviceWeakRef);
		yield return Gui.WaitForServiceThenAssignWeakRef<ISessionService>((serviceWeakRef) => SessionService = serviceWeakRef);
		session = SessionService.Target.Session as Session;
		// The lobby slot and game client are cached here once; the session change handler
		// refreshes only the session.
		playerLobbySlot = Gui.GetPlayerLobbySlot(session);
		gameClient = session.GameClient as GameClient;

		if (session.SessionMode != SessionMode.Single)
		{
			yield return Gui.WaitForServiceThenAssignWeakRef<ISynchronizationService>((serviceWeakRef) => SynchronizationService = serviceWeakRef);
		}

		yield return Gui.WaitForServiceThenAssignWeakRef<IPlayerRepositoryService>((serviceWeakRef) => PlayerRepositoryService = serviceWeakRef);
		yield return Gui.WaitForServiceThenAssignWeakRef<IAIClientService>((serviceWeakRef) => AIService = serviceWeakRef);
		yield return Gui.WaitForServiceThenAssignWeakRef<Cyrotor.Unity.Event.IEventService>((serviceWeakRef) => EventService = serviceWeakRef);
		yield return Gui.WaitForServiceThenAssignWeakRef<IEncounterRepositoryService>((serviceWeakRef) => EncounterRepositoryService = serviceWeakRef);
		yield return Gui.WaitForServiceThenAssignWeakRef<IGuiGameWindowService>((serviceWeakRef) => GuiGameWindowService = serviceWeakRef);
		yield return Gui.WaitForServiceThenAssign<IGuiOptionsService>((service) => GuiOptionsService = service);
		yield return Gui.WaitForServiceThenAssign<IViewService>((service) => ViewService = service);
		yield return Gui.WaitForServiceThenAssign<IGuiNotificationService>((service) => GuiNotificationService = service);

		AllianceRepositeryService = Services.GetService<IAllianceRepositoryService>();
		LayerService = Services.GetService<ILayerService>();

		coordinationRequestRepositeryService = Services.GetService<ICoordinationRequestRepositoryService>();
		// Sends the initial toggle state, which is false until the player turns requests on.
		coordinationRequestRepositeryService.SetRequestToggle(CanSeeRequest);

		SyncGroup.Visible = session.SessionMode != SessionMode.Single;
		CompetitorsCircularTable.Visible = session != null && session.SessionMode != SessionMode.Single;

		if (CompetitorsCircularTable.Visible)
		{
			BindCompetitorOrbitalSlots();
		}

		// Raises the apply-movements and idle-fleet buttons above the competitor ring when it is
		// shown. With an upscale factor of 2, for example, the offset is 32.
		ApplyMovementsButton.AgeTransform.PixelOffsetBottom = CompetitorsCircularTable.Visible ? 16 * AgeUtils.CurrentUpscaleFactor() : 0;
		NextIdleFleetButton.AgeTransform.PixelOffsetBottom = ApplyMovementsButton.AgeTransform.PixelOffsetBottom;

		// Starts in the Unset state, so the icon shows that state's colour until the
		// synchronization service reports.
		RefreshSyncState(SynchronizationState.Unset);
		CommonTimerArc.AgeTransform.Visible = false;
		OvertimeTimerArc.AgeTransform.Visible = false;
		LastPlayerTimerArc.AgeTransform.Visible = false;

		PlayersListPanel.OnGameCreated();
		PlayersListPanel.Hide(true);

		RequestsListPanel.OnGameCreated();
		RequestsListPanel.Hide(true);
		RequestToggle.State = false;
		// The toggle stays disabled until RefreshRequest finds the player in an alliance.
		RequestToggle.Enable = false;

		// Tutorial
		if (EndTurnDisabler != null)
		{
			// The callback is installed only on an uninitialised disabler, and registration
			// happens only once, so recreating a game does not register it twice.
			if (!EndTurnDisabler.Initialized)
			{
				EndTurnDisabler.OnRefresh = EndTurnDisabler_OnRefresh;
			}
			if (!EndTurnDisabler.IsRegistered)
			{
				EndTurnDisabler.Register();
			}
		}

		// Real Time Clock
		RealTimeClockLabel.AgeTransform.PixelOffsetBottom = (CompetitorsCircularTable.Visible ? 40 : 24) * AgeUtils.CurrentUpscaleFactor();

		// The clock coroutine runs only if the option is on at game creation;
		// GuiOptionsService_OptionChanged starts or stops it later.
		if (GuiOptionsService != null && GuiOptionsService.DisplayRealTimeClock)
		{
			// Coroutine for updating the real time clock.
			updateRealTimeClockCoroutine = StartCoroutine(UpdateRealTimeClockCoroutine());
			displayRealTimeClock = true;
		}
		else
		{
			displayRealTimeClock = false;
		}
	}

	/// <summary>
	/// Mirrors OnGameCreated. It stops the clock, unregisters the tutorial disabler, and switches
	/// the request toggle off. Setting each service property to null makes its setter detach the
	/// handlers. Dirty is cleared so no refresh runs against the released services.
	/// </summary>
	protected override void OnGameReleasing()
	{
		if (updateRealTimeClockCoroutine != null)
		{
			StopCoroutine(updateRealTimeClockCoroutine);
			updateRealTimeClockCoroutine = null;
			displayRealTimeClock = false;
		}

		// Tutorial
		if (EndTurnDisabler != null)
		{
			EndTurnDisabler.Unregister();
			EndTurnDisabler.OnRefresh = null;
		}

		RequestToggle.State = false;
		RequestToggle.Enable = false;
		CanSeeRequest = RequestToggle.State;

		PlayersListPanel.OnGameReleasing();
		RequestsListPanel.OnGameReleasing();
		GuiNotificationService = null;
		ViewService = null;
		SynchronizationService = null;
		EndTurnService = null;
		PlayerRepositoryService = null;
		GuiGameWindowService = null;
		EncounterRepositoryService = null;
		AIService = null;
		AllianceRepositeryService = null;
		coordinationRequestRepositeryService = null;
		gameClient = null;
		playerLobbySlot = null;
		session = null;
		SessionService = null;
		LayerService = null;
		GuiOptionsService = null;
		useGlobalTimer = false;

		// Slots are unbound only if the ring was visible, which matches the condition under which
		// OnGameCreated bound them.
		if (CompetitorsCircularTable.Visible)
		{
			UnbindCompetitorOrbitalSlots();
		}

		Dirty = false;
		base.OnGameReleasing();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Forcing firstRefresh makes the next Refresh reapply the view groups and tints, whatever
		// state the cache holds.
		firstRefresh = true;
		Dirty = true;
		// Until the end of the turn, the lobbydata are not synchronized. Therefore it should be read only at that time.
		if (session != null)
		{
			RefreshEndTurnTimer();
			useGlobalTimer = session.GetLobbyData<bool>(LobbyData.GameSettings.GlobalTimer, false);
			GlobalTimerLabel.Visible = useGlobalTimer;
		}
		// Clears any highlight left on the pending-notification button from the previous showing.
		PendingNotificationButton.ResetAllModifiers(true, false, true);
	}

	protected override void OnEndHide()
	{
		// Clearing the flag on hide also ends the countdown beep loop.
		inOutOfTimeMode = false;
		base.OnEndHide();
	}

	#endregion

	#region Refresh.======================================================

	/// <summary>
	/// Skips everything in the release and disconnected states, when services may already be gone.
	/// Otherwise it refreshes the buttons, timer arcs, title, request toggle, competitor slots,
	/// clock visibility and view colours.
	/// </summary>
	protected override void Refresh()
	{
		if (!IsStateTypeValid(Gui.GuiGameWindowService.CurrentGameClientStateType))
		{
			return;
		}
		base.Refresh();

		if (EndTurnDisabler != null)
		{
			EndTurnDisabler.Refresh();
		}
		else
		{
			EndTurnButton.AgeTransform.Enable = CanEndTurn();
		}

		UpdateApplyMovementsButton(CanEndTurn());

		// Shows the service's zero-based turn plus one, so Turn 0 is displayed as 1.
		TurnLabel.Text = "[currentTurn]" + (EndTurnService.Target.Turn + 1);
		TurnLabel.Visible = !Gui.GuiGameWindowService.IsSaving;

		RefreshEndTurnTimer();
		RefreshEndTurnLabel();
		RefreshRequest();

		// Update Competitors orbital slots
		if (CompetitorsCircularTable.Visible)
		{
			// Slots that are no longer unready have any blink from an earlier refresh reset.
			unreadySlots.Clear();
			foreach (CompetitorOrbitalSlot slot in CompetitorsCircularTable.GetChildren<CompetitorOrbitalSlot>(true))
			{
				slot.Refresh();

				if (slot.UnreadyIcon.Visible)
				{
					unreadySlots.Add(slot);
				}
				else if (slot.BlinkingModifierSet.ModifiersRunning)
				{
					slot.BlinkingModifierSet.ResetModifiers(true, true);
				}
			}

			Type type = Gui.GuiGameWindowService.CurrentGameClientStateType;
			if (type == typeof(GameClientState_Turn_Main) || type == typeof(GameClientState_Turn_Finished))
			{
				// A slot blinks only when exactly one player is still unready during Turn_Main or
				// Turn_Finished. With two unready players, no new blink starts.
				if (unreadySlots.Count == 1)
				{
					unreadySlots[0].BlinkingModifierSet.StartModifiers(true);
				}
			}
		}

		// Real Time Clock
		RealTimeClockLabel.Visible = !useGlobalTimer && displayRealTimeClock && !Gui.GuiGameWindowService.IsSaving;

		if (isInScanViewCache != Gui.GuiGameWindowService.IsInScanView || firstRefresh)
		{
			isInScanViewCache = Gui.GuiGameWindowService.IsInScanView;
			if (isInScanViewCache)
			{
				NormalViewGroup.Hide();
				ScanViewGroup.Show();
			}
			else
			{
				NormalViewGroup.Show();
				ScanViewGroup.Hide();
			}
			Color currentColor = isInScanViewCache ? ScanColor : NormalColor;
			// Writing the same colour as start, end and current value keeps the tint modifier on
			// that colour whichever value it applies.
			var modifierItem = BackgroundCircle.AgeTransform.AgeFirstModifierSet.GetModifierItem("AgePrimitiveArc", "TintColor");
			modifierItem.SetValue(AgeModifierItem.InitializationMode.StartValue, currentColor);
			modifierItem.SetValue(AgeModifierItem.InitializationMode.EndValue, currentColor);
			modifierItem.SetValue(AgeModifierItem.InitializationMode.CurrentValue, currentColor);
			for (int i = 0; i < DynamicColorPrimitives.Length; i++)
			{
				DynamicColorPrimitives[i].TintColor = currentColor;
			}
		}
		firstRefresh = false;
	}

	#endregion Refresh.

	#region Update.=======================================================

	/// <summary>
	/// Runs every frame while shown. The hover test is circular: the cursor must be closer to the
	/// button centre than half its width, so a 100-pixel-wide button reacts within 50 pixels.
	/// Hovering shows the players list after the delay, and leaving hides it with no delay.
	/// </summary>
	protected override void SpecificUpdate()
	{
		base.SpecificUpdate();
		if (!Shown)
		{
			return;
		}

		if ((AgeManager.Instance.Cursor - EndTurnButton.AgeTransform.GetGlobalPosition().center).magnitude < EndTurnButton.AgeTransform.Width * 0.5f)
		{
			PlayersListPanelAlphaModifierItem.StartDelay = DelayBeforeShowingPlayersListPanel;
			PlayersListPanel.Show();
		}
		else
		{
			PlayersListPanelAlphaModifierItem.StartDelay = 0.0f;
			PlayersListPanel.Hide();
			--PlayersListPanelAlphaModifierItem.CurrentTime;
		}

		// The global timer label is rewritten every frame so its seconds stay current.
		if (useGlobalTimer)
		{
			RefreshGlobalTimer();
		}

		RefreshTimersDots();
		RefreshOutOfTimeAnimations();
	}

	/// <summary>
	/// Only the session is re-read here; playerLobbySlot and gameClient keep the values taken in
	/// OnGameCreated.
	/// </summary>
	protected virtual void SessionService_SessionChange(object sender, SessionChangeEventArgs e)
	{
		session = SessionService.Target.Session as Session;
	}

	/// <summary>
	/// Plays one beep, then waits a second, and repeats until inOutOfTimeMode is cleared.
	/// </summary>
	protected virtual IEnumerator PlayCountdownBeeps()
	{
		while (inOutOfTimeMode)
		{
			Gui.PlaySound(502788058);
			yield return Cyrotor.Coroutine.WaitForSeconds(1f);
		}
	}

	// Real Time Clock
	private IEnumerator UpdateRealTimeClockCoroutine()
	{
		// Checks once per real-time second, unaffected by time scale, and rewrites the label only
		// when the minute changes. "12h" and "24h" use invariant fixed patterns, and any other
		// format uses the cached culture's short time pattern.
		while (true)
		{
			DateTime now = DateTime.Now;
			if (now.Minute != lastRealTimeMinute)
			{
				lastRealTimeMinute = now.Minute;
				if (GuiOptionsService.RealTimeClockFormat == "12h")
				{
					RealTimeClockLabel.Text = now.ToString("hh:mm tt", CultureInfo.InvariantCulture);
				}
				else if (GuiOptionsService.RealTimeClockFormat == "24h")
				{
					RealTimeClockLabel.Text = now.ToString("HH:mm", CultureInfo.InvariantCulture);
				}
				else
				{
					RealTimeClockLabel.Text = now.ToString("t", currentCultureInfo);
				}
			}
			yield return new WaitForSecondsRealtime(1f);
		}
	}

	#endregion Update.

	#region Callbacks.====================================================

	/// <summary>
	/// Chooses the polar layout from the player count. It then reserves one prefab child per
	/// player, binds each child through RefreshCompetitorOrbitalSlot, and resets the table's
	/// modifiers.
	/// </summary>
	private void BindCompetitorOrbitalSlots()
	{
		IList<Player> players = PlayerRepositoryService.Target.AsReadOnlyList();
		if (players.Count <= CompetitorThresholdForPolarAngle)
		{
			CompetitorsCircularTable.PolarStartAngle = CompetitorCircularTablePolarStartAngleMin;
			CompetitorsCircularTable.PolarSpacing = CompetitorCircularTablePolarSpacingMin;
		}
		else
		{
			CompetitorsCircularTable.PolarStartAngle = CompetitorCircularTablePolarStartAngleMax;
			CompetitorsCircularTable.PolarSpacing = CompetitorCircularTablePolarSpacingMax;
		}

		CompetitorsCircularTable.ReserveChildren(players.Count, CompetitorOrbitalPrefab, "Competitor");
		CompetitorsCircularTable.RefreshChildrenIList<Player>(players, RefreshCompetitorOrbitalSlot);
		CompetitorsCircularTable.ResetAllModifiers(false, false, true);
	}

	/// <summary>
	/// Unbinds every slot, including inactive ones, since GetChildren is asked for all of them.
	/// </summary>
	private void UnbindCompetitorOrbitalSlots()
	{
		foreach (CompetitorOrbitalSlot child in CompetitorsCircularTable.GetChildren<CompetitorOrbitalSlot>(true))
		{
			child.Unbind();
		}
	}

	/// <summary>
	/// Children without a CompetitorOrbitalSlot component are skipped rather than bound.
	/// </summary>
	private void RefreshCompetitorOrbitalSlot(AgeTransform item, Player player, int index)
	{
		CompetitorOrbitalSlot competitorOrbitalSlot = item.GetComponent<CompetitorOrbitalSlot>();
		if (competitorOrbitalSlot != null)
		{
			competitorOrbitalSlot.Bind(player, CompetitorsCircularTable);
		}
	}

	/// <summary>
	/// The button is enabled only when the turn can end and the player's transportation department
	/// reports at least one movable fleet. PlayerEmpire must be set whenever canEndTurn is true.
	/// </summary>
	private void UpdateApplyMovementsButton(bool canEndTurn)
	{
		if (!canEndTurn)
		{
			ApplyMovementsButton.Enable = false;
		}
		else
		{
			DepartmentOfTransportation departmentOfTransportation = PlayerEmpire.GetAgency<DepartmentOfTransportation>();
			int numberOfMovableFleets = departmentOfTransportation.GetNumberOfMovableFleets();

			ApplyMovementsButton.Enable = numberOfMovableFleets > 0;
		}
	}

	/// <summary>
	/// Does nothing until PlayerEmpire is set. Otherwise it refills and sorts the idle list and
	/// updates the count label; for example, 12 fleets show "9+" and 9 show "9". If fleetToSelect
	/// is still idle, it is focused. The blink animations start only when fleets exist and they are
	/// not already running, so repeated calls do not restart them.
	/// </summary>
	private void UpdateIdleFleetsCollectionAndButton(Fleet fleetToSelect = null)
	{
		if (PlayerEmpire == null)
		{
			return;
		}

		FleetsScreen.GetIdleFleets(PlayerEmpire, ref idleFleets);
		idleFleets.Sort(idleFleetsComparer);

		// Update idle fleets count.
		bool found = idleFleets.Count > 0;

		if (idleFleets.Count < 10)
		{
			IdleFleetsCountLabel.Text = idleFleets.Count.ToString();
		}
		else
		{
			IdleFleetsCountLabel.Text = "9+";
		}

		// Restore the nextIdleFleetId to have the correct index. 
		if (fleetToSelect != null && idleFleets.Contains(fleetToSelect))
		{
			SelectIdleFleet(fleetToSelect);
		}

		IdleFleetsCountLabel.Visible = found;
		NextIdleFleetButton.Enable = found;

		if (!found)
		{
			NextIdleFleetBlinkingAnimation.ResetModifiers(false, true);
			IdleFleetsCountLabel.AgeModifierSet.ResetModifiers(false, true);
		}

		if (!NextIdleFleetBlinkingAnimation.ModifiersRunning && found)
		{
			NextIdleFleetBlinkingAnimation.StartModifiers(true);
			IdleFleetsCountLabel.AgeModifierSet.StartModifiers(true);
		}
	}

	/// <summary>
	/// Outside Turn_Main and Turn_Finished, it forgets the timer type and pauses and hides all
	/// three arcs. Otherwise each arc is shown according to currentTimerType and the time
	/// remaining, and its angle animation is re-anchored.
	/// </summary>
	private void RefreshEndTurnTimer()
	{
		if (session == null)
		{
			Gui.LogError("Could not find any session while refreshing the end turn timer.");
			return;
		}

		Type type = Gui.GuiGameWindowService.CurrentGameClientStateType;
		if (type != typeof(GameClientState_Turn_Main) && type != typeof(GameClientState_Turn_Finished))
		{
			currentTimerType = GameTimerType.None;
			LastPlayerTimerMaxAngleModifierItem.PauseAnimation();
			OvertimeTimerMaxAngleModifierItem.PauseAnimation();
			CommonTimerMaxAngleModifierItem.PauseAnimation();

			LastPlayerTimerArc.AgeTransform.Visible = false;
			OvertimeTimerArc.AgeTransform.Visible = false;
			CommonTimerArc.AgeTransform.Visible = false;
			return;
		}

		// Fixed-speed animation.

		double timeLeft = currentTimerEndTime - Game.Time;

		// The last-player arc is scaled against the common timer's length. For example, with a
		// 120-second common timer and 30 seconds left it spans 90 degrees. Without a recorded
		// common duration, it uses a full 360.
		LastPlayerTimerArc.AgeTransform.Visible = currentTimerType == GameTimerType.LastPlayer && timeLeft > 0;

		if (LastPlayerTimerArc.AgeTransform.Visible)
		{
			float lastPlayerTimerMaxAngle = 360;
			if (commonTimerDuration > 0)
			{
				// currentTimerDuration may be different from commonTimerDuration
				// because the Last Player Timer may start during the Common Timer.
				lastPlayerTimerMaxAngle = 360 * (float)(timeLeft / commonTimerDuration);
			}
			RefreshTimerAnimation(LastPlayerTimerMaxAngleModifierItem, lastPlayerTimerMaxAngle, 0.0f, (float)currentTimerDuration, (float)timeLeft, true);
		}

		// The overtime arc also appears during the common timer when the lobby enables overtime
		// mode and this player still has overtime left, so the remaining overtime is visible in
		// advance.
		OvertimeTimerArc.AgeTransform.Visible = (currentTimerType == GameTimerType.Overtime && timeLeft > 0)
			|| (currentTimerType == GameTimerType.None && session.GetLobbyData<bool>(LobbyData.GameSettings.OvertimeMode, false)
			&& playerLobbySlot.OvertimeGameTimer > 0);

		if (OvertimeTimerArc.AgeTransform.Visible)
		{
			if (type == typeof(GameClientState_Turn_Main))
			{
				// Compute the overtime timer affixed as a complement of the common timeLeft, in case the last player timer was activated.
				float overtimeTimerMaxAngle = 360 * (float)(playerLobbySlot.OvertimeGameTimer / (playerLobbySlot.OvertimeGameTimer + commonTimerDuration));
				OvertimeTimerArc.MinAngle = 0.0f;
				OvertimeTimerArc.MaxAngle = overtimeTimerMaxAngle;

				if (currentTimerType == GameTimerType.Overtime)
				{
					// Animate if this is the current timer.
					RefreshTimerAnimation(OvertimeTimerMaxAngleModifierItem, overtimeTimerMaxAngle, 0.0f, (float)currentTimerDuration, (float)timeLeft, true);
				}
			}
			else if (type == typeof(GameClientState_Turn_Finished))
			{
				// Pause if the player has passed their turn.
				OvertimeTimerMaxAngleModifierItem.PauseAnimation();
			}
		}

		// Visible only while no special timer runs and time remains.
		CommonTimerArc.AgeTransform.Visible = currentTimerType == GameTimerType.None && timeLeft > 0;

		if (CommonTimerArc.AgeTransform.Visible)
		{
			// Continue display from the Overtime animation.
			float minAngle = OvertimeTimerArc.AgeTransform.Visible ? OvertimeTimerArc.MaxAngle : 0.0f;
			CommonTimerArc.MinAngle = minAngle;
			CommonTimerArc.MaxAngle = 360.0f;
			RefreshTimerAnimation(CommonTimerMaxAngleModifierItem, 360.0f, minAngle, (float)currentTimerDuration, (float)timeLeft, true);
		}

		RefreshTimersDots();
	}

	/// <summary>
	/// Writes minAngle and maxAngle as the start and end values and sets the full duration. After
	/// starting in reverse, it sets CurrentTime to the seconds remaining, so every call re-anchors
	/// the arc to currentTimerEndTime.
	/// </summary>
	private void RefreshTimerAnimation(AgeModifierItem timerMaxAngleModifierItem, float maxAngle, float minAngle, float duration, float timeLeft, bool startAnimation)
	{
		timerMaxAngleModifierItem.SetValue(AgeModifierItem.InitializationMode.StartValue, minAngle);
		timerMaxAngleModifierItem.SetValue(AgeModifierItem.InitializationMode.EndValue, maxAngle);
		timerMaxAngleModifierItem.Duration = duration;
		if (startAnimation)
		{
			// This uses an animation to ensure the timer display will be in-sync also on the Client.
			timerMaxAngleModifierItem.StartAnimationReverse();
			timerMaxAngleModifierItem.CurrentTime = timeLeft;
		}
	}

	/// <summary>
	/// Turn_Finished shows the waiting title and pulses it. Turn_Main and launch-ready show the
	/// main title with the animations reset. Any other state shows the ending animation, and
	/// Turn_Begin additionally replays the turn-ended effects and sound.
	/// </summary>
	private void RefreshEndTurnLabel()
	{
		Type type = Gui.GuiGameWindowService.CurrentGameClientStateType;
		if (type == typeof(GameClientState_Turn_Finished))
		{
			EndTurnTitle.Text = "%EndTurnWaitingTitle";
			EndingTurnAnimation.Visible = false;
			EndingTurnAnimation.ResetAllModifiers(true, false, true);
			ChampagneCap.AgeTransform.ResetAllModifiers(true, false, true);
			FourTriangles.AgeTransform.ResetAllModifiers(true, false, true);

			// The check prevents a restart of the title pulse on every refresh.
			if (!EndTurnTitle.AgeTransform.ModifiersRunning)
			{
				EndTurnTitle.AgeTransform.StartAllModifiers(true, false);
			}
		}
		else if (type == typeof(GameClientState_Turn_Main) || type == typeof(GameClientState_GameLaunchedAndReady))
		{
			EndTurnTitle.Text = "%EndTurnMainTitle";
			EndingTurnAnimation.Visible = false;
			EndingTurnAnimation.ResetAllModifiers(true, false, true);
			ChampagneCap.AgeTransform.ResetAllModifiers(true, false, true);
			FourTriangles.AgeTransform.ResetAllModifiers(false, false, true);
			EndTurnTitle.AgeTransform.ResetAllModifiers(true, false, true);
		}
		else
		{
			if (type == typeof(GameClientState_Turn_Begin))
			{
				TurnEndedAnimation1.ResetAllModifiers(true, false, true);
				TurnEndedAnimation1.StartAllModifiers(true, false);
				TurnEndedAnimation2.ResetAllModifiers(true, false, true);
				TurnEndedAnimation2.StartAllModifiers(true, false);
				Gui.PlaySound(2577026333);
				EndTurnTitle.Text = "%EndTurnStartingTitle";
			}
			else
			{
				EndTurnTitle.Text = "%EndTurnEndingTitle";
			}
			// The ending animation and cap effect start only on the transition to visible, not on
			// each refresh.
			if (!EndingTurnAnimation.Visible)
			{
				EndingTurnAnimation.Visible = true;
				EndingTurnAnimation.StartAllModifiers(true, false);
				ChampagneCap.AgeTransform.StartAllModifiers(true, false);
			}
			EndTurnTitle.AgeTransform.ResetAllModifiers(true, false, true);
		}

		EndTurnTitle.Visible = !Gui.GuiGameWindowService.IsSaving;
	}

	/// <summary>
	/// Remaining time is clamped at zero and split into parts. For example, 3725 seconds gives 1 h
	/// 2 min 5 s and uses the hours format with 1 and 2. 125 seconds uses the minutes format with
	/// 2, and 45 seconds uses the seconds format.
	/// </summary>
	private void RefreshGlobalTimer()
	{
		if (gameClient == null)
		{
			Gui.LogError("Could not find any game client while refreshing the global timer.");
			return;
		}

		double globalTimeLeft = Math.Max(gameClient.GlobalGameTimer.Duration - gameClient.GlobalGameTimer.ElapsedTime, 0.0);
		int hours = (int)(globalTimeLeft / 3600);                    // 60 sec/min * 60 min/hr = 3600 sec/hr
		int minutes = (int)((globalTimeLeft % 3600) / 60);
		int seconds = (int)(globalTimeLeft % 60);

		if (hours > 0)
		{
			GlobalTimerLabel.Text = Gui.Localize("%GlobalTimerFormatWithHours", hours, minutes);
		}
		else if (minutes > 0)
		{
			GlobalTimerLabel.Text = Gui.Localize("%GlobalTimerFormatWithMinutes", minutes);
		}
		else
		{
			GlobalTimerLabel.Text = Gui.Localize("%GlobalTimerFormatWithSeconds", seconds);
		}

		GlobalTimerLabel.Visible = !Gui.GuiGameWindowService.IsSaving;
	}

	/// <summary>
	/// Places each visible arc's dot at that arc's current MaxAngle on the unit radius.
	/// </summary>
	private void RefreshTimersDots()
	{
		if (CommonTimerArc.AgeTransform.Visible)
		{
			CommonTimerDot.AgeTransform.SetPolarCoordinates(CommonTimerArc.MaxAngle, 1);
		}
		if (OvertimeTimerArc.AgeTransform.Visible)
		{
			OvertimeTimerDot.AgeTransform.SetPolarCoordinates(OvertimeTimerArc.MaxAngle, 1);
		}
		if (LastPlayerTimerArc.AgeTransform.Visible)
		{
			LastPlayerTimerDot.AgeTransform.SetPolarCoordinates(LastPlayerTimerArc.MaxAngle, 1);
		}
	}

	/// <summary>
	/// Leaving Turn_Main restores the normal tints once. Inside Turn_Main, out-of-time mode starts
	/// when the last-player arc shows or fewer than 10 seconds remain. The beep coroutine starts
	/// once per entry, because entry happens only while the flag is false.
	/// </summary>
	private void RefreshOutOfTimeAnimations()
	{
		Type type = Gui.GuiGameWindowService.CurrentGameClientStateType;
		if (type != typeof(GameClientState_Turn_Main))
		{
			if (inOutOfTimeMode)
			{
				inOutOfTimeMode = false;
				CommonTimerArc.TintColor = greenColor;
				CommonTimerDot.TintColor = greenColor;
				OvertimeTimerArc.TintColor = blueColor;
				OvertimeTimerDot.TintColor = blueColor;
				FourTriangles.TintColor = ChampagneCap.TintColor;
				FourTriangles.AgeTransform.ResetAllModifiers(false, false, true);
				EndTurnTitleAlphaModifierItem.Reset(false);
			}
			return;
		}
		// With no common, overtime or last-player timer running there is no countdown to warn about.
		if (currentTimerType == GameTimerType.None && !CommonTimerArc.AgeTransform.Visible)
		{
			return;
		}
		double timeLeft = currentTimerEndTime - Game.Time;
		// When the overtime arc sits ahead of the common arc, the player's overtime counts as
		// remaining time. For example, 5 seconds of common time plus 60 seconds of overtime gives
		// 65 seconds, so no warning yet.
		if (CommonTimerArc.AgeTransform.Visible && OvertimeTimerArc.AgeTransform.Visible)
		{
			// Compute the total time left if the last player timer expired.
			timeLeft += playerLobbySlot.OvertimeGameTimer;
		}
		if (LastPlayerTimerArc.AgeTransform.Visible || timeLeft < 10)
		{
			if (!inOutOfTimeMode)
			{
				inOutOfTimeMode = true;
				CommonTimerArc.TintColor = redColor;
				CommonTimerDot.TintColor = redColor;
				OvertimeTimerArc.TintColor = redColor;
				OvertimeTimerDot.TintColor = redColor;
				FourTriangles.TintColor = redColor;
				FourTriangles.AgeTransform.StartAllModifiers(true, false);
				EndTurnTitleAlphaModifierItem.StartAnimation();
				Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, PlayCountdownBeeps(), Gui.CoroutineExceptionCb);
			}
		}
	}

	/// <summary>
	/// Looks up an element named "SyncStatus" plus the state name, such as SyncStatusUnset, for the
	/// tooltip text and icon colour. Unknown states fall back to fixed text and black.
	/// </summary>
	private void RefreshSyncState(SynchronizationState state)
	{
		string localizationName = "SyncStatus" + state.ToString();
		ExtendedGuiElement syncState = Gui.GetExtendedGuiElement(localizationName);
		if (syncState != null)
		{
			SyncTooltip.Content = syncState.Description;
			SyncIcon.TintColor = syncState.Color;
		}
		else
		{
			SyncTooltip.Content = "Unknown multiplayer status";
			SyncIcon.TintColor = Color.black;
		}

		DesyncButton.Enable = state == SynchronizationState.ChecksumMismatch && session != null && session.IsHosting;
	}

	/// <summary>
	/// The toggle is enabled only in an alliance. The panel toggles are re-enabled only when the
	/// current layer allows requests, the player is in an alliance and no screen is open. The
	/// toggle state is then mirrored into CanSeeRequest and the service, and the panel is closed
	/// after leaving an alliance.
	/// </summary>
	private void RefreshRequest()
	{
		if (!IsPlayerInAlliance)
		{
			RequestToggle.Enable = false;
			RequestToggle.State = false;
			RequestsListPanel.ChangeEnableToggles(false);
		}
		else
		{
			RequestToggle.Enable = true;
		}

		if (coordinationRequestLabelsWindow != null)
		{
			if (coordinationRequestLabelsWindow.CanShowRequestsDependingOnLayer(LayerService.LayerDescriptorCurrent)
			&& IsPlayerInAlliance
			&& !privateGuiGameWindowService.Target.IsAnyScreenVisible)
			{
				RequestsListPanel.ChangeEnableToggles(true);
			}
		}

		CanSeeRequest = RequestToggle.State;
		coordinationRequestRepositeryService.SetRequestToggle(CanSeeRequest);
		ToggleIconCrossed.Visible = (!RequestToggle.Enable || !RequestToggle.State);

		RefreshToggleRequestTooltip();

		if (!IsPlayerInAlliance && RequestsListPanel.Shown)
		{
			RequestsListPanel.Hide();
		}
	}

	/// <summary>
	/// The old tooltip data is released before the new content is assigned, and the panel rebuilds
	/// its own toggle tooltips.
	/// </summary>
	private void RefreshToggleRequestTooltip()
	{
		RequestToggle.AgeTransform.AgeTooltip.ReleaseData();
		RequestToggle.AgeTransform.AgeTooltip.Content = RequestToggleTooltipContent;

		RequestsListPanel.BuildToggleTooltips();
	}

	/// <summary>
	/// Button callback with the same cursor reset as HandleInput. It relies on the button's Enable,
	/// which is set from CanEndTurn, to gate it.
	/// </summary>
	private void OnEndTurnCb()
	{
		ICursorService cursorService = Services.GetService<ICursorService>();
		Gui.AssertNotNull(cursorService);
		if (cursorService != null && cursorService.CurrentCursor != null && cursorService.CurrentCursor.GetType() != typeof(GalaxyCursor))
		{
			cursorService.ChangeCursor(typeof(GalaxyCursor));
		}

		if (EndTurnService != null && EndTurnService.Target != null)
		{
			EndTurnService.Target.TryToEndTurn();
		}
	}

	private void OnDesyncStatusClickCb()
	{
		Gui.GuiService.ShowMessage("%ReturnToLobbyAfterDesyncDescription", MessageBoxType.INFORMATIVE, OnReturnToLobbyConfirmed, "%ReturnToLobbyAfterDesyncTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
	}

	/// <summary>
	/// Only a confirmed Ok marks the player not ready and writes Rematch as the game sync state
	/// into lobby data.
	/// </summary>
	private void OnReturnToLobbyConfirmed(object sender, MessageBoxResultEventArgs e)
	{
		if (e.Result == MessageBoxResult.Ok && session != null)
		{
			session.SetLobbyData(LobbyData.Ready, false);
			session.SetLobbyData(LobbyData.GameSyncState, SynchronizationState.Rematch.ToString());
		}
	}

	private void OnGameMenuCb(GameObject control)
	{
		Gui.GuiService.ShowWindow<GameMenuModalWindow>(false);
	}

	/// <summary>
	/// Opens or closes the panel on every click, but updates the request state only when the sender
	/// carries both a toggle and a tooltip component.
	/// </summary>
	private void OnToggleRequestCb(GameObject obj)
	{
		// Toggle Panel opening
		if (RequestsListPanel.AgeTransform.Visible)
		{
			RequestsListPanel.Hide();
		}
		else
		{
			RequestsListPanel.Show();
		}

		// Set the Tooltip and send event
		if (obj != null && obj.GetComponent<AgeControlToggle>() != null && obj.GetComponent<AgeTooltip>() != null)
		{
			CanSeeRequest = RequestToggle.State;
			RefreshToggleRequestTooltip();
			coordinationRequestRepositeryService.SetRequestToggle(CanSeeRequest);
			ToggleIconCrossed.Visible = !CanSeeRequest;
		}
	}

	/// <summary>
	/// Posts an OrderMoveIdleFleets for the player's empire through its client controller, instead
	/// of moving fleets locally.
	/// </summary>
	private void OnApplyMovementsCb(GameObject control)
	{
		Empire empire = Gui.PlayerEmpire;
		Order order = new OrderMoveIdleFleets(empire.Index);
		empire.PlayerControllers.Client.PostOrder(order);
	}

	private void OnNextIdleFleetCb(GameObject control)
	{
		SelectIdleFleet(GetNextIdleFleet());
	}

	private void OnPendingNotificationCb(GameObject obj = null)
	{
		Gui.GuiGameWindowService.ToggleScanView();
	}

	/// <summary>
	/// Returns null for an empty list and otherwise wraps around. For example, with three fleets
	/// and the index at 2, the next call moves to 0. An index left beyond a shrunken list also
	/// resets to 0.
	/// </summary>
	private Fleet GetNextIdleFleet()
	{
		if (idleFleets.Count < 1)
		{
			return null;
		}
		nextIdleFleetId++;

		if (nextIdleFleetId >= idleFleets.Count)
		{
			nextIdleFleetId = 0;
		}
		return idleFleets[nextIdleFleetId];
	}

	/// <summary>
	/// If the fleet has a visible docking slot, the camera is sent to the galaxy overview at that
	/// slot. The fleet is selected at once if the fleets screen already lists it; otherwise
	/// selection waits for the overview. Without a docking slot, it is selected on the fleets
	/// screen directly.
	/// </summary>
	private void SelectIdleFleet(Fleet nextIdleFleet)
	{
		if (nextIdleFleet != null)
		{
			IVisibleDockingSlotRepositoryService visibleDockingSlotRepositoryService = Services.GetService<IVisibleDockingSlotRepositoryService>();
			Gui.AssertNotNull(visibleDockingSlotRepositoryService);
			DockingSlotCursorTarget dockingSlotCursorTarget = visibleDockingSlotRepositoryService.GetDockingSlotWithFleet(nextIdleFleet);

			if (dockingSlotCursorTarget != null)
			{
				var pos = dockingSlotCursorTarget.transform.position;

				Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(pos);

				if (fleetsScreen.Shown && fleetsScreen.Garrisons.Contains(nextIdleFleet))
				{
					fleetsScreen.SelectIdleFleet(nextIdleFleet);
				}
				else
				{
					Cyrotor.Unity.UnityCoroutine.StartCoroutine(this, SelectFleetWhenViewReady(dockingSlotCursorTarget, nextIdleFleet), Gui.CoroutineExceptionCb);
				}
			}
			else
			{
				fleetsScreen.SelectIdleFleet(nextIdleFleet);
			}
		}
	}

	/// <summary>
	/// Polls once per frame until the galaxy view reaches the overview level. It expects the
	/// current view to be a GalaxyView, and it selects the docking slot cursor target before the
	/// fleet.
	/// </summary>
	private IEnumerator SelectFleetWhenViewReady(DockingSlotCursorTarget dockingSlotCursorTarget, Fleet fleet)
	{
		IViewService viewService = Services.GetService<IViewService>();
		Gui.AssertNotNull(viewService);

		GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
		while (!(galaxyView.GalaxyViewLevelCurrent is GalaxyViewLevel_GalaxyOverview))
		{
			yield return null;
		}

		ICursorService cursorService = Services.GetService<ICursorService>();
		Gui.AssertNotNull(cursorService);
		cursorService.Select(dockingSlotCursorTarget);

		fleetsScreen.SelectIdleFleet(fleet);
	}

	/// <summary>
	/// True only when the end-turn service allows it, the player is not saving, and, for a major
	/// empire, it has not been eliminated. With no service it is false.
	/// </summary>
	private bool CanEndTurn()
	{
		if (EndTurnService != null && EndTurnService.Target != null)
		{
			bool temp = EndTurnService.Target.CanEndTurn();

			MajorEmpire empire = Gui.PlayerEmpire as MajorEmpire;
			if (empire != null)
			{
				temp &= !empire.HasBeenEliminated;
			}
			temp &= !Gui.GuiGameWindowService.IsSaving;

			return temp;
		}

		return false;
	}

	#region Utils.========================================================

	/// <summary>
	/// Release and server-disconnect states are the only ones treated as invalid for refreshing.
	/// </summary>
	private bool IsStateTypeValid(Type type)
	{
		return type != typeof(GameClientState_Release) && type != typeof(GameClientState_DisconnectedFromServer);
	}

	/// <summary>
	/// Assigning the property re-hooks the agency events before the idle fleets are recomputed for
	/// the new empire.
	/// </summary>
	private void OnPlayerEmpireChanged(Empire playerEmpire)
	{
		PlayerEmpire = playerEmpire;
		if (PlayerEmpire != null)
		{

			Dirty = true;
			UpdateIdleFleetsCollectionAndButton();
		}
	}

	#endregion

	private void OnSwitchOtherEmpirePopupCb(GameObject control)
	{
		Gui.Log("OnSwitchOtherEmpirePopupCb");
	}
	#endregion

	#region Events Handlers.==============================================

	/// <summary>
	/// When a sleep action is added for an idle fleet, the fleet after it in the sorted list is
	/// picked so focus moves on. For example, with [A, B, C] and C put to sleep, index (2 + 1) % 3
	/// = 0 picks A. A lone idle fleet picks nothing, and A is focused only if it is still idle
	/// after the recount.
	/// </summary>
	private void DepartmentOfLabour_EntityActionsChanged(object sender, CollectionChangeEventArgs e)
	{
		Dirty = true;
		Fleet fleetToSelect = null;

		if (e.Action == CollectionChangeAction.Add)
		{
			if (e.Element is SleepFleetAction || e.Element is SleepForThisTurnFleetAction)
			{
				FleetAction fleetAction = e.Element as FleetAction;
				Game.AssertNotNull(fleetAction);
				Fleet fleet = fleetAction.Initiator as Fleet;
				for (int i = 0; i < idleFleets.Count; i++)
				{
					if (idleFleets[i] == fleet)
					{
						if (idleFleets.Count > 1)
						{
							int index = ((i + 1) % idleFleets.Count);
							fleetToSelect = idleFleets[index];
						}
						break;
					}
				}
			}
		}

		UpdateIdleFleetsCollectionAndButton(fleetToSelect);
	}

	private void DepartmentOfDefense_FleetsCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		Dirty = true;
		UpdateIdleFleetsCollectionAndButton();
	}

	private void DepartmentOfEducation_ActiveHeroesCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		Dirty = true;
	}

	/// <summary>
	/// At Turn_Begin the host waits for its AIs, while clients treat them as ready. Any valid state
	/// change then dirties the window and recounts idle fleets.
	/// </summary>
	private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (IsStateTypeValid(e.GameClientStateType))
		{
			if (e.GameClientStateType == typeof(GameClientState_Turn_Begin))
			{
				if (session != null && session.IsHosting)
				{
					AreAIsReady = false;
				}
				else
				{
					AreAIsReady = true;
				}
			}

			if (PlayerEmpire != null)
			{
				Dirty = true;
				UpdateIdleFleetsCollectionAndButton();
			}
		}

	}

	/// <summary>
	/// Stores the new timer. commonTimerDuration is kept only from None-type timers, so the arc
	/// ratios keep the common length. A sound plays only while shown, during Turn_Main, and only
	/// when the type actually changed.
	/// </summary>
	private void IEndTurnService_EndTurnTimeChanged(object sender, EndTurnTimeChangedEventArgs e)
	{
		currentTimerDuration = e.Duration;
		currentTimerEndTime = e.EndTime;
		GameTimerType storedCurrentTimerType = currentTimerType;
		currentTimerType = e.TimerType;
		if (currentTimerType == GameTimerType.None)
		{
			commonTimerDuration = currentTimerDuration;
		}

		if (Shown)
		{
			RefreshEndTurnTimer();

			// Play sound if the timer changed.
			if (currentTimerType != storedCurrentTimerType
				&& Gui.GuiGameWindowService.CurrentGameClientStateType == typeof(GameClientState_Turn_Main))
			{
				if (currentTimerType == GameTimerType.LastPlayer)
				{
					Gui.PlaySound(2204954666);
				}
				else if (currentTimerType == GameTimerType.Overtime)
				{
					Gui.PlaySound(3017889292);
				}
			}
		}
	}

	/// <summary>
	/// Updates the icon, tooltip and desync button for the new state.
	/// </summary>
	private void ISynchronizationService_SynchronizationStateChanged(object sender, SynchronizationStateChangedArgs e)
	{
		RefreshSyncState(e.SyncState);
		if (e.SyncState == SynchronizationState.ChecksumMismatchCoolingOffPeriod)
		{
			throw new System.NotImplementedException(e.SyncState.ToString());
		}
	}

	private void IPlayerRepositoryService_OnChange(object sender, PlayerRepositoryChangeEventArgs e)
	{
		Dirty = true;
	}

	/// <summary>
	/// A Sleeping AI client marks AIs ready; any AI state change dirties the window.
	/// </summary>
	private void IAIService_CurrentStateChanged(object sender, AIClientStateChangedEventArgs e)
	{
		if (e.NewState == AIClientState.Sleeping)
		{
			AreAIsReady = true;
		}

		Dirty = true;
	}

	/// <summary>
	/// Non-discreet garrison changes and dockings for the player's own empire recount idle fleets.
	/// Any battle setup only dirties the window.
	/// </summary>
	private void EventService_EventRaised(object sender, Cyrotor.Unity.Event.EventRaisedEventArgs e)
	{
		EventGarrisonCompositionChanged garrisonEvent = e.RaisedEvent as EventGarrisonCompositionChanged;
		EventFleetDocked dockedEvent = e.RaisedEvent as EventFleetDocked;
		if ((garrisonEvent != null && garrisonEvent.Empire == PlayerEmpire && !garrisonEvent.Discreet) || (dockedEvent != null && dockedEvent.Empire == PlayerEmpire))
		{
			Dirty = true;
			UpdateIdleFleetsCollectionAndButton();
		}

		EventBattleSetup battleEvent = e.RaisedEvent as EventBattleSetup;
		if (battleEvent != null)
		{
			Dirty = true;
		}
	}
	/// <summary>
	/// Tells the tutorial disabler which transform it controls and that there is no tooltip, then
	/// applies CanEndTurn to the button.
	/// </summary>
	private void EndTurnDisabler_OnRefresh(out AgeTransform target, out AgeTooltip tooltip)
	{
		target = EndTurnButton.AgeTransform;
		tooltip = null;
		EndTurnButton.AgeTransform.Enable = CanEndTurn();
	}

	private void EncounterRepositoryService_EncounterRepositoryChange(object sender, EncounterRepositoryChangeEventArgs e)
	{
		Dirty = true;
	}

	/// <summary>
	/// Saving hides the title, timers and turn label in Refresh, so the window is dirtied only if
	/// it is on screen.
	/// </summary>
	private void IGuiGameWindowService_SavingStatusChanged(object sender, EventArgs e)
	{
		if (Shown)
		{
			Dirty = true;
		}
	}

	/// <summary>
	/// An open screen disables and resets the panel toggles, and closing all screens re-enables
	/// them. The main toggle is re-enabled when the player is in an alliance but not disabled here
	/// otherwise.
	/// </summary>
	private void IGuiGameWindowService_ScreenVisibilityChanged(object sender, EventArgs e)
	{
		if (privateGuiGameWindowService.Target.IsAnyScreenVisible)
		{
			RequestsListPanel.ChangeEnableToggles(false);
			RequestsListPanel.ResetToggles();
		}
		else
		{
			RequestsListPanel.ChangeEnableToggles(true);
		}
		if (IsPlayerInAlliance)
		{
			RequestToggle.Enable = true;
		}
		RefreshToggleRequestTooltip();
	}
	/// <summary>
	/// On a Refresh action while the toggle is off, the toggle is switched on and the panel opened
	/// if the player's empire is the last GUID listed in the alliance. An alliance with no empires
	/// or a non-alliance element never matches.
	/// </summary>
	private void IAllianceRepositoryService_OnAllianceCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		if (e.Action == CollectionChangeAction.Refresh && RequestToggle.State == false)
		{
			Alliance alliance = e.Element as Alliance;
			bool empireInLastAlliance = alliance == null ? false :
				(alliance.EmpireCount > 0 && (GameEntityGUID)alliance.AllianceEmpiresGuids[alliance.EmpireCount - 1] == PlayerEmpire.GUID);

			if (empireInLastAlliance)
			{
				RequestToggle.State = true;
				CanSeeRequest = RequestToggle.State;
				RefreshToggleRequestTooltip();
				coordinationRequestRepositeryService.SetRequestToggle(CanSeeRequest);
				ToggleIconCrossed.Visible = !CanSeeRequest;
				RequestsListPanel.Show();
			}
		}
		Dirty = true;
	}
	/// <summary>
	/// Enables the panel toggles only if the labels window allows requests on the target layer;
	/// RefreshRequest then re-syncs the toggle state and tooltip.
	/// </summary>
	private void PrivateLayerService_LayerDescriptorChanged(object sender, LayerDescriptorChangedEventArgs e)
	{
		if (coordinationRequestLabelsWindow != null && !coordinationRequestLabelsWindow.CanShowRequestsDependingOnLayer(e.TargetLayerDescriptor))
		{
			RequestsListPanel.ChangeEnableToggles(false);
		}
		else
		{
			RequestsListPanel.ChangeEnableToggles(true);
		}

		RefreshRequest();
	}
	/// <summary>
	/// Turning the clock option on starts the coroutine only if none is running, and turning it off
	/// stops it. A format change resets lastRealTimeMinute to -1, so the next tick rewrites the
	/// label within the same minute.
	/// </summary>
	private void GuiOptionsService_OptionChanged(object sender, OptionChangedEventArgs e)
	{
		if (e.OptionRegistryPath == GuiManager.Registers.DisplayRealTimeClock)
		{
			if (GuiOptionsService.DisplayRealTimeClock)
			{
				if (updateRealTimeClockCoroutine == null)
				{
					// Coroutine for updating the real time clock.
					displayRealTimeClock = true;
					updateRealTimeClockCoroutine = StartCoroutine(UpdateRealTimeClockCoroutine());
				}
			}
			else
			{
				displayRealTimeClock = false;
				StopCoroutine(updateRealTimeClockCoroutine);
				updateRealTimeClockCoroutine = null;
			}
			Dirty = true;
		}
		else if (e.OptionRegistryPath == GuiManager.Registers.RealTimeClockFormat)
		{
			lastRealTimeMinute = -1;
		}
	}

	private void ViewService_ScanViewSwitched(object sender, ScanViewSwitchedEventArgs e)
	{
		Dirty = true;
		PendingNotificationButton.ResetAllModifiers(true, false, true);
	}

	/// <summary>
	/// Only in scan view does the request start a highlight, and even then it is delayed by one
	/// frame.
	/// </summary>
	private void IEndTurnService_EndTurnRequested(object sender, EventArgs e)
	{
		if (!Gui.GuiGameWindowService.IsInScanView)
		{
			return;
		}

		pendingNotificationCoroutine = StartCoroutine(PendingNotificationCoroutine());
	}

	/// <summary>
	/// Stopping the pending coroutine here means a validation arriving in the same frame cancels
	/// the highlight. A partly visible button then plays its modifiers with the first flag false,
	/// where the highlight paths pass true.
	/// </summary>
	private void IEndTurnService_EndTurnValidated(object sender, EventArgs e)
	{
		if (!Gui.GuiGameWindowService.IsInScanView)
		{
			return;
		}

		if (pendingNotificationCoroutine != null)
		{
			StopCoroutine(pendingNotificationCoroutine);
			pendingNotificationCoroutine = null;
		}
		if (PendingNotificationButton.Alpha > 0f)
		{
			PendingNotificationButton.StartAllModifiers(false, false);
		}
	}

	/// <summary>
	/// Only newly added notifications marked for auto popup highlight the button, and only when it
	/// is not fully opaque and not already animating.
	/// </summary>
	private void IGuiNotificationService_PlayerEmpireNotificationsCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		GuiNotification guiNotification = (e.Element as GuiNotification);
		if (guiNotification == null)
		{
			return;
		}

		if (e.Action == CollectionChangeAction.Add)
		{
			if (guiNotification.AutoPopUp || guiNotification.ForceAutoPopup)
			{
				if (PendingNotificationButton.Alpha < 1f && !PendingNotificationButton.ModifiersRunning)
				{
					PendingNotificationButton.StartAllModifiers(true, false);
				}
			}
		}
	}

	/// <summary>
	/// After waiting one frame, it highlights the button only if it is not already fully opaque.
	/// </summary>
	private IEnumerator PendingNotificationCoroutine()
	{
		// Keep button frame highlighted for 1 second even if End turn is validated instantly.
		yield return null;

		if (PendingNotificationButton.Alpha < 1f)
		{
			PendingNotificationButton.StartAllModifiers(true, false);
		}
	}
	#endregion Events Handlers.
}
