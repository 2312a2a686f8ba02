using System;
using System.Reflection;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// One cell of a table line: shows the property of the bound data that its column names, and keeps
/// the value the lines sort by.
/// </summary>
public class GuiTableCell : GuiBehaviour
{
	public AgeTooltip Tooltip;

	protected object data;

	protected PropertyInfo property;

	protected PropertyInfo descriptionProperty;

	public TableGuiElement.ColumnInfo ColumnInfo { get; protected set; }

	public GameObject Client { get; set; }

	public GameObject MotherClient { get; set; }

	public IComparable Comparable { get; protected set; }

	public virtual int SortInversion { get; protected set; } = 1;

	public bool Shown { get; private set; }

	public virtual void Bind(TableGuiElement.ColumnInfo columnInfo, object data, bool interactive = false)
	{
		this.ColumnInfo = columnInfo;
		this.data = data;
		this.property = null;
		this.descriptionProperty = null;
		if (data != null && columnInfo != null && columnInfo.Name != null)
		{
			// The column is named after the data's property; "<Name>Description" gives the tooltip.
			string propertyName = columnInfo.Name.ToString();
			this.property = data.GetType().GetProperty(propertyName);
			this.descriptionProperty = data.GetType().GetProperty(propertyName + "Description");
		}

		this.SetComparable(data);
	}

	public virtual void Unbind()
	{
		this.data = null;
		this.property = null;
		this.descriptionProperty = null;
		this.Comparable = null;
		this.ColumnInfo = null;
		this.Client = null;
		this.MotherClient = null;
	}

	public virtual void Refresh()
	{
	}

	public virtual void SetComparable(object data)
	{
		this.Comparable = (this.property != null && data != null) ? this.property.GetValue(data, null) as IComparable : null;
	}

	public virtual void BeginShow()
	{
		this.Shown = true;
	}

	public virtual void BeginHide()
	{
		this.Shown = false;
	}
}
