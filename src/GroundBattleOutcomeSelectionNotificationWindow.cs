/*
 * Shows a notification that lets the player pick one outcome for a ground battle, with a header
 * describing the defending star system and a table with one row per outcome definition. Load
 * caches the definitions in GUI priority order, and Refresh fills the header, sizes the
 * description and reads the current choice from the empire's DepartmentOfDefense before rebuilding
 * the outcome rows. Choosing or validating an outcome posts an OrderSelectGroundBattleOutcome, and
 * its completion callback dismisses the notification and marks the window dirty. While shown, a
 * coroutine shrinks a timer gauge for time-limited notifications.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using System;
using System.Collections;
using UnityEngine;
using Coroutine = UnityEngine.Coroutine;

public class GroundBattleOutcomeSelectionNotificationWindow : NotificationWindow
{
	/// <summary>
	/// Extra start delay per table row; with a base delay of 0.2 and this 0.3, the row at index 2
	/// starts after 0.2 + 2 * 0.3 = 0.8.
	/// </summary>
	public float OutcomeItemAnimationDelayByIndex = 0.3f;

	[Header("System Header - System Name")]
	public AgePrimitiveImage[] Gradients;
	public AgePrimitive AnimatedCircle;
	public AgePrimitiveLabel SystemNameLabel;
	public AgePrimitiveLabel SystemLevelLabel;
	public AgeTransform SystemPopulationCountTable;
	public Transform SystemPopulationCountPrefab;
	public AgePrimitiveLabel SystemPopulationNoneLabel;
	public AgePrimitiveLabel SystemImprovementsLabel;
	public AgePrimitiveLabel SystemWondersLabel;

	[Header("Description")]
	public AgeTransform DescriptionGroup;
	public AgeTransform[] DescriptionLines;

	[Header("Outcomes")]
	public Transform OutcomeItemPrefab;
	public AgeTransform OutcomesTable;
	public float OutcomeItemAnimationBaseDelay;

	[Header("Timer")]
	public AgeTransform TimerGauge;

	/// <summary>
	/// Filled by Load, sorted by PriorityInGui, and released by Unload; the outcome table has one
	/// row per entry.
	/// </summary>
	private GroundBattleOutcomeDefinition[] groundBattleOutcomeDefinitions;
	private System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

	/// <summary>
	/// Outcome name used to mark the chosen row; Refresh overwrites it with the value held by
	/// DepartmentOfDefense.
	/// </summary>
	private string selectedOutcome;

	/// <summary>
	/// Rows that were visible after the last rebuild; only these get their show animations reset
	/// and started.
	/// </summary>
	private System.Collections.Generic.List<GroundBattleOutcomeItem> outcomeItems = new System.Collections.Generic.List<GroundBattleOutcomeItem>();
	/// <summary>
	/// Handle of the running timer coroutine, so a relaunch can stop the previous one.
	/// </summary>
	private Coroutine timerCoroutine;

	/// <summary>
	/// Posts the order on every call, but rebuilds the table only when the outcome name changes;
	/// with validate set, the notification is also toggled.
	/// </summary>
	public void OnSelectOutcome(GroundBattleOutcomeDefinition outcome, bool validate)
	{
		var notification = this.GuiNotification as NotificationGroundBattleOutcomeSelection;
		Gui.AssertNotNull(notification);

		var groundBattle = notification.GroundBattle;
		Gui.AssertNotNull(groundBattle);

		var order = new OrderSelectGroundBattleOutcome(Gui.PlayerEmpire.Index, groundBattle.GUID, outcome.Name, validate);
		Gui.GetActivePlayerController().PostOrder(order, OnOrderProcessed);

		if (selectedOutcome != outcome.Name)
		{
			selectedOutcome = outcome.Name;
			RefreshOutcomes();
		}

		if (validate)
		{
			Gui.GuiNotificationService.ToggleGuiNotification(this.GuiNotification, true);
		}
	}

	/// <summary>
	/// Sends the current selection again as a validated order; the optional argument lets it serve
	/// as a GUI callback.
	/// </summary>
	public void OnValidateCb(GameObject obj = null)
	{
		var notification = this.GuiNotification as NotificationGroundBattleOutcomeSelection;
		Gui.AssertNotNull(notification);

		var groundBattle = notification.GroundBattle;
		Gui.AssertNotNull(groundBattle);

		var order = new OrderSelectGroundBattleOutcome(Gui.PlayerEmpire.Index, groundBattle.GUID, selectedOutcome, true);
		Gui.GetActivePlayerController().PostOrder(order, OnOrderProcessed);
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();

		var outcomesDatabase = Databases.GetDatabase<GroundBattleOutcomeDefinition>(false);
		Game.AssertNotNull(outcomesDatabase);

		var outcomes = new System.Collections.Generic.List<GroundBattleOutcomeDefinition>();

		outcomes.AddRange(outcomesDatabase.GetValues());
		// Ascending sort, so definitions with lower PriorityInGui values show first in the table.
		outcomes.Sort((GroundBattleOutcomeDefinition a, GroundBattleOutcomeDefinition b) =>
		{
			return a.PriorityInGui.CompareTo(b.PriorityInGui);
		});

		this.groundBattleOutcomeDefinitions = outcomes.ToArray();
	}

	protected override void Unload()
	{
		this.groundBattleOutcomeDefinitions = null;

		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);

		// Refreshing first rebuilds outcomeItems, so the loop below resets the rows that are about
		// to show.
		this.RefreshNow();

		for (int i = 0; i < this.outcomeItems.Count; i++)
		{
			var outcomeItem = this.outcomeItems[i];
			outcomeItem.AgeTransform.ResetAllModifiers(this.FirstShow, false, true);
		}

		var notification = this.GuiNotification as NotificationGroundBattleOutcomeSelection;
		Gui.AssertNotNull(notification);

		// Time-limited notifications show the gauge and restart its coroutine; otherwise the gauge
		// stays hidden.
		if (notification.IsTimeLimited)
		{
			this.TimerGauge.Visible = true;
			this.LaunchTimer();
		}
		else
		{
			this.TimerGauge.Visible = false;
		}
	}

	protected override void OnEndShow()
	{
		base.OnEndShow();

		// Row animations start only on the first show; later shows skip starting them here.
		if (this.FirstShow)
		{
			for (int i = 0; i < this.outcomeItems.Count; i++)
			{
				this.outcomeItems[i].AgeTransform.StartAllModifiers(true, false);
			}
		}
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();

		// Unbinds every row that was visible at the last rebuild; the list itself is cleared by
		// the next RefreshOutcomes.
		for (int i = 0; i < this.outcomeItems.Count; i++)
		{
			this.outcomeItems[i].Unbind();
		}
	}

	protected override void Refresh()
	{
		base.Refresh();
		var notification = this.GuiNotification as NotificationGroundBattleOutcomeSelection;
		Gui.AssertNotNull(notification);
		var battle = notification.GroundBattle;
		Gui.AssertNotNull(battle);

		var system = battle.DefenderColonizedStarSystem;
		// Without a colonized defender system there is nothing to show, so the notification is
		// dismissed.
		if (system == null)
		{
			Gui.GuiNotificationService.DismissGuiNotification(this.GuiNotification, true);
			return;
		}

		this.AnimatedCircle.TintColor = Gui.PlayerEmpire.Color;
		for (int i = 0; i < this.Gradients.Length; i++)
		{
			this.Gradients[i].TintColor = Gui.PlayerEmpire.Color;
		}

		SystemLevelLabel.Text = system.Level.ToString();
		SystemNameLabel.Text = system.LocalizedName;
		// An empty system shows the "none" label instead of the per-affinity population table.
		if (system.PopulationCount > 0)
		{
			this.SystemPopulationNoneLabel.Visible = false;
			this.SystemPopulationCountTable.Visible = true;

			var abstractions = new System.Collections.Generic.List<Population>(system.PopulationsByAffinity.Values);
			this.SystemPopulationCountTable.ReserveChildren(abstractions.Count, this.SystemPopulationCountPrefab, "PopulationCountItem");
			this.SystemPopulationCountTable.RefreshChildrenIList(abstractions, RefreshCapturedPopulation);
			this.SystemPopulationCountTable.ArrangeChildren(false);
		}
		else
		{
			this.SystemPopulationNoneLabel.Visible = true;
			this.SystemPopulationCountTable.Visible = false;
		}
		SystemImprovementsLabel.Text = "[improvement] " + Gui.HighlightText(system.GetDestructibleImprovementsCount().ToString());
		SystemWondersLabel.Text = Gui.HighlightText(system.GetWonderImprovementsCount().ToString()) + " [wonder]";

		// Force a first ComputeTextWidth on a non-empty text that will set the correct unscaled pref width on the inner TMProUGUI element
		// Otherwise, first call will report 0 preferred width (editor global setting #_#)
		var notificationText = this.GuiNotification.GetDescription();
		var preferredWidth = NotificationDescription.ComputeTextWidth(notificationText, true);
		NotificationDescription.Text = notificationText;
		// Make the wrapper text exactly that width so we can horizontally center it in the children distribution area

		NotificationDescription.AgeTransform.Width = preferredWidth;
		NotificationDescription.AgeTransform.CenterOnParentHorizontally();

		// Remaining width is spread equally on left and right side
		var halfRemainingWidth = (DescriptionGroup.Width - preferredWidth - DescriptionGroup.HorizontalSpacing * 2) * 0.5f;
		// At an upscale factor of 1 the side lines need more than 16 units; narrower space hides
		// them.
		var minimumWidth = 16f * AgeUtils.CurrentUpscaleFactor();

		for (int i = 0; i < this.DescriptionLines.Length; i++)
		{
			var target = DescriptionLines[i];

			if (halfRemainingWidth > minimumWidth)
			{
				target.Visible = true;

				AgeModifierItem differedModifierItem = null; // HACK strict modifier visibility doesn't work
				if (target.AgeFirstModifierSet.TryGetModifierItem("AgeTransform", "Width", out differedModifierItem))
				{
					// some hacky computation to take garbage data into account:
					var upscale = AgeUtils.CurrentUpscaleFactor();
					// Converts the scaled width back to an unscaled modifier target; a
					// non-positive upscale factor falls back to 0.
					var targetValueGarbageComputed = upscale > 0f ? halfRemainingWidth / upscale : 0f;

					differedModifierItem.SetValue(1, targetValueGarbageComputed);
					// A modifier that is not running is reset so the new width target applies now
					// rather than on its next run.
					if (!differedModifierItem.IsRunning)
					{
						target.ResetAllModifiers(false, false, true);
					}
				}
			}
			else
			{
				target.Visible = false;
			}
		}

		var doD = Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>();
		Gui.AssertNotNull(doD);

		// An empty selection means the choice no longer applies, so the notification is dismissed
		// before the rows are built.
		this.selectedOutcome = doD.GetSelectedGroundBattleOutcome(battle.GUID);
		if (StaticString.IsNullOrEmpty(this.selectedOutcome))
		{
			Gui.GuiNotificationService.DismissGuiNotification(this.GuiNotification, true);
			return;
		}

		this.RefreshOutcomes();
	}

	private void LaunchTimer()
	{
		// Stopping any previous coroutine keeps a single timer updating the gauge.
		if (timerCoroutine != null)
		{
			this.StopCoroutine(timerCoroutine);
			this.timerCoroutine = null;
		}
		this.timerCoroutine = StartCoroutine(UpdateTimer_Coroutine());
	}

	private IEnumerator UpdateTimer_Coroutine()
	{
		// Runs once per frame until the window is hidden, then hides the gauge and clears the
		// handle.
		while (this.Shown)
		{
			var notification = this.GuiNotification as NotificationGroundBattleOutcomeSelection;
			Gui.AssertNotNull(notification);

			var remainingTimeRatio = notification.GetTimeLeftRatio();
			// gauge around the middle from 0 to both sides
			this.TimerGauge.PercentLeft = 50 - 50 * remainingTimeRatio;
			this.TimerGauge.PercentRight = 50 + 50 * remainingTimeRatio;

			yield return null;
		}
		this.TimerGauge.Visible = false;
		this.timerCoroutine = null;
	}

	private void RefreshOutcomes()
	{
		var notification = this.GuiNotification as NotificationGroundBattleOutcomeSelection;
		Gui.AssertNotNull(notification);

		var battle = notification.GroundBattle;
		Gui.AssertNotNull(battle);

		var outcome = GetSelectedOutcome();
		Gui.AssertNotNull(outcome);

		// The list is cleared before the rows are rebuilt, because RefreshOutcomeItem adds each
		// visible row again.
		this.OutcomesTable.StrictVisibility = true;

		this.outcomeItems.Clear();

		this.OutcomesTable.ReserveChildren(this.groundBattleOutcomeDefinitions.Length, this.OutcomeItemPrefab, "GroundBattleOutcomeItem");
		this.OutcomesTable.RefreshChildrenArray(this.groundBattleOutcomeDefinitions, RefreshOutcomeItem);
	}

	private void RefreshOutcomeItem(AgeTransform tableItem, GroundBattleOutcomeDefinition outcome, int index)
	{
		var outcomeItem = tableItem.GetComponent<GroundBattleOutcomeItem>();
		if (outcomeItem != null)
		{
			var notification = this.GuiNotification as NotificationGroundBattleOutcomeSelection;
			Gui.AssertNotNull(notification);

			var battle = notification.GroundBattle;
			Gui.AssertNotNull(battle);

			// Marks the row selected when its name matches selectedOutcome; the last flag is true
			// for every row except the first.
			outcomeItem.Refresh(outcome, battle, outcome.Name == selectedOutcome, index > 0);

			// item transition
			for (int i = 0; i < tableItem.AgeFirstModifierSet.ModifierItems.Length; i++)
			{
				tableItem.AgeFirstModifierSet.ModifierItems[i].StartDelay = OutcomeItemAnimationBaseDelay + index * OutcomeItemAnimationDelayByIndex;
			}

			// Only visible rows are kept, so hidden rows are not animated when the window shows.
			if (outcomeItem.AgeTransform.Visible)
			{
				this.outcomeItems.Add(outcomeItem);
			}
		}
	}

	private void RefreshCapturedPopulation(AgeTransform tableItem, Population populationCount, int index)
	{
		// Rows without a PopulationCount component are skipped.
		var capturedPopulationItem = tableItem.GetComponent<PopulationCount>();
		if (capturedPopulationItem != null)
		{
			capturedPopulationItem.Bind(populationCount);
		}
	}

	/// <summary>
	/// Linear search by name; returns null when no definition matches selectedOutcome.
	/// </summary>
	private GroundBattleOutcomeDefinition GetSelectedOutcome()
	{
		for (int i = 0; i < this.groundBattleOutcomeDefinitions.Length; i++)
		{
			if (this.groundBattleOutcomeDefinitions[i].Name == this.selectedOutcome)
			{
				return this.groundBattleOutcomeDefinitions[i];
			}
		}
		return null;
	}

	private void OnOrderProcessed(object sender, TicketRaisedEventArgs e)
	{
		// Close Window after order submitted
		Gui.GuiNotificationService.DismissGuiNotification(this.GuiNotification, true);

		// Setting Dirty lets the window refresh again after the order has been processed.
		this.Dirty = true;
	}
}
