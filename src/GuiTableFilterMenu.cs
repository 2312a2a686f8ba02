/*
 * Popup that lets the player switch off filter values for each table column. Initialize copies
 * each filtered column's filter list into filterStates, so every filter starts on. Bind shows one
 * toggle per filter for a single column. Toggling writes either the filter name or an empty string
 * into that column's array at the item's index, then sends OnFilterChanged to the client.
 * CheckFilter rejects a value only when its column has filter states and the value is missing from
 * them. Release clears all states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiTableFilterMenu : GuiPanel
{
    #region Fields

    public Transform FilterItemPrefab;
    public AgePrimitiveLabel TitleLabel;
    public AgeTransform FilterItemTable;

    // Whether the menu is centered on the column header automatically
    public bool AutoPositioning = true;

    private GameObject client;
    private TableGuiElement.ColumnInfo columnInfo;

    /// <summary>
    /// Maps a column name to an array parallel to that column's Filters, where an empty string
    /// marks a filter that is switched off.
    /// </summary>
    private Dictionary<string, string[]> filterStates = new Dictionary<string, string[]>();

    #endregion

    #region Public methods

    public void Initialize(TableGuiElement tableGuiElement)
    {
        this.filterStates.Clear();
        for (int i = 0; i < tableGuiElement.Columns.Length; i++)
        {
            TableGuiElement.ColumnInfo columnInfo = tableGuiElement.Columns[i];
            if (columnInfo.Filters != null && columnInfo.Filters.Length > 0)
            {
                string[] values = new string[columnInfo.Filters.Length];
                columnInfo.Filters.CopyTo(values, 0);
                // Dictionary.Add throws if two filtered columns share a name.
                this.filterStates.Add(columnInfo.Name, values);
            }
        }
    }

    public void Release()
    {
        this.filterStates.Clear();
    }

    public void Bind(GameObject client, TableGuiElement tableGuiElement, TableGuiElement.ColumnInfo columnInfo, AgeTransform tableHeader)
    {
        // Columns skipped by Initialize have no entry, so the menu does not open for them.
        if (!this.filterStates.ContainsKey(columnInfo.Name))
        {
            Gui.LogError("Trying to show filter menu for a column with no filters.");
            return;
        }

        this.client = client;
        this.columnInfo = columnInfo;

        this.TitleLabel.Text = Gui.Localize("%GuiTableFilterMenuTitle", Gui.Localize(('%' + (string)tableGuiElement.Name + columnInfo.Name + "Title")));

        string[] filters = columnInfo.Filters;
        FilterItemTable.ReserveChildren(filters.Length, this.FilterItemPrefab, "FilterItem_" + columnInfo.Name);
        FilterItemTable.RefreshChildrenArray<string>(filters, RefreshFilterItem);
        FilterItemTable.ArrangeChildren(false);

        // FilterMenuWidth overrides the column width only when it is positive; either one is
        // scaled by the current upscale factor.
        base.AgeTransform.Width = (this.columnInfo.FilterMenuWidth > 0 ? this.columnInfo.FilterMenuWidth : this.columnInfo.Width) * AgeUtils.CurrentUpscaleFactor();
        // The menu ends at the bottom margin of the item table.
        base.AgeTransform.Height = this.FilterItemTable.Y + this.FilterItemTable.Height + this.FilterItemTable.PixelMarginBottom;
        if (AutoPositioning)
        {
            base.AgeTransform.CenterX = tableHeader.CenterX;
        }
        base.Show();
    }

    public void Unbind(bool instant)
    {
        this.columnInfo = null;
        this.client = null;

        base.Hide();
    }

    public bool CheckFilter(string columnName, string filterName)
    {
        Gui.AssertNotNull(columnName);
        Gui.AssertNotNull(filterName);
        // With filters {"Small","Large"} and "Large" toggled off, the array is {"Small",""}, so
        // "Large" fails and "Small" passes; columns without filters pass every value.
        if (this.filterStates.ContainsKey(columnName) &&
            !this.filterStates[columnName].Contains(filterName))
        {
            return false;
        }

        return true;
    }
    #endregion

    #region Refresh methods

    private void RefreshFilterItem(AgeTransform tableItem, string filterName, int index)
    {
        GuiTableFilterItem tableFilterItem = tableItem.GetComponent<GuiTableFilterItem>();
        if (tableFilterItem != null)
        {
            // The toggle starts on when the stored entry is non-empty.
            tableFilterItem.Refresh(this.gameObject, filterName, !string.IsNullOrEmpty(this.filterStates[this.columnInfo.Name][index]), index);
        }
    }

    #endregion

    #region Callbacks

    private void OnToggleFilterItemCb(GameObject obj)
    {
        if (obj != null)
        {
            GuiTableFilterItem filterItem = obj.GetComponent<GuiTableFilterItem>();
            if (filterItem != null)
            {
                // Uses the columnInfo stored by Bind, so this callback works only between Bind and
                // Unbind.
                this.filterStates[this.columnInfo.Name][filterItem.Index] = (filterItem.Toggle.State ? filterItem.FilterName : string.Empty);
                this.client.SendMessage("OnFilterChanged");
            }
        }
    }
    #endregion
}
