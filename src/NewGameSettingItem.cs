/*
 * Setting rows for the new-game screen. BindEntries makes one row per entry and calls Bind on each
 * row. Bind stores the setting and the observer, works out the in-game hidden and read-only flags,
 * shows only the control that matches the entry's type, and points all three controls' callbacks
 * at this object by method name. RefreshContent reads the current value from the game setting
 * manager and pushes it into all three controls, hidden ones included. A user change passes
 * through a callback into Modify, which either forwards it to the observer or calls RefreshContent
 * to put the stored value back.
 */
using System;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// An entry of the new-game screen: the control of the entry's type for its game setting, showing
/// the setting's value, visible and enabled as the setting manager says; the user's change goes to
/// the observer, which may refuse it.
/// </summary>
public class NewGameSettingItem : GuiBehaviour
{
	public AgePrimitiveLabel Title;

	public AgeControlToggle Checkbox;

	public AgeControlDropList Droplist;

	public AgeControlTextField Textfield;

	private bool hiddenInGame;

	private bool readOnlyInGame;

	public GameSettingDefinition Setting { get; private set; }

	public ISettingObserver Observer { get; private set; }

	/// <summary>
	/// Makes an item a table's entry, each bound to the setting of the entry's name.
	/// </summary>
	public static void BindEntries(AgeTransform table, Transform prefab, NewGameScreenGuiElement.Category.NewGameEntry[] entries, ISettingObserver observer, bool inGame)
	{
		IDatabase<GameSettingDefinition> settings = Databases.GetDatabase<GameSettingDefinition>(false);
		// A null entry list is treated as an empty array, so Length and the refresh below always
		// have an array to work on.
		entries = entries ?? new NewGameScreenGuiElement.Category.NewGameEntry[0];
		table.ReserveChildren(entries.Length, prefab, "Setting");
		// Each row's setting is looked up by the entry's name, and each table item is expected to
		// carry a NewGameSettingItem component.
		table.RefreshChildrenArray(entries, (tableItem, entry, index) => tableItem.GetComponent<NewGameSettingItem>().Bind(entry, settings.GetValue(entry.Name), observer, inGame));
	}

	public void Bind(NewGameScreenGuiElement.Category.NewGameEntry entry, GameSettingDefinition setting, ISettingObserver observer, bool inGame)
	{
		this.Setting = setting;
		this.Observer = observer;
		// Outside the game both flags are false. In game, only Invisible entries are hidden, while
		// every entry that is not Editable is read-only, so Invisible entries are also read-only.
		this.hiddenInGame = inGame && entry.VisibleInGame == NewGameScreenGuiElement.Category.NewGameEntry.InGameVisibility.Invisible;
		this.readOnlyInGame = inGame && entry.VisibleInGame != NewGameScreenGuiElement.Category.NewGameEntry.InGameVisibility.Editable;
		// The key is built from the setting name; for example, a setting named Speed gives
		// "%GameSettingSpeedTitle".
		this.Title.Text = Gui.Localize("%GameSetting" + setting.Name + "Title");
		this.Checkbox.Visible = entry.Type == Gui.ControlType.Checkbox;
		this.Checkbox.OnSwitchObject = this.gameObject;
		// The handler is passed as a string name, so renaming OnSwitchCb (and likewise OnSelectCb
		// and OnValidateCb) must be matched here.
		this.Checkbox.OnSwitchMethod = "OnSwitchCb";
		this.Droplist.Visible = entry.Type == Gui.ControlType.Droplist;
		// The list labels follow the order of ItemDefinitions, which lets OnSelectCb map the
		// selected index straight back to a definition.
		this.Droplist.ItemTable = Array.ConvertAll(setting.ItemDefinitions ?? new GameSettingDefinition.ItemDefinition[0], item => Gui.Localize("%GameSetting" + setting.Name + item.Name + "Title"));
		this.Droplist.OnSelectObject = this.gameObject;
		this.Droplist.OnSelectMethod = "OnSelectCb";
		this.Textfield.Visible = entry.Type == Gui.ControlType.Textfield;
		this.Textfield.OnValidateObject = this.gameObject;
		this.Textfield.OnValidateMethod = "OnValidateCb";
		this.RefreshContent();
	}

	public void RefreshContent()
	{
		GameSettingManager gameSettingManager = (GameSettingManager)Services.GetService<IGameSettingService>();
		string value = gameSettingManager.GetSettingValue(this.Setting, false);
		// The box is checked only when the value equals "True" in any case, so "true" checks it
		// and any other value, null included, leaves it unchecked.
		this.Checkbox.State = string.Equals(value, bool.TrueString, StringComparison.OrdinalIgnoreCase);
		// Gives -1 when no item name equals the value or the setting has no item definitions.
		this.Droplist.SelectedItem = Array.FindIndex(this.Setting.ItemDefinitions ?? new GameSettingDefinition.ItemDefinition[0], item => item.Name == value);
		this.Textfield.ReplaceInputText(value);
		// Either the entry's in-game flag or the manager can hide the row, and likewise either can
		// disable it in the line after.
		this.AgeTransform.Visible = !this.hiddenInGame && gameSettingManager.IsSettingVisible(this.Setting);
		this.AgeTransform.Enable = !this.readOnlyInGame && gameSettingManager.IsSettingEnabled(this.Setting);
	}

	private void OnSwitchCb(GameObject control)
	{
		// bool.ToString gives "True" or "False", so a checkbox setting's items are looked up by
		// those names; if no item is returned, Modify restores the shown value.
		this.Modify(this.Setting.GetItemDefinitionByName(this.Checkbox.State.ToString()), null);
	}

	private void OnSelectCb(GameObject control)
	{
		// The index is valid for ItemDefinitions because the drop list was filled in that same
		// order.
		this.Modify(this.Setting.ItemDefinitions[this.Droplist.SelectedItem], null);
	}

	private void OnValidateCb(GameObject control)
	{
		// Passing no item sends the text down the editable-setting path in Modify.
		this.Modify(null, this.Textfield.Label.Text);
	}

	private void Modify(GameSettingDefinition.ItemDefinition selectedItem, string editedValue)
	{
		// If the observer refuses, or there is nothing to apply, the control is reset from the
		// manager; for example, a refused checkbox tick is unticked again.
		if (!this.Observer.CanModifyGameSettings(this.Setting) || (selectedItem == null && editedValue == null))
		{
			this.RefreshContent();
		}
		else if (selectedItem != null)
		{
			// A chosen item takes priority; none of the callbacks passes both arguments.
			this.Observer.OnSettingModified(this.Setting, selectedItem);
		}
		else
		{
			this.Observer.OnEditableSettingModified(this.Setting, editedValue);
		}
	}
}
