/*
 * Fills one category panel of the new-game screen. Bind sets the title and banner and binds the
 * category's own entries through NewGameSettingItem.BindEntries. It then reserves one row for each
 * advanced settings group, and RefreshAdvancedSettingsGroup binds that group's entries with the
 * same setting-item prefab.
 */
using Cyrotor.Gui;
using UnityEngine;

/// <summary>
/// A category of the new-game screen: its title and banner, the items of its setting entries, and
/// its advanced settings groups, each holding the items of its own entries.
/// </summary>
public class NewGameCategoryItem : GuiBehaviour
{
	public AgePrimitiveLabel Title;

	public AgePrimitiveImage Banner;

	public AgeTransform SettingsTable;

	public Transform NewGameSettingItemPrefab;

	public AgeTransform AdvancedSettingsGroupsTable;

	public Transform AdvancedSettingsGroupItemPrefab;

	private ISettingObserver observer;

	private bool inGame;

	public void Bind(NewGameScreenGuiElement.Category category, ISettingObserver observer, bool inGame)
	{
		// Stored before the group rows are refreshed, because the per-group callback reads these
		// fields to pass them on.
		this.observer = observer;
		this.inGame = inGame;
		// The key is built from the category name; a category named "Galaxy" looks up
		// "%NewGameCategoryGalaxyTitle".
		this.Title.Text = Gui.Localize("%NewGameCategory" + category.Name + "Title");
		this.Banner.AgeTransform.Visible = category.WithBanner;
		NewGameSettingItem.BindEntries(this.SettingsTable, this.NewGameSettingItemPrefab, category.Entries, observer, inGame);
		// A category without advanced groups gets an empty array, so the table reserves zero rows.
		NewGameScreenGuiElement.Category.AdvancedSettingsGroup[] groups = category.AdvancedSettingsGroups ?? new NewGameScreenGuiElement.Category.AdvancedSettingsGroup[0];
		this.AdvancedSettingsGroupsTable.ReserveChildren(groups.Length, this.AdvancedSettingsGroupItemPrefab, "AdvancedSettingsGroup");
		this.AdvancedSettingsGroupsTable.RefreshChildrenArray(groups, this.RefreshAdvancedSettingsGroup);
	}

	private void RefreshAdvancedSettingsGroup(AgeTransform tableItem, NewGameScreenGuiElement.Category.AdvancedSettingsGroup group, int index)
	{
		AdvancedSettingsGroupItem groupItem = tableItem.GetComponent<AdvancedSettingsGroupItem>();
		groupItem.Title.Text = Gui.Localize("%NewGameAdvancedSettingsGroup" + group.Name + "Title");
		NewGameSettingItem.BindEntries(groupItem.SettingsTable, this.NewGameSettingItemPrefab, group.Entries, this.observer, this.inGame);
	}
}
