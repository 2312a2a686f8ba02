/*
 * Lets the player switch downloadable content on or off, one content type per tab. Choices are
 * staged in a name-keyed dictionary and are only written back when Apply is pressed. On show, the
 * saved tab is selected, the list is filtered to that type, and every content's current Activated
 * flag is copied into the staging dictionary. Toggling an item updates the staged value, sets
 * HasChanged and marks the window Dirty, so Refresh rebuilds the rows and enables Apply. OnApplyCb
 * writes each staged flag to the content's Accessibility and to the registry, then hides the
 * window.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor.Unity.Input;

public class DLCModalWindow : GuiModalWindow
{
	public GuiRadioGroup TabsToggleGroup;

	public AgeControlToggle ExpansionTabToggle;

	public AgeControlToggle AddonTabToggle;

	public AgeControlToggle UpdateTabToggle;

	public Transform DLCItemPrefab;

	public AgeControlScrollView DLCItemsScrollView;

	public AgeTransform DLCItemsTable;

	public AgeTransform NoItemsLabel;

	public AgeControlButton ApplyButton;

	private DownloadableContentType CurrentTabType
	{
		get;
		set;
	}

	/// <summary>
	/// Rebuilt by FilterGuiDLCs and used as the row source for the table in Refresh.
	/// </summary>
	private List<GuiDLC> filteredGuiDLCs = new List<GuiDLC>();

	private bool HasChanged
	{
		get;
		set;
	}

	/// <summary>
	/// Staged activation per content name. OnBeginShow fills it for every GuiDLC, so
	/// RefreshDLCItem's indexer lookup finds each filtered entry.
	/// </summary>
	private Dictionary<StaticString, bool> downloadableContentActivationStates = new Dictionary<StaticString, bool>();

	public override bool HandleInput(StaticString inputAction)
	{
		// Right-click and Exit are always consumed here, whether the window closes at once or a
		// confirmation is shown first.
		if (inputAction == InputAction.RightClick || inputAction == InputAction.Exit)
		{
			if (HasChanged)
			{
				// OnConfirmCancel hides only on Ok. Otherwise the window stays open with its
				// staged changes intact.
				Gui.GuiService.ShowMessage(Gui.Localize("%DLCModalWindowExitConfirmation"), MessageBoxType.IMPORTANT, new MessageBoxResultEventArgs.EventHandler(this.OnConfirmCancel), "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle", null);
			}
			else
			{
				((IGuiService)Gui.GuiService).HideWindow(this, false);
			}
			return true;
		}
		return false;
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		this.TabsToggleGroup.Load();
		// CurrentTabType is set only here, so a later show reopens on whichever tab was last
		// selected.
		this.CurrentTabType = DownloadableContentType.Exclusive;
	}

	protected override void Unload()
	{
		this.TabsToggleGroup.Unload();
		base.Unload();
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		// The radio group's indices must match the enum values, because OnSwitchTypeCb casts the
		// selection back to DownloadableContentType.
		this.TabsToggleGroup.CurrentSelection = (int)this.CurrentTabType;
		this.FilterGuiDLCs();
		// Staged states are rebuilt from the real Accessibility on every show, which discards
		// toggles that were never applied.
		foreach (GuiDLC current in Gui.GuiWrapperProviderService.GuiDLCs)
		{
			this.downloadableContentActivationStates[current.Name] = ((current.DownloadableContent.Accessibility & DownloadableContentAccessibility.Activated) == DownloadableContentAccessibility.Activated);
		}
		// Filtering and the state snapshot must both run before RefreshNow, since RefreshDLCItem
		// indexes the dictionary for each filtered item.
		this.RefreshNow();
		this.DLCItemsScrollView.ResetDown();
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		((IGuiService)Gui.GuiService).GetWindow<MainMenuScreen>(true).GameVersionInfoItem.Refresh();
	}

	protected override void OnEndHide()
	{
		base.OnEndHide();
		// Clearing HasChanged here covers both exit paths, apply and confirmed cancel, so the next
		// show starts with Apply disabled.
		this.HasChanged = false;
	}

	protected override void Refresh()
	{
		if (this.filteredGuiDLCs.Count > 0)
		{
			this.DLCItemsScrollView.AgeTransform.Visible = true;
			this.NoItemsLabel.Visible = false;
			// Ensures the table has one prefab instance per filtered item. RefreshChildrenIList
			// then calls RefreshDLCItem for each item with its index.
			this.DLCItemsTable.ReserveChildren(this.filteredGuiDLCs.Count, this.DLCItemPrefab, "DLCItem");
			this.DLCItemsTable.RefreshChildrenIList<GuiDLC>(this.filteredGuiDLCs, new AgeTransform.RefreshTableItem<GuiDLC>(this.RefreshDLCItem));
			this.DLCItemsTable.ArrangeChildren(false);
			this.DLCItemsScrollView.OnPositionRecomputed();
		}
		else
		{
			// With no content of this type, the scroll view is hidden and NoItemsLabel is shown
			// instead.
			this.DLCItemsScrollView.AgeTransform.Visible = false;
			this.NoItemsLabel.Visible = true;
		}
		this.RefreshButtons();
	}

	private void RefreshDLCItem(AgeTransform tableItem, GuiDLC guiDLC, int index)
	{
		DLCItem component = tableItem.GetComponent<DLCItem>();
		if (component != null)
		{
			// Each row shows the staged state, not the content's current Accessibility.
			component.Refresh(base.gameObject, guiDLC, this.downloadableContentActivationStates[guiDLC.Name]);
		}
	}

	private void RefreshButtons()
	{
		this.ApplyButton.Enable = this.HasChanged;
		if (this.HasChanged)
		{
			this.ApplyButton.AgeTransform.AgeTooltip.Content = Gui.Localize("%OptionApplyDescription");
			return;
		}
		// When nothing has changed, the disabled Apply button's tooltip explains why through the
		// NoChangesDLC failure flag.
		this.ApplyButton.AgeTransform.AgeTooltip.Content = Gui.FormatFailure("%OptionApplyDescription", FailureFlags.NoChangesDLC, null, null, null, Gui.Rounding.None);
	}

	private void FilterGuiDLCs()
	{
		this.filteredGuiDLCs.Clear();
		foreach (GuiDLC current in Gui.GuiWrapperProviderService.GuiDLCs)
		{
			// Entries with a null GuiElement are left out even when their type matches.
			if (current.Type == this.CurrentTabType && current.GuiElement != null)
			{
				this.filteredGuiDLCs.Add(current);
			}
		}
	}

	private void OnToggleDLCItem(DLCItem item)
	{
		this.downloadableContentActivationStates[item.GuiDLC.Name] = item.ActivateToggle.State;
		this.HasChanged = true;
		// Setting Dirty schedules a Refresh, which redraws the rows and enables Apply through
		// RefreshButtons.
		this.Dirty = true;
	}

	private void OnSwitchTypeCb(int selection)
	{
		// Reads the group's CurrentSelection and does not use the callback argument.
		this.CurrentTabType = (DownloadableContentType)this.TabsToggleGroup.CurrentSelection;
		this.FilterGuiDLCs();
		this.RefreshNow();
		this.DLCItemsScrollView.ResetDown();
	}

	private void OnApplyCb(GameObject obj)
	{
		IDownloadableContentService service = Services.GetService<IDownloadableContentService>();
		// If the service is missing, nothing is applied but the window still hides.
		if (service != null)
		{
			foreach (DownloadableContent current in service)
			{
				bool flag = default(bool);
				// Only content with a staged entry is changed or written to the registry.
				if (this.downloadableContentActivationStates.TryGetValue(current.Name, out flag))
				{
					if (flag)
					{
						// Only the Activated bit is set or cleared. For example, unchecking
						// content whose Accessibility has Activated plus another flag leaves that
						// other flag set.
						current.Accessibility |= DownloadableContentAccessibility.Activated;
					}
					else
					{
						DownloadableContentAccessibility accessibility = current.Accessibility;
						current.Accessibility = (accessibility & ~DownloadableContentAccessibility.Activated);
					}
					// The registry key is built from the content's Number. Number 3, for example,
					// gives ".../DownloadableContent3/Activated".
					string path = string.Format("Preferences/DownloadableContents/DownloadableContent{0}/Activated", current.Number);
					Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(path, flag);
				}
			}
		}
		((IGuiService)Gui.GuiService).HideWindow(this, false);
	}

	private void OnConfirmCancel(object sender, MessageBoxResultEventArgs e)
	{
		// Any result other than Ok leaves the window open.
		if (e.Result == MessageBoxResult.Ok)
		{
			((IGuiService)Gui.GuiService).HideWindow(this, false);
		}
	}
}
