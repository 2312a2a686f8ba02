/*
 * Column header that shows the localized title and description, the sort-direction icons and a
 * filter toggle for one column. Refresh stores the column and its owning table. A click asks the
 * table to sort by this column, and the filter toggle asks the table to show or hide that column's
 * filter menu.
 */
using UnityEngine;

public class GuiTableHeader : GuiBehaviour
{
    #region Fields

    public AgePrimitiveLabel Label;
    public AgeTooltip Tooltip;
    public AgeTransform SortStatus;
    public AgePrimitiveImage SortAscendingIcon;
    public AgePrimitiveImage SortDescendingIcon;
    public AgeControlToggle FilterToggle;

    private GuiTable guiTable;
    private TableGuiElement.ColumnInfo columnInfo;
    #endregion

    #region Properties

    public string PropertyName { get; private set; }
    #endregion

    #region Refresh methods

    public virtual void Refresh(TableGuiElement.ColumnInfo columnInfo, TableGuiElement tableGuiElement, GuiTable guiTable, int order)
    {
        // Floored so the upscaled header width is a whole number.
        this.AgeTransform.Width = Mathf.Floor(columnInfo.Width * AgeUtils.CurrentUpscaleFactor());

        this.PropertyName = columnInfo.Name;
        this.columnInfo = columnInfo;
        this.guiTable = guiTable;

        string labelTitle = Gui.Localize("%" + tableGuiElement.Name + columnInfo.Name + "Title");
        string labelDescription = Gui.Localize("%" + tableGuiElement.Name + columnInfo.Name + "Description");
        // When the inspected filter provider allows honor, happiness wording is replaced in both
        // texts.
        if (Gui.InspectedPropertyFilterProvider != null && Gui.InspectedPropertyFilterProvider.CanUseHonor)
        {
            labelTitle = Gui.ReplaceHappinessByObedience(labelTitle);
            labelDescription = Gui.ReplaceHappinessByObedience(labelDescription);
        }

        this.Label.Text = labelTitle;
        this.Tooltip.Content = labelDescription;

        // Columns with sorting disabled cannot be clicked and never show the sort status.
        this.AgeTransform.Enable = !this.columnInfo.DisableSorting;
        if (this.PropertyName != this.guiTable.CurrentSortPropertyName || this.columnInfo.DisableSorting)
        {
            this.SortStatus.Alpha = 0f;
        }
        else
        {
            this.SortStatus.Alpha = 1f;
            // Order 1 shows the descending icon and -1 the ascending one; any other value hides
            // both.
            this.SortDescendingIcon.AgeTransform.Alpha = (order == 1 ? 1f : 0f);
            this.SortAscendingIcon.AgeTransform.Alpha = (order == -1 ? 1f : 0f);
        }

        if (this.FilterToggle != null)
        {
            this.FilterToggle.Visible = (columnInfo.Filters != null && columnInfo.Filters.Length > 0);
        }
    }
    #endregion

    #region Callbacks

    private void OnClickCb(GameObject obj = null)
    {
        if (this.guiTable != null)
        {
            this.guiTable.SetSort(this.PropertyName);
            Gui.PlaySound(3747960307u);
        }
    }

    private void OnToggleFilterCb(GameObject obj = null)
    {
        if (this.guiTable != null)
        {
            this.guiTable.ToggleFilter(this.columnInfo, this.FilterToggle.State);
        }
    }
    #endregion
}
