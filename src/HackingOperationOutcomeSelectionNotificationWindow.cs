/*
 * Lets the player pick an outcome, and where one is offered a parameter, for a running hacking
 * operation, then confirm it. Load wraps every outcome definition of the database once. Each show
 * binds these to the operation, keeps the visible ones as a ring of toggle items and prepares the
 * parameter menu. Toggling an outcome or clicking a parameter posts a selection order at once,
 * while Validate posts it with its last argument set to true. Processed orders and the operation's
 * finalization event only mark the window dirty; Refresh then decides which button shows and
 * whether Validate may be pressed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class HackingOperationOutcomeSelectionNotificationWindow : NotificationWindow
{
	private NotificationHackingOperationOutcomeSelection NotificationHackingOutcomeSelection { get; set; }

	/// <summary>
	/// Index into filteredGuiOutcomes, not rawGuiOutcomes; SelectedGuiOutcome needs that list to be
	/// non-empty.
	/// </summary>
	private int SelectedOutcomeIndex { get; set; }

	private GuiHackingOperationOutcome SelectedGuiOutcome
	{
		get
		{
			return this.filteredGuiOutcomes[this.SelectedOutcomeIndex];
		}
	}

	[Header("Selection Ring")] public Transform OutcomeItemPrefab;

	public AgeTransform OutcomesTable;

	public AgeTransform ValidateButton;

	public AgeTransform TimerGauge;

	public AgeTransform AnimatedCircle;

	/// <summary>
	/// Per-item step passed to each item's modifier setup and used to size the circle animation in
	/// BindOutcomes.
	/// </summary>
	public float DelayInterval = 0.1f;

	[Header("Parameters Menu")] public Transform ParameterPrefab;

	public AgeTransform ParametersMenu;

	public AgeTransform ParametersTable;

	/// <summary>
	/// One entry per outcome definition, built in Load and reused across shows; filteredGuiOutcomes
	/// holds the visible subset for the current operation.
	/// </summary>
	private List<GuiHackingOperationOutcome> rawGuiOutcomes = new List<GuiHackingOperationOutcome>();

	private List<GuiHackingOperationOutcome> filteredGuiOutcomes = new List<GuiHackingOperationOutcome>();

	/// <summary>
	/// Filled by BindOutcome in table order, so its indices line up with filteredGuiOutcomes and
	/// SelectedOutcomeIndex.
	/// </summary>
	private List<HackingOperationOutcomeItem> outcomeItems = new List<HackingOperationOutcomeItem>();

	private HackingOperation hackingOperation;

	private StaticString selectedParameter;

	private StaticString tooltipClass;

	private List<StaticString> parametersCache = new List<StaticString>();

	/// <summary>
	/// Whether the parameter menu was last opened; Refresh disables Validate while it is open.
	/// </summary>
	private bool parametersMenuVisibility;

	private UnityEngine.Coroutine timerCoroutine;

	/// <summary>
	/// Buffer that IsValid fills in Refresh and that is then formatted into the Validate tooltip.
	/// </summary>
	private List<FailureInfo> failureInfos = new List<FailureInfo>();

	/// <summary>
	/// Runs the base load first, then wraps each definition; Unload clears the list again.
	/// </summary>
	protected override IEnumerator Load()
	{
		yield return base.Load();
		IDatabase<HackingOperationOutcomeDefinition> outcomesDatabase = Databases.GetDatabase<HackingOperationOutcomeDefinition>(false);
		Game.AssertNotNull(outcomesDatabase);
		this.rawGuiOutcomes.Clear();
		foreach (HackingOperationOutcomeDefinition data in outcomesDatabase)
		{
			GuiHackingOperationOutcome item = new GuiHackingOperationOutcome(data);
			this.rawGuiOutcomes.Add(item);
		}
		yield break;
	}

	protected override void Unload()
	{
		this.rawGuiOutcomes.Clear();
		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		this.NotificationHackingOutcomeSelection = (this.GuiNotification as NotificationHackingOperationOutcomeSelection);
		if (this.NotificationHackingOutcomeSelection == null)
		{
			Gui.LogWarning("Trying to show a HackingOperationOutcomeSelectionNotificationWindow with an invalid GuiNotification.");
			Gui.GuiService.HideWindow(this, false);
			return;
		}
		// A finalized operation can no longer take a choice, so the window closes before anything
		// is bound or subscribed.
		if (this.NotificationHackingOutcomeSelection.HackingOperation == null || this.NotificationHackingOutcomeSelection.HackingOperation.IsFinalized)
		{
			Gui.LogWarning("Trying to show a HackingOperationOutcomeSelectionNotificationWindow with an invalid or finalized Hacking Operation.");
			Gui.GuiService.HideWindow(this, false);
			return;
		}
		this.hackingOperation = this.NotificationHackingOutcomeSelection.HackingOperation;
		// Removed in OnEndHide, where the operation reference is also dropped.
		this.hackingOperation.OnBlockingOperationFinalized += this.HackingOperation_OnTracingOperationFinalized;
		// BindOutcomes may hide the window when nothing is available; showing then stops here,
		// before UpdateParameterMenu, which indexes the filtered list.
		this.BindOutcomes();
		if (this.filteredGuiOutcomes.Count == 0)
		{
			return;
		}
		// Starts with the menu closed and without animation.
		this.UpdateParameterMenu(false, true);
		base.OnBeginShow(instant);
		// Item and label animations are reset here and, on the first show, started by OnEndShow
		// once the window has finished appearing.
		for (int i = 0; i < this.outcomeItems.Count; i++)
		{
			this.outcomeItems[i].AgeTransform.ResetAllModifiers(base.FirstShow, false, true);
			this.outcomeItems[i].LabelGroup.ResetAllModifiers(base.FirstShow, false, true);
		}
		if (this.NotificationHackingOutcomeSelection.IsTimeLimited)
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
		if (base.FirstShow)
		{
			for (int i = 0; i < this.outcomeItems.Count; i++)
			{
				this.outcomeItems[i].AgeTransform.StartAllModifiers(true, false);
				this.outcomeItems[i].LabelGroup.StartAllModifiers(true, false);
			}
		}
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		for (int i = 0; i < this.outcomeItems.Count; i++)
		{
			this.outcomeItems[i].AgeTransform.ResetAllModifiers(false, false, true);
			this.outcomeItems[i].LabelGroup.ResetAllModifiers(false, false, true);
		}
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		// Releases the binding each outcome got in BindOutcomes and detaches from the operation,
		// so a later show can bind to another operation.
		for (int i = 0; i < this.rawGuiOutcomes.Count; i++)
		{
			this.rawGuiOutcomes[i].Unbind();
		}
		if (this.hackingOperation != null)
		{
			this.hackingOperation.OnBlockingOperationFinalized -= this.HackingOperation_OnTracingOperationFinalized;
			this.hackingOperation = null;
		}
	}

	protected override void Refresh()
	{
		this.NotificationHackingOutcomeSelection = (this.GuiNotification as NotificationHackingOperationOutcomeSelection);
		Gui.AssertNotNull(this.NotificationHackingOutcomeSelection);
		base.Refresh();
		// Dismiss replaces Validate once the operation is finalized.
		this.DismissButton.Visible = this.NotificationHackingOutcomeSelection.HackingOperation.IsFinalized;
		this.ValidateButton.Visible = !this.DismissButton.Visible;
		if (this.ValidateButton.Visible)
		{
			// Validate is disabled in this order of priority, each with its own failure tooltip:
			// another action delaying the outcome, a trace delaying it, then an open parameter
			// menu.
			if (this.NotificationHackingOutcomeSelection.HackingOperation.IsOtherActionDelayingOutcome)
			{
				this.ValidateButton.Enable = false;
				this.ValidateButton.AgeTooltip.Content = Gui.FormatFailure("%NotificationValidateDescription", FailureFlags.AnotherHackingOutcomeIsBeingSelected, null, null, null, Gui.Rounding.None);
			}
			else if (this.NotificationHackingOutcomeSelection.HackingOperation.IsTraceDelayingOutcome)
			{
				this.ValidateButton.Enable = false;
				this.ValidateButton.AgeTooltip.Content = Gui.FormatFailure("%NotificationValidateDescription", FailureFlags.TraceOutcomeIsBeingSelectedAgainstThisOperation, null, null, null, Gui.Rounding.None);
			}
			else if (this.parametersMenuVisibility)
			{
				this.ValidateButton.Enable = false;
				this.ValidateButton.AgeTooltip.Content = Gui.FormatFailure("%NotificationValidateDescription", FailureFlags.NoSelection, null, null, null, Gui.Rounding.None);
			}
			else
			{
				// Enabled only when the operation already records an outcome, that outcome passes
				// IsValid, and it is the one toggled in the ring; while the recorded outcome
				// differs from the toggled one, the button stays disabled.
				GuiHackingOperationOutcome selectedOutcome = this.GetSelectedOutcome();
				this.ValidateButton.Enable = (selectedOutcome != null && selectedOutcome.IsValid(null, this.failureInfos) && selectedOutcome.Name == this.SelectedGuiOutcome.Name);
				this.ValidateButton.AgeTooltip.Content = Gui.FormatFailureInfos("%NotificationValidateDescription", this.failureInfos, Gui.Rounding.None);
			}
		}
	}

	/// <summary>
	/// Stops a previous countdown first, so only one coroutine updates the gauge.
	/// </summary>
	private void LaunchTimer()
	{
		if (this.timerCoroutine != null)
		{
			base.StopCoroutine(this.timerCoroutine);
			this.timerCoroutine = null;
		}
		this.timerCoroutine = base.StartCoroutine(this.UpdateTimer_Coroutine());
	}

	/// <summary>
	/// Each frame while shown, a time-left ratio r puts the gauge edges at 50 - 50r and 50 + 50r,
	/// e.g. 0.5 gives 25 to 75. On exit the gauge is hidden and the handle cleared for LaunchTimer.
	/// </summary>
	private IEnumerator UpdateTimer_Coroutine()
	{
		while (this.Shown)
		{
			float timeLeftRatio = this.NotificationHackingOutcomeSelection.GetTimeLeftRatio();
			this.TimerGauge.PercentLeft = 50f - 50f * timeLeftRatio;
			this.TimerGauge.PercentRight = 50f + 50f * timeLeftRatio;
			yield return null;
		}
        this.TimerGauge.Visible = false;
        this.timerCoroutine = null;
	}

	/// <summary>
	/// Binds every raw outcome to the operation and keeps the visible ones; the operation's
	/// recorded outcome becomes the preselected index, counted within the visible list. E.g. A
	/// (hidden), B and C with C recorded gives B and C with index 1; with no match the index stays
	/// 0.
	/// </summary>
	private void BindOutcomes()
	{
		this.SelectedOutcomeIndex = 0;
		this.filteredGuiOutcomes.Clear();
		for (int i = 0; i < this.rawGuiOutcomes.Count; i++)
		{
			GuiHackingOperationOutcome guiHackingOperationOutcome = this.rawGuiOutcomes[i];
			guiHackingOperationOutcome.Bind(this.NotificationHackingOutcomeSelection.HackingOperation);
			bool isValid;
			bool isVisible;
			guiHackingOperationOutcome.CheckOutcomeStatus(out isValid, out isVisible, true);
			if (isVisible)
			{
				if (guiHackingOperationOutcome.Name == this.NotificationHackingOutcomeSelection.HackingOperation.SelectedOutcomeDefinitionName)
				{
					this.SelectedOutcomeIndex = this.filteredGuiOutcomes.Count;
				}
				this.filteredGuiOutcomes.Add(guiHackingOperationOutcome);
			}
		}
		if (this.filteredGuiOutcomes.Count == 0)
		{
			Gui.LogError("Trying to show '{0}' but there is no Outcome available...", new object[]
			{
				base.GetType()
			});
			Gui.GuiService.HideWindow(this, false);
			return;
		}
		// BindOutcome appends to outcomeItems, so the list is cleared before the table is
		// refreshed.
		this.outcomeItems.Clear();
		this.OutcomesTable.ReserveChildren(this.filteredGuiOutcomes.Count, this.OutcomeItemPrefab, "HackingOperationOutcomeItem");
		this.OutcomesTable.RefreshChildrenIList<GuiHackingOperationOutcome>(this.filteredGuiOutcomes, new AgeTransform.RefreshTableItem<GuiHackingOperationOutcome>(this.BindOutcome));
		this.OutcomesTable.ArrangeChildren(false);
		this.outcomeItems[this.SelectedOutcomeIndex].Toggle.State = true;
		AgeModifierItem ageModifierItem;
		// The circle's arc lasts as long as the staggered items: 5 outcomes at the default 0.1
		// give a duration of 0.5.
		if (this.AnimatedCircle.AgeFirstModifierSet.TryGetModifierItem("AgePrimitiveArc", "MaxAngle", out ageModifierItem))
		{
			ageModifierItem.Duration = (float)this.filteredGuiOutcomes.Count * this.DelayInterval;
		}
	}

	/// <summary>
	/// Table callback that binds one item and registers it in outcomeItems; a row without a
	/// HackingOperationOutcomeItem is not added.
	/// </summary>
	private void BindOutcome(AgeTransform tableItem, GuiHackingOperationOutcome guiOutcome, int index)
	{
		HackingOperationOutcomeItem component = tableItem.GetComponent<HackingOperationOutcomeItem>();
		if (component != null)
		{
			component.Bind(guiOutcome, index, this.filteredGuiOutcomes.Count, base.gameObject);
			component.SetupModifier(tableItem.AgeFirstModifierSet, index, 0.1f, this.DelayInterval);
			component.SetupModifier(component.LabelGroup.AgeFirstModifierSet, index, 0.4f, this.DelayInterval);
			this.outcomeItems.Add(component);
		}
	}

	/// <summary>
	/// A request to open the menu is overridden when the selected outcome has no parameters or no
	/// parameter selected yet. While open, selectedParameter is null so no row is marked; when
	/// closed, the outcome's current parameter is marked.
	/// </summary>
	private void UpdateParameterMenu(bool show, bool instant)
	{
		this.parametersCache.Clear();
		this.SelectedGuiOutcome.FillAvailableParameters(this.parametersCache, out this.tooltipClass);
		if (this.parametersCache.Count == 0)
		{
			show = false;
		}
		else if (StaticString.IsNullOrEmpty(this.SelectedGuiOutcome.SelectedParameter))
		{
			show = false;
		}
		this.selectedParameter = ((!show) ? this.SelectedGuiOutcome.SelectedParameter : null);
		this.ParametersTable.ReserveChildren(this.parametersCache.Count, this.ParameterPrefab, "Item");
		this.ParametersTable.RefreshChildrenIList<StaticString>(this.parametersCache, new AgeTransform.RefreshTableItem<StaticString>(this.RefreshParameterItem));
		this.ParametersTable.ArrangeChildren(false);
		// An instant update snaps the menu and all items to the target state; otherwise animations
		// play only when visibility actually changes, so repeated calls with the same state do not
		// restart them.
		if (instant)
		{
			this.ParametersMenu.ResetAllModifiers(!show, false, true);
		}
		else if (show != this.parametersMenuVisibility)
		{
			this.ParametersMenu.StartAllModifiers(show, false);
		}
		if (instant || show != this.parametersMenuVisibility)
		{
			for (int i = 0; i < this.outcomeItems.Count; i++)
			{
				this.outcomeItems[i].Refresh(!show, instant);
			}
		}
		this.parametersMenuVisibility = show;
	}

	/// <summary>
	/// Marks the row whose parameter equals selectedParameter, which is null while the menu is
	/// open.
	/// </summary>
	private void RefreshParameterItem(AgeTransform tableItem, StaticString parameter, int index)
	{
		HackingOperationOutcomeParameterItem component = tableItem.GetComponent<HackingOperationOutcomeParameterItem>();
		if (component != null)
		{
			component.Refresh(this.SelectedGuiOutcome, parameter, this.tooltipClass, parameter == this.selectedParameter);
		}
	}

	/// <summary>
	/// Searches rawGuiOutcomes, so a recorded outcome is found even when it is filtered out of the
	/// ring; returns null when nothing is recorded or no name matches.
	/// </summary>
	private GuiHackingOperationOutcome GetSelectedOutcome()
	{
		StaticString selectedOutcomeDefinitionName = this.NotificationHackingOutcomeSelection.HackingOperation.SelectedOutcomeDefinitionName;
		if (StaticString.IsNullOrEmpty(selectedOutcomeDefinitionName))
		{
			return null;
		}
		for (int i = 0; i < this.rawGuiOutcomes.Count; i++)
		{
			GuiHackingOperationOutcome guiHackingOperationOutcome = this.rawGuiOutcomes[i];
			if (guiHackingOperationOutcome.Name == selectedOutcomeDefinitionName)
			{
				return guiHackingOperationOutcome;
			}
		}
		return null;
	}

	/// <summary>
	/// Rechecks the delaying conditions and validity at click time, then posts the order with its
	/// last argument true, the only such order in this window.
	/// </summary>
	private void OnValidateCb(GameObject obj)
	{
		if (this.NotificationHackingOutcomeSelection.HackingOperation.IsOtherActionDelayingOutcome || this.NotificationHackingOutcomeSelection.HackingOperation.IsTraceDelayingOutcome)
		{
			return;
		}
		Gui.Assert(!StaticString.IsNullOrEmpty(this.NotificationHackingOutcomeSelection.HackingOperation.SelectedOutcomeDefinitionName));
		GuiHackingOperationOutcome selectedOutcome = this.GetSelectedOutcome();
		Gui.AssertNotNull(selectedOutcome);
		if (!selectedOutcome.IsValid(null, null))
		{
			return;
		}
		OrderSelectHackingOperationOutcome order = new OrderSelectHackingOperationOutcome(this.NotificationHackingOutcomeSelection.HackingOperation.GUID, selectedOutcome.Name, selectedOutcome.SelectedParameter, true);
		Gui.GetActivePlayerController().PostOrder(order, new EventHandler<TicketRaisedEventArgs>(this.OnOrderProcessed));
	}

	/// <summary>
	/// On a different index the previous toggle is cleared, and a selection order is posted only if
	/// the new outcome is valid; selecting the same index posts nothing. Both cases ask to open the
	/// parameter menu.
	/// </summary>
	private void OnToggleOutcome(int index)
	{
		if (index != this.SelectedOutcomeIndex)
		{
			this.outcomeItems[this.SelectedOutcomeIndex].Toggle.State = false;
			this.SelectedOutcomeIndex = index;
			if (this.SelectedGuiOutcome.IsValid(null, null))
			{
				OrderSelectHackingOperationOutcome order = new OrderSelectHackingOperationOutcome(this.NotificationHackingOutcomeSelection.HackingOperation.GUID, this.SelectedGuiOutcome.Name, this.SelectedGuiOutcome.SelectedParameter, false);
				Gui.GetActivePlayerController().PostOrder(order, new EventHandler<TicketRaisedEventArgs>(this.OnOrderProcessed));
			}
			this.Dirty = true;
		}
		this.UpdateParameterMenu(true, false);
	}

	/// <summary>
	/// Stores the parameter on the selected outcome, closes the menu, then posts the outcome with
	/// that parameter.
	/// </summary>
	private void OnParameterClickCb(StaticString parameter)
	{
		this.SelectedGuiOutcome.SelectedParameter = parameter;
		this.UpdateParameterMenu(false, false);
		OrderSelectHackingOperationOutcome order = new OrderSelectHackingOperationOutcome(this.SelectedGuiOutcome.HackingOperation.GUID, this.SelectedGuiOutcome.Name, this.SelectedGuiOutcome.SelectedParameter, false);
		Gui.GetActivePlayerController().PostOrder(order, new EventHandler<TicketRaisedEventArgs>(this.OnOrderProcessed));
		this.Dirty = true;
	}

	/// <summary>
	/// Only marks the window dirty; Refresh reads the updated operation state.
	/// </summary>
	private void OnOrderProcessed(object sender, TicketRaisedEventArgs e)
	{
		this.Dirty = true;
	}

	/// <summary>
	/// Handler for OnBlockingOperationFinalized; Refresh then shows Dismiss if the operation is
	/// finalized.
	/// </summary>
	private void HackingOperation_OnTracingOperationFinalized(object sender, EventArgs e)
	{
		this.Dirty = true;
	}
}
