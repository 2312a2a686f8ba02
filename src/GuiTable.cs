/*
 * Bind sets the column description and display options. Refresh copies the data objects and
 * rebuilds the headers and lines. SetSort reorders the lines by a list of sort keys, with the most
 * important key first. sortFields and sortOrders are parallel lists: the order at index i, 1 or
 * -1, belongs to the field at index i. Unbind clears the data and the column description, so
 * Refresh draws nothing until Bind runs again.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

/// <summary>
/// A table of lines, one per data object, with a header per column: clicking a header sorts by
/// that column (again: reverses it), and column filters are toggled through it.
/// </summary>
public class GuiTable : GuiBehaviour
{
	public AgeTransform HeadersTable;

	public AgeTransform LinesTable;

	public Transform HeaderPrefab;

	public Transform LinePrefab;

	private readonly List<string> sortFields = new List<string>();

	private readonly List<int> sortOrders = new List<int>();

	/// <summary>
	/// These are the names of columns whose filter is on. Bind keeps them only when keepFilters is
	/// true.
	/// </summary>
	private readonly List<StaticString> activeFilterColumns = new List<StaticString>();

	private readonly List<object> data = new List<object>();

	private GameObject client;

	private TableGuiElement tableGuiElement;

	private bool interactiveCells;

	private bool autoResizeHeight;

	public event EventHandler FilterChange;

	public string CurrentSortPropertyName
	{
		get
		{
			// Returns null while no sort key is set.
			return (this.sortFields.Count > 0) ? this.sortFields[0] : null;
		}
	}

	public void Bind(GameObject client, TableGuiElement tableGuiElement, bool interactiveCells, bool showHeaders, bool autoResizeHeight, bool keepFilters)
	{
		this.client = client;
		this.tableGuiElement = tableGuiElement;
		this.interactiveCells = interactiveCells;
		this.autoResizeHeight = autoResizeHeight;
		if (!keepFilters)
		{
			this.activeFilterColumns.Clear();
		}

		if (this.HeadersTable != null)
		{
			this.HeadersTable.Visible = showHeaders;
		}
	}

	public void Unbind()
	{
		if (this.LinesTable != null)
		{
			// Only lines that still hold data are unbound.
			foreach (AgeTransform child in this.LinesTable.Children)
			{
				GuiTableLine line = child.GetComponent<GuiTableLine>();
				if (line != null && line.Data != null)
				{
					line.Unbind();
				}
			}
		}

		this.data.Clear();
		this.client = null;
		this.tableGuiElement = null;
	}

	/// <summary>
	/// Replaces all sort keys with one key of order 1. It does not refresh, so the new order shows
	/// only on the next Refresh.
	/// </summary>
	public void SetFirstSort(string propertyName)
	{
		this.sortFields.Clear();
		this.sortOrders.Clear();
		this.sortFields.Add(propertyName);
		this.sortOrders.Add(1);
	}

	// The clicked column becomes the first sort key; clicking the first key again reverses it.
	public void SetSort(string propertyName)
	{
		// Example: keys [A, B] with orders [1, -1]. SetSort(B) gives [B, A] with orders [1, 1],
		// because a key that was not first restarts at 1. SetSort(A) instead gives [A, B] with
		// orders [-1, -1].
		int index = this.sortFields.IndexOf(propertyName);
		int order = 1;
		if (index == 0)
		{
			order = -this.sortOrders[0];
		}

		if (index >= 0)
		{
			this.sortFields.RemoveAt(index);
			this.sortOrders.RemoveAt(index);
		}

		this.sortFields.Insert(0, propertyName);
		this.sortOrders.Insert(0, order);
		this.RefreshLines();
	}

	public void ToggleFilter(TableGuiElement.ColumnInfo columnInfo, bool state)
	{
		// The name is removed first so that each column appears at most once, even when it is
		// switched on twice.
		this.activeFilterColumns.Remove(columnInfo.Name);
		if (state)
		{
			this.activeFilterColumns.Add(columnInfo.Name);
		}

		// The event is raised on every call, even when the filter state did not change.
		if (this.FilterChange != null)
		{
			this.FilterChange(this, EventArgs.Empty);
		}
	}

	public void Refresh(IList<object> data)
	{
		this.data.Clear();
		this.data.AddRange(data);
		this.RefreshHeaders();
		this.RefreshLines();
	}

	public void BeginShow()
	{
		foreach (GuiTableLine line in this.GetLines())
		{
			line.BeginShow();
		}
	}

	public void BeginHide()
	{
		foreach (GuiTableLine line in this.GetLines())
		{
			line.BeginHide();
		}
	}

	public void EndHide()
	{
	}

	private void RefreshHeaders()
	{
		if (this.HeadersTable == null || this.tableGuiElement == null)
		{
			return;
		}

		TableGuiElement.ColumnInfo[] columns = this.tableGuiElement.Columns;
		this.HeadersTable.ReserveChildren(columns.Length, this.HeaderPrefab, "Header");
		List<AgeTransform> headers = this.HeadersTable.Children;
		// The loop stops at the shorter of the two counts, columns or header children.
		for (int i = 0; i < columns.Length && i < headers.Count; i++)
		{
			GuiTableHeader header = headers[i].GetComponent<GuiTableHeader>();
			if (header != null)
			{
				int sortIndex = this.sortFields.IndexOf((string)columns[i].Name);
				// A column that is not a sort key gets 0; otherwise the header gets that key's
				// order.
				header.Refresh(columns[i], this.tableGuiElement, this, (sortIndex >= 0) ? this.sortOrders[sortIndex] : 0);
			}
		}
	}

	// Lines are bound to the data, sorted by their cells, then rebound in sorted order.
	private void RefreshLines()
	{
		if (this.LinesTable == null || this.tableGuiElement == null)
		{
			return;
		}

		this.LinesTable.ReserveChildren(this.data.Count, this.LinePrefab, "Line");
		List<GuiTableLine> lines = this.GetLines();
		// This first binding gives each line's cells their comparable values, which the sort below
		// reads.
		for (int i = 0; i < lines.Count && i < this.data.Count; i++)
		{
			lines[i].Bind(this.data[i], this.tableGuiElement, this.client, this.client, this.interactiveCells, this.autoResizeHeight);
		}

		// With no sort key or fewer than two lines, the data keeps its given order.
		if (this.sortFields.Count == 0 || lines.Count < 2)
		{
			return;
		}

		// A copy of the lines is sorted so that the lines keep their places on screen. Only the
		// data moves: line i is then rebound to the i-th sorted object.
		List<GuiTableLine> sorted = new List<GuiTableLine>(lines);
		sorted.Sort((left, right) => left.CompareTo(right, this.sortFields, this.sortOrders));
		List<object> sortedData = new List<object>();
		foreach (GuiTableLine line in sorted)
		{
			sortedData.Add(line.Data);
		}

		for (int i = 0; i < lines.Count; i++)
		{
			lines[i].Bind(sortedData[i], this.tableGuiElement, this.client, this.client, this.interactiveCells, this.autoResizeHeight);
		}

		// The stored data now follows the displayed order, and the next RefreshLines starts from
		// it.
		this.data.Clear();
		this.data.AddRange(sortedData);
	}

	private List<GuiTableLine> GetLines()
	{
		List<GuiTableLine> lines = new List<GuiTableLine>();
		if (this.LinesTable == null)
		{
			return lines;
		}

		foreach (AgeTransform child in this.LinesTable.Children)
		{
			GuiTableLine line = child.GetComponent<GuiTableLine>();
			// Hidden children are left out, so the show, hide and sort steps touch only visible
			// lines.
			if (line != null && child.Visible)
			{
				lines.Add(line);
			}
		}

		return lines;
	}
}
