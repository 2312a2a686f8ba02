/*
 * One row of a data table. It binds a data object to one cell per column, forwards refresh, show,
 * hide and unbind to its cells, and compares itself with another row for sorting. Bind reuses the
 * existing cells when their count and ColumnInfo references still match the table's columns;
 * otherwise it destroys them and creates each column's prefab from Resources. Auto-resizing cells
 * can set the row height. Selection and double click reach the selection client through
 * SendMessage, and ClickedCell holds the last clicked cell until the next selection.
 */
#define ENABLE_DIAGNOSTICS

using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiTableLine : GuiBehaviour
{
    #region Fields

    public AgeTransform CellsTable;
    public AgeControlToggle SelectionToggle;
    public AgeControlButton DoubleClickButton;
    public AgeTooltip Tooltip;

    /// <summary>
    /// Set by Bind and read by BindCell, which runs inside RefreshChildrenArray.
    /// </summary>
    private bool autoResizeHeight;
    private bool interactiveCells;
    /// <summary>
    /// The tallest auto-resizing cell seen during the current Bind.
    /// </summary>
    private float maxHeight;
    #endregion

    #region Public properties

    public object Data { get; private set; }
    public GameObject SelectionClient { get; private set; }
    public GameObject MotherClient { get; private set; }
    public TableGuiElement TableGuiElement { get; private set; }
    public string HighlightableElementName { get; set; }
    public GuiTableCell ClickedCell { get; set; }
    #endregion

    #region Public methods

    /// <summary>
    /// The fields and orders lists are parallel. The first field whose cells compare unequal
    /// decides the result, and 0 is returned when all match or either row has no data.
    /// </summary>
    public int CompareTo(GuiTableLine other, List<string> fields, List<int> orders)
    {
        if (this.Data != null && other.Data != null)
        {
            for (int i = 0; i < fields.Count; i++)
            {
                // Each field is matched to a column by name, and the cell at that index in both
                // rows supplies the comparable; names with no matching column are skipped.
                int columnIndex = Array.FindIndex(
                    this.TableGuiElement.Columns,
                    element => (element.Name == fields[i]));

                if (columnIndex >= 0 && this.CellsTable.Children.Count > columnIndex && other.CellsTable.Children.Count > columnIndex)
                {
                    GuiTableCell thisTableCell = this.CellsTable.Children[columnIndex].GetComponent<GuiTableCell>();
                    IComparable thisField = thisTableCell.Comparable;

                    GuiTableCell otherTableCell = other.CellsTable.Children[columnIndex].GetComponent<GuiTableCell>();
                    IComparable otherField = otherTableCell.Comparable;

                    // A null comparable sorts first: null against a value gives -1, and a value
                    // against null gives 1.
                    if (thisField == null && otherField == null)
                    {
                        Diagnostics.LogWarning("[GUI] SortedLine: thisField == null && otherField == null");
                        return 0;
                    }
                    else if (thisField == null)
                    {
                        Diagnostics.LogWarning("[GUI] SortedLine: thisField == null");
                        return -1;
                    }
                    else if (otherField == null)
                    {
                        Diagnostics.LogWarning("[GUI] SortedLine: otherField == null");
                        return 1;
                    }
                    else
                    {
                        // Once both comparables are present, a hidden row on either side returns
                        // -1 before any values are compared.
                        if (!this.AgeTransform.Visible)
                        {
                            return -1;
                        }

                        if (!other.AgeTransform.Visible)
                        {
                            return -1;
                        }

                        int result = 0;
                        result = thisField.CompareTo(otherField);
                        if (result != 0)
                        {
                            // For example, 3 against 5 gives a negative result; with order -1 and
                            // SortInversion 1 it becomes positive, so this row goes after the
                            // other.
                            return result * orders[i] * thisTableCell.SortInversion;
                        }
                    }
                }
            }
        }

        return 0;
    }

    public void Bind(object data, TableGuiElement tableGuiElement, GameObject client, GameObject motherClient, bool interactiveCells = false, bool autoResizeHeight = false)
    {
        this.Data = data;
        this.interactiveCells = interactiveCells;
        this.autoResizeHeight = autoResizeHeight;

        this.TableGuiElement = tableGuiElement;
        this.SelectionClient = client;
        this.MotherClient = motherClient;

        if (this.SelectionToggle != null)
        {
            // Clears interaction state left from the previous data, since lines are rebound to new
            // data.
            this.SelectionToggle.SendMessage("OnResetInteraction");
            this.SelectionToggle.OnSwitchObject = this.gameObject;
            this.SelectionToggle.OnSwitchMethod = "OnLineSelectionCb";
        }
        if (this.DoubleClickButton != null)
        {
            this.DoubleClickButton.OnDoubleClickObject = this.gameObject;
            this.DoubleClickButton.OnDoubleClickMethod = "OnLineDoubleClickCb";
        }
 
        // Reset so the height reflects only this data; an auto-resizing row with no auto-resizing
        // cells ends up 0 high.
        this.maxHeight = 0f;
        if (this.NeedToRebuild())
        {
            this.CellsTable.DestroyAllChildren();
            for (int i = 0; i < this.TableGuiElement.Columns.Length; i++)
            {
                TableGuiElement.ColumnInfo columnInfo = this.TableGuiElement.Columns[i];
                // Each column's Prefab is a Resources path, and the new cell gets this line and
                // the mother client before it is bound.
                UnityEngine.Object unityObject = Resources.Load(columnInfo.Prefab);
                GuiTableCell tableCell = this.CellsTable.InstantiateChild(unityObject, "Column" + columnInfo.Name).GetComponent<GuiTableCell>();
                tableCell.Client = this.gameObject;
                tableCell.MotherClient = motherClient;
                tableCell.Bind(columnInfo, this.Data, this.interactiveCells);
                tableCell.Refresh();
                if (this.autoResizeHeight && tableCell.ColumnInfo.AutoResizeHeight && tableCell.AgeTransform.Height > this.maxHeight)
                {
                    this.maxHeight = tableCell.AgeTransform.Height;
                }
            }
        }
        else
        {
            this.CellsTable.RefreshChildrenArray<TableGuiElement.ColumnInfo>(this.TableGuiElement.Columns, BindCell);
        }

        if (this.autoResizeHeight)
        {
            this.AgeTransform.Height = this.maxHeight;
        }
    }

    public void Unbind()
    {
        for (int i = 0; i < this.CellsTable.Children.Count; i++)
        {
            GuiTableCell tableCell = this.CellsTable.Children[i].GetComponent<GuiTableCell>();
            tableCell.Unbind();
        }

        if (this.Tooltip != null)
        {
            this.Tooltip.ReleaseData();
            this.Tooltip.AgeTransform.Visible = false;
        }

        this.Data = null;
        this.TableGuiElement = null;
        this.SelectionClient = null;
        this.MotherClient = null;
    }

    public void Refresh()
    {
        for (int i = 0; i < this.CellsTable.Children.Count; i++)
        {
            GuiTableCell tableCell = this.CellsTable.Children[i].GetComponent<GuiTableCell>();
            tableCell.Refresh();
        }
    }

    public virtual void BeginShow()
    {
        for (int i = 0; i < this.CellsTable.Children.Count; i++)
        {
            GuiTableCell tableCell = this.CellsTable.Children[i].GetComponent<GuiTableCell>();
            tableCell.BeginShow();
        }
    }

    public virtual void BeginHide()
    {
        for (int i = 0; i < this.CellsTable.Children.Count; i++)
        {
            GuiTableCell tableCell = this.CellsTable.Children[i].GetComponent<GuiTableCell>();
            tableCell.BeginHide();
        }
    }
    #endregion

    #region Private methods

    private bool NeedToRebuild()
    {
        // Having fewer cells than columns forces a rebuild; extra cells do not, since only the
        // first Columns.Length cells are checked.
        if (this.CellsTable.Children.Count < this.TableGuiElement.Columns.Length)
        {
            return true;
        }

        for (int i = 0; i < this.TableGuiElement.Columns.Length; i++)
        {
            TableGuiElement.ColumnInfo columnInfo = this.TableGuiElement.Columns[i];
            GuiTableCell tableCell = this.CellsTable.Children[i].GetComponent<GuiTableCell>();
            // Compared by reference, so a different ColumnInfo object with equal content still
            // forces a rebuild.
            if (tableCell.ColumnInfo != columnInfo)
            {
                return true;
            }
        }

        return false;
    }

    private void BindCell(AgeTransform tableItem, TableGuiElement.ColumnInfo columnInfo, int index)
    {
        GuiTableCell tableCell = tableItem.GetComponent<GuiTableCell>();
        tableCell.Bind(columnInfo, this.Data, this.interactiveCells);
        tableCell.Refresh();
        if (this.autoResizeHeight && tableCell.ColumnInfo.AutoResizeHeight && tableCell.AgeTransform.Height > this.maxHeight)
        {
            this.maxHeight = tableCell.AgeTransform.Height;
        }
    }

    #endregion

    #region Callbacks

    private void OnLineSelectionCb(GameObject obj)
    {
        this.SelectionClient.SendMessage("OnLineSelection", this);
        // SendMessage delivers the message at once, so the client can still read ClickedCell while
        // it handles the selection.
        ClickedCell = null;

        Gui.PlaySound(2483945049u);
    }

    private void OnLineDoubleClickCb()
    {
        this.SelectionClient.SendMessage("OnLineDoubleClick", this);
    }

    /// <summary>
    /// Stores the cell for the selection client; the stored cell is cleared after the next line
    /// selection.
    /// </summary>
    private void OnCellClick(GuiTableCell cell)
    {
        ClickedCell = cell;
    }

    #endregion
}
