/*
 * Shows the bound empire's progress toward its next golden age, and whether its super colonizer
 * ship is locked in a garrison. Load resolves the super-colonize action definition and the event
 * and end-turn services. BindPlayerEmpire then attaches the empire and two of its departments and
 * lays out tick marks for the gauge from the empire's maximum turn count. Each wrapper property
 * moves its event subscription when it is reassigned. Most handlers only set Dirty, so Refresh
 * recomputes the lock duration and, while no lock is active, the next golden-age duration, the
 * gauge and the tooltips; the fleet-collection handler instead disables the location button.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GoldenAgePanel : GuiPanel
{
	public static readonly StaticString NextGoldenAgeDurationDescription = "%NextGoldenAgeDurationDescription";

	public static readonly StaticString GoldenAgeGaugeDescription = "%GoldenAgeGaugeDescription";

	public static readonly StaticString SuperColonizerLockedInGarrisonTitle = "%SuperColonizerLockedInGarrisonTitle";

	public static readonly StaticString SuperColonizerLockedInGarrisonDescription = "%SuperColonizerLockedInGarrisonDescription";

	public static readonly StaticString GoldenAgePanelShowLocationDescription = "%GoldenAgePanelShowLocationDescription";

	public AgeTooltip GoldenAgeIconTooltip;

	public AgeTransform NextGoldenAgeDurationGroup;

	public AgePrimitiveLabel NextGoldenAgeDurationValue;

	public AgeTooltip NextGoldenAgeDurationTooltip;

	public AgeTransform LockDurationGroup;

	public AgePrimitiveLabel LockDurationLabel;

	public AgePrimitiveLabel LockDurationLabelValue;

	public AgeModifierSet NextGoldenAgeDurationValueBlink;

	public AgeTransform GoldenAgeGaugeGroup;

	public AgeTooltip GoldenAgeGaugeTooltip;

	public ProgressGauge GoldenAgeGauge;

	public Transform GaugeThresholdItem;

	public AgeTransform GaugeThresholdTable;

	public AgeTransform ColonizerLocationButton;

	private Empire privatePlayerEmpire;

	private DepartmentOfTheInterior privateDepartmentOfTheInterior;

	private DepartmentOfDefense privateDepartmentOfDefense;

	private IEventService privateEventService;

	private IEndTurnService privateEndTurnService;

	/// <summary>
	/// Tick positions rebuilt by InitializeGaugeThresholds; the list is cleared first, so rebinding
	/// does not pile up ticks.
	/// </summary>
	private List<GaugeThresholdData> gaugeThresholds = new List<GaugeThresholdData>();

	/// <summary>
	/// Remaining lock turns from the last RefreshLockDuration, or 0 when no lock action was found;
	/// Refresh hides the next-duration group while this is above 0.
	/// </summary>
	private int lockDuration = -1;

	/// <summary>
	/// Truncated empire maximum set by InitializeGaugeThresholds; it is -1 before binding and after
	/// unbinding, and serves as both the gauge maximum and the display cap.
	/// </summary>
	private int maximumDuration = -1;

	public Empire PlayerEmpire
	{
		get
		{
			return privatePlayerEmpire;
		}
		// Detaches from the previous empire before attaching to the new one, so rebinding never
		// leaves a stale or doubled Refreshed subscription; assigning null only detaches.
		private set
		{
			if (privatePlayerEmpire != null)
			{
				privatePlayerEmpire.Refreshed -= PlayerEmpire_Refreshed;
			}
			privatePlayerEmpire = value;
			if (privatePlayerEmpire != null)
			{
				privatePlayerEmpire.Refreshed += PlayerEmpire_Refreshed;
			}
		}
	}

	private DepartmentOfTheInterior DepartmentOfTheInterior
	{
		get
		{
			return privateDepartmentOfTheInterior;
		}
		// Same detach-then-attach pattern as PlayerEmpire, here for changes to colonized star
		// systems.
		set
		{
			if (privateDepartmentOfTheInterior != null)
			{
				privateDepartmentOfTheInterior.ColonizedStarSystemCollectionChange -= DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
			}
			privateDepartmentOfTheInterior = value;
			if (privateDepartmentOfTheInterior != null)
			{
				privateDepartmentOfTheInterior.ColonizedStarSystemCollectionChange += DepartmentOfTheInterior_ColonizedStarSystemCollectionChange;
			}
		}
	}

	private DepartmentOfDefense DepartmentOfDefense
	{
		get
		{
			return privateDepartmentOfDefense;
		}
		// Same detach-then-attach pattern, here for fleet collection changes.
		set
		{
			if (privateDepartmentOfDefense != null)
			{
				privateDepartmentOfDefense.FleetsCollectionChange -= DepartmentOfDefense_FleetsCollectionChange;
			}
			privateDepartmentOfDefense = value;
			if (privateDepartmentOfDefense != null)
			{
				privateDepartmentOfDefense.FleetsCollectionChange += DepartmentOfDefense_FleetsCollectionChange;
			}
		}
	}

	private IEventService EventService
	{
		get
		{
			return privateEventService;
		}
		// Same detach-then-attach pattern for raised events; Unload assigns null to drop the
		// handler.
		set
		{
			if (privateEventService != null)
			{
				privateEventService.EventRaised -= EventService_EventRaised;
			}
			privateEventService = value;
			if (privateEventService != null)
			{
				privateEventService.EventRaised += EventService_EventRaised;
			}
		}
	}

	private IEndTurnService EndTurnService
	{
		get
		{
			return privateEndTurnService;
		}
		// Same detach-then-attach pattern for game client state changes.
		set
		{
			if (privateEndTurnService != null)
			{
				privateEndTurnService.GameClientStateChange -= EndTurnService_GameClientStateChange;
			}
			privateEndTurnService = value;
			if (privateEndTurnService != null)
			{
				privateEndTurnService.GameClientStateChange += EndTurnService_GameClientStateChange;
			}
		}
	}

	/// <summary>
	/// Resolved in Load; Refresh returns early while it is null.
	/// </summary>
	private SuperColonizeFleetActionDefinition SuperColonizeActionDefinition { get; set; }

	public override void Load()
	{
		base.Load();
		// The as-cast yields null if the referenced definition is of another type; the assert that
		// follows checks for that.
		SuperColonizeActionDefinition = EntityActionDefinition.GetEntityActionDefinition(SuperColonizeFleetAction.ActionDefinitionReference) as SuperColonizeFleetActionDefinition;
		Gui.AssertNotNull(SuperColonizeActionDefinition);
		EventService = Services.GetService<IEventService>();
		Gui.AssertNotNull(EventService);
		EndTurnService = Services.GetService<IEndTurnService>();
		Gui.AssertNotNull(EndTurnService);
	}

	public override void Unload()
	{
		base.Unload();
		SuperColonizeActionDefinition = null;
		// Assigning null through the properties unsubscribes the handlers; the empire-side
		// bindings are left to UnbindPlayerEmpire.
		if (EventService != null)
		{
			EventService = null;
		}
		if (EndTurnService != null)
		{
			EndTurnService = null;
		}
	}

	/// <summary>
	/// Passing null is the same as calling UnbindPlayerEmpire. The thresholds are rebuilt on each
	/// bind because the maximum turn count is read from the new empire.
	/// </summary>
	public void BindPlayerEmpire(Empire playerEmpire)
	{
		if (playerEmpire != null)
		{
			PlayerEmpire = playerEmpire;
			DepartmentOfTheInterior = playerEmpire.GetAgency<DepartmentOfTheInterior>();
			DepartmentOfDefense = playerEmpire.GetAgency<DepartmentOfDefense>();
			InitializeGaugeThresholds();
		}
		else
		{
			UnbindPlayerEmpire();
		}
	}

	public void UnbindPlayerEmpire()
	{
		// Resets the maximum to -1 and drops every empire-side subscription; the service
		// subscriptions stay until Unload.
		maximumDuration = -1;
		DepartmentOfTheInterior = null;
		DepartmentOfDefense = null;
		PlayerEmpire = null;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// Marks the panel dirty each time it begins to show, so its content is recomputed against
		// current state.
		Dirty = true;
	}

	protected override void Refresh()
	{
		base.Refresh();
		if (PlayerEmpire == null || SuperColonizeActionDefinition == null)
		{
			return;
		}
		// The lock duration is computed first because it decides the next-duration group: with a
		// lock of 0 the group is shown and refreshed, with a lock of 3 it stays hidden and the
		// lock group shows instead.
		RefreshLockDuration();
		NextGoldenAgeDurationGroup.Visible = lockDuration <= 0;
		if (NextGoldenAgeDurationGroup.Visible)
		{
			RefreshNextGoldenAgeDuration();
		}
		// The tooltip is only reset while the button is enabled, so the failure text set by the
		// fleet handler survives later refreshes.
		if (ColonizerLocationButton.Enable)
		{
			ColonizerLocationButton.AgeTooltip.Content = Gui.Localize(GoldenAgePanelShowLocationDescription);
		}
	}

	private void InitializeGaugeThresholds()
	{
		// Places one tick on each interior turn boundary. With a maximum of 5 and a table 200
		// wide, ticks land at 40, 80, 120 and 160; a maximum of 1 or less yields no ticks.
		maximumDuration = (int)PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.MaximumTurnsSinceSuperColonization);
		gaugeThresholds.Clear();
		int gaugeTurnCount = maximumDuration;
		for (int i = 1; i < maximumDuration; i++)
		{
			float value = (float)GaugeThresholdTable.Width / (float)gaugeTurnCount * (float)i;
			gaugeThresholds.Add(new GaugeThresholdData(value, string.Empty));
		}
		// Reserves one child per tick from the GaugeThresholdItem prefab before
		// RefreshGaugeThreshold binds each position.
		GaugeThresholdTable.ReserveChildren(gaugeThresholds.Count, GaugeThresholdItem, "GaugeThreshold");
		GaugeThresholdTable.RefreshChildrenIList(gaugeThresholds, RefreshGaugeThreshold);
	}

	private void RefreshLockDuration()
	{
		// Each call starts from 0 and a hidden group, so when no super colonizer or no lock action
		// is found, the lock state from an earlier refresh is cleared.
		lockDuration = 0;
		LockDurationGroup.Visible = false;
		Ship superColonizerShip = GetSuperColonizerShip();
		if (superColonizerShip != null)
		{
			DepartmentOfLabour departmentOfLabour = PlayerEmpire.GetAgency<DepartmentOfLabour>();
			// The lock comes from the Labour department's action on that ship, and its
			// RemainingTurns becomes lockDuration.
			LockInGarrisonShipAction entityActionByEntityAndType = departmentOfLabour.GetEntityActionByEntityAndType<LockInGarrisonShipAction>(superColonizerShip);
			if (entityActionByEntityAndType != null)
			{
				lockDuration = entityActionByEntityAndType.RemainingTurns;
				LockDurationGroup.Visible = lockDuration > 0;
				if (LockDurationGroup.Visible)
				{
					LockDurationGroup.AgeTooltip.Content = Gui.Localize(SuperColonizerLockedInGarrisonDescription, lockDuration);
					LockDurationLabel.Text = Gui.Localize(SuperColonizerLockedInGarrisonTitle);
					// The highlighted number is followed by the [turn] token, e.g. 3[turn].
					LockDurationLabelValue.Text = $"{Gui.HighlightText(lockDuration.ToString())}[turn]";
				}
			}
		}
	}

	private void RefreshNextGoldenAgeDuration()
	{
		int nextDurationTurns = -1;
		float nextDuration = -1f;
		float durationIncrement = -1f;
		SuperColonizeFleetActionDefinition.ColonizationTemporaryEffectReference colonizationTemporaryEffect = SuperColonizeActionDefinition.ColonizationTemporaryEffect;
		// When the colonization effect names no duration property, all three values stay at -1 and
		// are shown and passed to the gauge as they are.
		if (!StaticString.IsNullOrEmpty(colonizationTemporaryEffect.DurationProperty))
		{
			nextDuration = PlayerEmpire.GetPropertyValue(colonizationTemporaryEffect.DurationProperty);
			// Floored for display: a duration of 4.7 shows as 4 turns, while the gauge receives
			// 4.7.
			nextDurationTurns = Mathf.FloorToInt(nextDuration);
			durationIncrement = PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.SuperColonizationGoldenAgeDurationIncrement);
		}
		// The displayed value is capped at the maximum, but the gauge below receives the uncapped
		// nextDuration.
		nextDurationTurns = Mathf.Min(nextDurationTurns, maximumDuration);
		SetNextGoldenAgeDurationText(nextDurationTurns, maximumDuration);
		NextGoldenAgeDurationTooltip.Content = Gui.Localize(NextGoldenAgeDurationDescription);
		GoldenAgeGaugeTooltip.Content = Gui.Localize(GoldenAgeGaugeDescription, Gui.HighlightText(durationIncrement.ToString(1)), maximumDuration);
		GoldenAgeGauge.Refresh(0f, maximumDuration, nextDuration, durationIncrement);
		// The golden-age icon tooltip targets Gui.PlayerEmpire's golden-age-in-progress temporary
		// effect, and the tooltip defines its own anchor.
		DepartmentOfDevelopment departmentOfDevelopment = Gui.PlayerEmpire.GetAgency<DepartmentOfDevelopment>();
		Gui.AssertNotNull(departmentOfDevelopment);
		GuiTemporaryEffect userData = new GuiTemporaryEffect(departmentOfDevelopment.GetTemporaryEffectDefinition(StarSystemLabel.GoldenAgeInProgressTag), Gui.PlayerEmpire);
		GoldenAgeIconTooltip.Class = userData.TooltipClass;
		GoldenAgeIconTooltip.Target = userData;
		GoldenAgeIconTooltip.Anchor = null;
		GoldenAgeIconTooltip.AnchorMode = AgeTooltipAnchorMode.TooltipDefineAnchor;
	}

	/// <summary>
	/// Both branches write the same text; only blinking differs. With a maximum of 10, a value of
	/// 10 starts the blink, while a value of 7 stops it and puts the blinking transform back to
	/// full alpha.
	/// </summary>
	private void SetNextGoldenAgeDurationText(int currentNumber, int maximum)
	{
		string text = Gui.HighlightText(currentNumber.ToString());
		if (currentNumber >= maximum)
		{
			NextGoldenAgeDurationValue.Text = $"{text}[turn]";
			AutoTriggerBlinkModifierSets(trigger: true);
		}
		else
		{
			NextGoldenAgeDurationValue.Text = $"{text}[turn]";
			AutoTriggerBlinkModifierSets(trigger: false);
			NextGoldenAgeDurationValueBlink.AgeTransform.Alpha = 1f;
		}
	}

	/// <summary>
	/// Sets AutoTrigger on every modifier item of the blink set; a null or empty item array leaves
	/// everything unchanged.
	/// </summary>
	private void AutoTriggerBlinkModifierSets(bool trigger)
	{
		if (NextGoldenAgeDurationValueBlink.ModifierItems != null && NextGoldenAgeDurationValueBlink.ModifierItems.Length > 0)
		{
			for (int i = 0; i < NextGoldenAgeDurationValueBlink.ModifierItems.Length; i++)
			{
				NextGoldenAgeDurationValueBlink.ModifierItems[i].AutoTrigger = trigger;
			}
		}
	}

	/// <summary>
	/// Binds each tick item to its x position and prefix; items without a SimpleGaugeThresholdItem
	/// component are skipped.
	/// </summary>
	private void RefreshGaugeThreshold(AgeTransform tableItem, GaugeThresholdData data, int index)
	{
		SimpleGaugeThresholdItem simpleGaugeThresholdItem = tableItem.GetComponent<SimpleGaugeThresholdItem>();
		if (simpleGaugeThresholdItem != null)
		{
			simpleGaugeThresholdItem.Bind(data.Value, data.Prefix);
		}
	}

	/// <summary>
	/// Focuses the galaxy view on the garrison that holds the super colonizer, then plays a UI
	/// sound.
	/// </summary>
	private void OnShowLocationCb(GameObject sender = null)
	{
		Garrison superColonizerFleet = GetSuperColonizerFleet();
		ZoomOnSuperColonizerFleet(superColonizerFleet);
		Gui.PlaySound(4244732026u);
	}

	/// <summary>
	/// Returns the first fleet that holds a super colonizer ship, otherwise the first such hangar,
	/// otherwise null. It returns null at once if the empire reports no super colonizer, and
	/// hangars are visited in dictionary order.
	/// </summary>
	private Garrison GetSuperColonizerFleet()
	{
		if (!Gui.PlayerEmpire.HasSuperColonizer)
		{
			return null;
		}
		DepartmentOfDefense departmentOfDefense = Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>();
		Gui.AssertNotNull(departmentOfDefense);
		for (int i = 0; i < departmentOfDefense.Fleets.Count; i++)
		{
			Fleet fleet = departmentOfDefense.Fleets[i];
			for (int j = 0; j < fleet.Ships.Count; j++)
			{
				Ship fleetShip = fleet.Ships[j];
				if (fleetShip.IsSuperColonizer)
				{
					return fleet;
				}
			}
		}
		foreach (KeyValuePair<GameEntityGUID, Hangar> item in departmentOfDefense.HangarsByGameEntityGUID)
		{
			for (int k = 0; k < item.Value.Ships.Count; k++)
			{
				Ship hangarShip = item.Value.Ships[k];
				if (hangarShip.IsSuperColonizer)
				{
					return item.Value;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Same search as GetSuperColonizerFleet, but it returns the ship itself, which
	/// RefreshLockDuration needs in order to look up its lock action.
	/// </summary>
	private Ship GetSuperColonizerShip()
	{
		if (!Gui.PlayerEmpire.HasSuperColonizer)
		{
			return null;
		}
		DepartmentOfDefense departmentOfDefense = Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>();
		Gui.AssertNotNull(departmentOfDefense);
		for (int i = 0; i < departmentOfDefense.Fleets.Count; i++)
		{
			Fleet fleet = departmentOfDefense.Fleets[i];
			for (int j = 0; j < fleet.Ships.Count; j++)
			{
				Ship fleetShip = fleet.Ships[j];
				if (fleetShip.IsSuperColonizer)
				{
					return fleetShip;
				}
			}
		}
		foreach (KeyValuePair<GameEntityGUID, Hangar> item in departmentOfDefense.HangarsByGameEntityGUID)
		{
			for (int k = 0; k < item.Value.Ships.Count; k++)
			{
				Ship hangarShip = item.Value.Ships[k];
				if (hangarShip.IsSuperColonizer)
				{
					return hangarShip;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Fleets are focused by galaxy position and hangars by game node; a null garrison, or a hangar
	/// without a node, makes no request.
	/// </summary>
	private void ZoomOnSuperColonizerFleet(Garrison superColonizerGarrison)
	{
		if (superColonizerGarrison != null)
		{
			Fleet fleet = superColonizerGarrison as Fleet;
			Hangar hangar = superColonizerGarrison as Hangar;
			if (fleet != null)
			{
				Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(fleet.GalaxyPosition);
			}
			else if (hangar != null)
			{
				GameNode gameNode = superColonizerGarrison.GetGameNode();
				if (gameNode != null)
				{
					Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(hangar.GetGameNode());
				}
			}
		}
	}

	private void OnPlayerEmpireChanged(Empire inspectedEmpire)
	{
		BindPlayerEmpire(inspectedEmpire);
	}

	private void PlayerEmpire_Refreshed(object sender)
	{
		Dirty = true;
	}

	private void DepartmentOfTheInterior_ColonizedStarSystemCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		Dirty = true;
	}

	private void DepartmentOfDefense_FleetsCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		// Disables the button only when a fleet of the player is removed and the empire is left
		// with no fleets and no colonized star systems; any other change returns early. The
		// tooltip then shows failure text built from FailureFlags.ArgosyDestroyed.
		if (!(e.Element is Fleet fleet) || fleet.Empire != Gui.PlayerEmpire || e.Action != CollectionChangeAction.Remove || this.DepartmentOfDefense.Fleets.Count > 0 || this.DepartmentOfTheInterior.ColonizedStarSystems.Count > 0)
		{
			return;
		}
		ColonizerLocationButton.Enable = false;
		ColonizerLocationButton.AgeTooltip.Content = Gui.FormatFailureInfo(string.Empty, new FailureInfo(FailureFlags.ArgosyDestroyed));
	}

	private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
	{
		// Both casts are tried because either event type may arrive. Only events about a super
		// colonizer ship owned by the bound department's empire mark the panel dirty, and nothing
		// happens before an empire is bound.
		EventShipLockedInGarrison eventShipLockInGarrison = e.RaisedEvent as EventShipLockedInGarrison;
		EventShipLockedInGarrisonRecovered eventRecovered = e.RaisedEvent as EventShipLockedInGarrisonRecovered;
		if (DepartmentOfTheInterior == null)
		{
			return;
		}
		if (eventShipLockInGarrison != null && eventShipLockInGarrison.Ship.IsSuperColonizer)
		{
			if (eventShipLockInGarrison.Empire != DepartmentOfTheInterior.Empire)
			{
				return;
			}
			Dirty = true;
		}
		if (eventRecovered != null && eventRecovered.Ship.IsSuperColonizer)
		{
			if (eventRecovered.Empire != DepartmentOfTheInterior.Empire)
			{
				return;
			}
			Dirty = true;
		}
	}

	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		// Marks the panel dirty once per turn, when the turn's begin events have been dispatched;
		// other client states are ignored.
		if (e.GameClientStateType == typeof(GameClientState_Turn_BeginEventDispatched))
		{
			Dirty = true;
		}
	}

	/// <summary>
	/// Value is a tick's x offset within GaugeThresholdTable; InitializeGaugeThresholds passes an
	/// empty prefix for every tick.
	/// </summary>
	private struct GaugeThresholdData
	{
		public readonly float Value;

		public readonly string Prefix;

		public GaugeThresholdData(float value, string prefix)
		{
			Value = value;
			Prefix = prefix;
		}
	}
}
