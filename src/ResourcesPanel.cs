/*
 * Lists the stock and net value of chosen resources for a bound location and treasury, one table
 * row per resource. Bind picks resources from the global GUI resource list by type or by extra
 * name, and subscribes to treasury, location and cursor events. Those events mark the panel Dirty
 * or, when every resource is always listed, refresh a single row in place. Refresh filters the
 * bound resources by their cached values, rebuilds the rows and a name-to-row map, fits the panel
 * height and raises Refreshed. Unbind undoes the subscriptions and releases row tooltip data.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.View;
using UnityEngine;

public class ResourcesPanel : GuiPanel
{
	public Transform ResourceItemPrefab;

	public AgeTransform ResourceItemsTable;

	public List<ResourceDefinition.Type> ResourceTypes;

	public List<string> AdditionalResources;

	public bool ShowAllStock;

	public bool SoftHide;

	public AgeTransform ItemsTooltipAnchor;

	public AgeTooltipAnchorMode ItemsTooltipAnchorMode;

	public bool ShowIfNonZeroStock = true;

	public bool ShowIfNonZeroNet = true;

	public bool UsePlusForNet = true;

	/// <summary>
	/// A negative value means no cap. With 3, rows at index 0 to 2 are drawn and later rows are
	/// hidden.
	/// </summary>
	public int MaxItems = -1;

	public bool ShowSmallValueDecimal = true;

	private List<GuiLocatedResource> guiLocatedResources = new List<GuiLocatedResource>();

	private List<GuiLocatedResource> filteredGuiLocatedResources = new List<GuiLocatedResource>();

	/// <summary>
	/// Built in Awake from AdditionalResources; it stays null when that list is empty.
	/// </summary>
	private HashSet<StaticString> privateAdditionalResources;

	/// <summary>
	/// Rebuilt on each Refresh from the drawn rows, so treasury events can find a row by resource
	/// name.
	/// </summary>
	private Dictionary<StaticString, ResourceItem> resourceItemsByName = new Dictionary<StaticString, ResourceItem>();

	private SimulationObjectWrapper privateLocation;

	private DepartmentOfTheTreasury privateDepartmentOfTheTreasury;

	/// <summary>
	/// True from a rebinding until the end of the next Refresh, and passed to each row's Bind.
	/// </summary>
	private bool firstRefresh;

	private SimulationObjectWrapper Location
	{
		get
		{
			return privateLocation;
		}
		set
		{
			if (privateLocation != null)
			{
				privateLocation.Refreshed -= Location_Refreshed;
			}
			privateLocation = value;
			if (privateLocation != null)
			{
				privateLocation.Refreshed += Location_Refreshed;
			}
		}
	}

	private DepartmentOfTheTreasury DepartmentOfTheTreasury
	{
		get
		{
			return privateDepartmentOfTheTreasury;
		}
		set
		{
			if (privateDepartmentOfTheTreasury != value)
			{
				if (privateDepartmentOfTheTreasury != null)
				{
					privateDepartmentOfTheTreasury.ResourcePropertyChange -= DepartmentOfTheTreasury_ResourcePropertyChange;
					privateDepartmentOfTheTreasury.ResourceCollectionPassEnded -= DepartmentOfTheTreasury_ResourceCollectionPassEnded;
				}
				privateDepartmentOfTheTreasury = value;
				if (privateDepartmentOfTheTreasury != null)
				{
					privateDepartmentOfTheTreasury.ResourcePropertyChange += DepartmentOfTheTreasury_ResourcePropertyChange;
					privateDepartmentOfTheTreasury.ResourceCollectionPassEnded += DepartmentOfTheTreasury_ResourceCollectionPassEnded;
				}
			}
		}
	}

	public event EventHandler Refreshed;

	public void Bind(SimulationObjectWrapper location, DepartmentOfTheTreasury departmentOfTheTreasury)
	{
		// Rebinding the same pair is a no-op, so the resource list and the subscriptions are not
		// rebuilt.
		if (!(Location == location) || !(DepartmentOfTheTreasury == departmentOfTheTreasury))
		{
			Location = location;
			DepartmentOfTheTreasury = departmentOfTheTreasury;
			firstRefresh = true;
			guiLocatedResources.Clear();
			for (int i = 0; i < Gui.GuiWrapperProviderService.GuiResources.Count; i++)
			{
				// A resource is kept if its type is in ResourceTypes or its name is in the
				// additional set. With ResourceTypes null or empty, only the named extras are
				// bound.
				bool hasListedType = ResourceTypes != null && ResourceTypes.Contains(Gui.GuiWrapperProviderService.GuiResources[i].ResourceType);
				bool isAdditionalResource = privateAdditionalResources != null && privateAdditionalResources.Contains(Gui.GuiWrapperProviderService.GuiResources[i].Name);
				if (hasListedType || isAdditionalResource)
				{
					guiLocatedResources.Add(new GuiLocatedResource(Gui.GuiWrapperProviderService.GuiResources[i].Name, location, departmentOfTheTreasury));
				}
			}
			ICursorService cursorService = Services.GetService<ICursorService>();
			Gui.AssertNotNull(cursorService);
			cursorService.CursorChanged += CursorService_CursorChanged;
		}
	}

	public void Unbind()
	{
		ICursorService cursorService = Services.GetService<ICursorService>();
		if (cursorService != null)
		{
			cursorService.CursorChanged -= CursorService_CursorChanged;
		}
		guiLocatedResources.Clear();
		Location = null;
		DepartmentOfTheTreasury = null;
		AgeTooltip[] componentsInChildren = ResourceItemsTable.GetComponentsInChildren<AgeTooltip>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].ReleaseData();
		}
		Dirty = false;
	}

	public List<GuiLocatedResource> GetFilteredResources(List<GuiLocatedResource> listLocatedResources)
	{
		List<GuiLocatedResource> filteredResources = new List<GuiLocatedResource>();
		for (int i = 0; i < listLocatedResources.Count; i++)
		{
			listLocatedResources[i].RefreshValuesCache();
			// The cache is refreshed before it is read, and both tests need a value above
			// float.Epsilon, so a negative net counts as zero. For example, stock 0 and net -2
			// with only ShowIfNonZeroNet set drops the resource.
			bool hasNonZeroStock = listLocatedResources[i].GetStockValueFromCache() > float.Epsilon;
			bool hasNonZeroNet = listLocatedResources[i].GetNetValueFromCache() > float.Epsilon;
			// SoftHide and ShowAllStock keep every resource whatever its values.
			if (SoftHide || ShowAllStock || (ShowIfNonZeroStock && hasNonZeroStock) || (ShowIfNonZeroNet && hasNonZeroNet))
			{
				filteredResources.Add(listLocatedResources[i]);
			}
		}
		return filteredResources;
	}

	protected override void Awake()
	{
		base.Awake();
		if (AdditionalResources != null && AdditionalResources.Count > 0)
		{
			privateAdditionalResources = new HashSet<StaticString>();
			for (int i = 0; i < AdditionalResources.Count; i++)
			{
				privateAdditionalResources.Add(new StaticString(AdditionalResources[i]));
			}
		}
		// At least one resource source must be configured, and the item table must be a separate
		// object from the panel itself.
		Gui.Assert((ResourceTypes != null && ResourceTypes.Count > 0) || (privateAdditionalResources != null && privateAdditionalResources.Count > 0));
		Gui.Assert(ResourceItemsTable.gameObject != base.AgeTransform.gameObject);
	}

	protected override void Refresh()
	{
		base.Refresh();
		filteredGuiLocatedResources.Clear();
		filteredGuiLocatedResources = GetFilteredResources(guiLocatedResources);
		resourceItemsByName.Clear();
		ResourceItemsTable.StrictVisibility = true;
		ResourceItemsTable.ReserveChildren(filteredGuiLocatedResources.Count, ResourceItemPrefab, "ResourceItem");
		ResourceItemsTable.RefreshChildrenIList(filteredGuiLocatedResources, RefreshResourceItem);
		ResourceItemsTable.ArrangeChildren();
		base.AgeTransform.FitToLastVisibleChildVertically();
		if (this.Refreshed != null)
		{
			this.Refreshed(this, new EventArgs());
		}
		// Reset only after all rows are bound, so every row in the first pass after a bind gets
		// true.
		firstRefresh = false;
	}

	private void RefreshResourceItem(AgeTransform tableItem, GuiLocatedResource guiLocatedResource, int index)
	{
		// Rows past the cap are hidden and never added to resourceItemsByName, so treasury events
		// for them fall back to marking the panel Dirty.
		if (MaxItems > -1 && index >= MaxItems)
		{
			tableItem.Visible = false;
			return;
		}
		tableItem.Visible = true;
		ResourceItem resourceItem = tableItem.GetComponent<ResourceItem>();
		if (!(resourceItem != null))
		{
			return;
		}
		resourceItem.Bind(guiLocatedResource, firstRefresh, UsePlusForNet, ShowSmallValueDecimal);
		float stockValueFromCache = guiLocatedResource.GetStockValueFromCache();
		float netValueFromCache = guiLocatedResource.GetNetValueFromCache();
		bool hasNonZeroStock = stockValueFromCache > float.Epsilon;
		bool hasNonZeroNet = netValueFromCache > float.Epsilon;
		bool isShown = ShowAllStock || (ShowIfNonZeroStock && hasNonZeroStock) || (ShowIfNonZeroNet && hasNonZeroNet);
		// A row that fails the same value test as the filter is dimmed to 30% of its alpha under
		// SoftHide, or made fully transparent otherwise. In god mode GUI, neither happens.
		if (!isShown && !GodGalaxyCursor.IsGuiInGodMode())
		{
			if (SoftHide)
			{
				resourceItem.AgeTransform.Alpha *= 0.3f;
			}
			else
			{
				resourceItem.AgeTransform.Alpha = 0f;
			}
		}
		if (ItemsTooltipAnchor != null)
		{
			resourceItem.AgeTransform.AgeTooltip.Anchor = ItemsTooltipAnchor;
			resourceItem.AgeTransform.AgeTooltip.AnchorMode = ItemsTooltipAnchorMode;
		}
		// Dictionary.Add throws on a repeated name, so the bound resources need distinct names.
		resourceItemsByName.Add(guiLocatedResource.Name, resourceItem);
	}

	private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		// Under SoftHide or ShowAllStock the filter keeps every resource whatever its value, so a
		// changed value can only alter its own row, which is refreshed in place. Otherwise, or
		// when no row has that name, the whole panel is marked Dirty.
		if (SoftHide || ShowAllStock)
		{
			if (resourceItemsByName.TryGetValue(e.ResourcePropertyName, out ResourceItem changedResourceItem))
			{
				changedResourceItem.GuiLocatedResource.RefreshValuesCache();
				changedResourceItem.Refresh();
				return;
			}
		}
		Dirty = true;
	}

	private void DepartmentOfTheTreasury_ResourceCollectionPassEnded(object sender, EventArgs e)
	{
		Dirty = true;
	}

	private void CursorService_CursorChanged(object sender, CursorChangeEventArgs e)
	{
		Dirty = true;
	}

	private void Location_Refreshed(object sender)
	{
		Dirty = true;
	}
}
