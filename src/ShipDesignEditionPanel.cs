using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

/// <summary>
/// The panel where a ship design is edited; its slot items filter the modules by category. It
/// keeps the chosen hull, role, module of each slot of the hull's layout and name, and shows the
/// slots, the modules they take and the cost. A module double-clicked goes into the first free slot
/// that takes it (with none, it is refused), one dragged into the slot it is dropped on; a slot
/// double-clicked is emptied.
/// </summary>
public class ShipDesignEditionPanel : GuiPanel, IDragDropClient
{
	public AgeTransform SlotsTable;

	public Transform ShipDesignOverviewSlotItemPrefab;

	public AgeTransform ModulesTable;

	public Transform ShipDesignModuleItemPrefab;

	public AgeTransform CostsTable;

	public Transform ShipDesignResourceItemPrefab;

	// The layout's slots as the slot items show them, on a ship of the bare hull.
	private List<GuiSlot> guiSlots;

	public enum ModuleCategoryFilter
	{
		All
	}

	public HullDefinition Hull { get; private set; }

	public ShipRoleDefinition Role { get; private set; }

	/// <summary>
	/// The hull's layout; its slots hold the chosen modules.
	/// </summary>
	public ShipDesignLayout Layout { get; private set; }

	public string UserName { get; set; }

	/// <summary>
	/// Starts from the design's hull, role, modules and name; from nothing without a design.
	/// </summary>
	public void Bind(ShipDesign shipDesign)
	{
		this.UserName = (shipDesign != null) ? shipDesign.UserName : null;
		this.SelectHull((shipDesign != null) ? shipDesign.Hull : null);
		if (shipDesign == null || shipDesign.Layout == null || this.Layout == null)
		{
			return;
		}
		this.Role = shipDesign.Role;
		for (int i = 0; i < this.Layout.Slots.Count && i < shipDesign.Layout.Slots.Count; i++)
		{
			this.Layout.Slots[i].ModuleDefinition = shipDesign.Layout.Slots[i].ModuleDefinition;
		}
		this.Dirty = true;
	}

	/// <summary>
	/// The hulls whose prerequisites the empire meets.
	/// </summary>
	public List<HullDefinition> GetAvailableHulls(Empire empire)
	{
		List<HullDefinition> hulls = new List<HullDefinition>();
		IDatabase<HullDefinition> database = Databases.GetDatabase<HullDefinition>(false);
		if (database == null)
		{
			return hulls;
		}
		foreach (HullDefinition hull in database)
		{
			if (hull.Prerequisites == null || hull.Prerequisites.Length == 0 || PrerequisiteHelper.CheckPrerequisites(empire, hull, ConstructionFlags.Discard))
			{
				hulls.Add(hull);
			}
		}
		return hulls;
	}

	/// <summary>
	/// The modules that the slot accepts.
	/// </summary>
	public List<ModuleDefinition> GetAvailableModules(int slotIndex)
	{
		List<ModuleDefinition> modules = new List<ModuleDefinition>();
		IDatabase<ModuleDefinition> database = Databases.GetDatabase<ModuleDefinition>(false);
		if (this.Layout == null || slotIndex < 0 || slotIndex >= this.Layout.Slots.Count || database == null)
		{
			return modules;
		}
		foreach (ModuleDefinition module in database)
		{
			if (!module.IsHidden && this.Layout.Slots[slotIndex].Definition.CanModuleBeBound(module, null))
			{
				modules.Add(module);
			}
		}
		return modules;
	}

	/// <summary>
	/// The modules that a slot of the layout accepts.
	/// </summary>
	public List<ModuleDefinition> GetAvailableModules()
	{
		List<ModuleDefinition> modules = new List<ModuleDefinition>();
		for (int i = 0; this.Layout != null && i < this.Layout.Slots.Count; i++)
		{
			modules.AddRange(this.GetAvailableModules(i).FindAll(module => !modules.Contains(module)));
		}
		return modules;
	}

	/// <summary>
	/// The hull's costs and those of the modules in its slots, one a resource.
	/// </summary>
	public List<ICost> GetCosts()
	{
		List<ICost> costs = new List<ICost>();
		if (this.Hull != null)
		{
			CostHelper.AddCosts(this.Hull.Costs, ref costs);
		}
		for (int i = 0; this.Layout != null && i < this.Layout.Slots.Count; i++)
		{
			if (this.Layout.Slots[i].ModuleDefinition != null)
			{
				CostHelper.AddCosts(this.Layout.Slots[i].ModuleDefinition.Costs, ref costs);
			}
		}
		return costs;
	}

	/// <summary>
	/// A new hull empties the slots and takes the hull's first role.
	/// </summary>
	public void SelectHull(HullDefinition hull)
	{
		this.Hull = hull;
		this.Layout = null;
		this.Role = null;
		if (this.guiSlots != null)
		{
			this.guiSlots.ForEach(guiSlot => guiSlot.Reset());
			this.guiSlots = null;
		}
		if (hull != null)
		{
			IDatabase<ShipDesignLayoutDefinition> database = Databases.GetDatabase<ShipDesignLayoutDefinition>(false);
			ShipDesignLayoutDefinition layoutDefinition;
			if (database != null && database.TryGetValue(hull.Name, out layoutDefinition))
			{
				this.Layout = new ShipDesignLayout(layoutDefinition);
			}
			this.Role = hull.GetFirstAvailableRole(null);
		}
		this.Dirty = true;
	}

	/// <summary>
	/// Puts the module in the slot when the slot accepts it; null empties the slot.
	/// </summary>
	public bool SelectModule(int slotIndex, ModuleDefinition module)
	{
		if (this.Layout == null || slotIndex < 0 || slotIndex >= this.Layout.Slots.Count)
		{
			return false;
		}
		Slot slot = this.Layout.Slots[slotIndex];
		if (module != null && !slot.Definition.CanModuleBeBound(module, null))
		{
			return false;
		}
		slot.ModuleDefinition = module;
		this.Dirty = true;
		return true;
	}

	/// <summary>
	/// The module name of each slot, in slot order (empty for an empty slot), as the create order takes them.
	/// </summary>
	public StaticString[] GetModuleNames()
	{
		StaticString[] names = new StaticString[(this.Layout != null) ? this.Layout.Slots.Count : 0];
		for (int i = 0; i < names.Length; i++)
		{
			ModuleDefinition module = this.Layout.Slots[i].ModuleDefinition;
			names[i] = (module != null) ? module.Name : StaticString.Empty;
		}
		return names;
	}

	protected override void Refresh()
	{
		base.Refresh();
		Empire empire = Gui.PlayerEmpire;
		if (this.guiSlots == null && this.Layout != null)
		{
			ShipDesign hullDesign = new ShipDesign(GameEntityGUID.Zero, ShipDesign.ModelInvalid, 0u);
			hullDesign.SetHull(this.Hull);
			Ship ship = new Ship(GameEntityGUID.Zero);
			ship.BindShipDesign(hullDesign, false);
			this.guiSlots = this.Layout.Slots.ConvertAll(slot => new GuiSlot(ship, slot));
		}
		this.SlotsTable.ReserveChildren((this.guiSlots != null) ? this.guiSlots.Count : 0, this.ShipDesignOverviewSlotItemPrefab, "SlotItem");
		this.SlotsTable.RefreshChildrenIList<GuiSlot>(this.guiSlots, (item, guiSlot, index) => item.GetComponent<ShipDesignOverviewSlotItem>().Bind(guiSlot, new Vector2(item.X, item.Y), empire, this.gameObject));
		foreach (ShipDesignModuleItem moduleItem in this.ModulesTable.GetChildren<ShipDesignModuleItem>(true))
		{
			if (moduleItem.GuiEditionModule != null)
			{
				moduleItem.Unbind();
			}
		}
		List<GuiEditionModule> modules = this.GetAvailableModules().ConvertAll(module => new GuiEditionModule(module));
		this.ModulesTable.ReserveChildren(modules.Count, this.ShipDesignModuleItemPrefab, "ModuleItem");
		this.ModulesTable.RefreshChildrenIList<GuiEditionModule>(modules, (item, module, index) => item.GetComponent<ShipDesignModuleItem>().Bind(module, this.gameObject, empire));
		List<ICost> costs = this.GetCosts();
		this.CostsTable.ReserveChildren(costs.Count, this.ShipDesignResourceItemPrefab, "ResourceItem");
		this.CostsTable.RefreshChildrenIList<ICost>(costs, (item, cost, index) => item.GetComponent<ShipDesignResourceItem>().RefreshCost(cost.ResourceName, cost.GetValue(null), empire));
		this.SlotsTable.ArrangeChildren(false);
		this.ModulesTable.ArrangeChildren(false);
		this.CostsTable.ArrangeChildren(false);
	}

	private void OnModuleAutoEquip(ModuleDefinition module)
	{
		this.SelectModule((this.Layout != null) ? this.Layout.Slots.FindIndex(slot => slot.ModuleDefinition == null && slot.Definition.CanModuleBeBound(module, null)) : -1, module);
	}

	private void OnModuleItemDragStarted(ShipDesignModuleItem moduleItem)
	{
		List<IDragDropTarget> targets = this.SlotsTable.GetChildren<ShipDesignOverviewSlotItem>(false).ConvertAll(slotItem => (IDragDropTarget)slotItem);
		Gui.GuiService.GetWindow<DragDropWindow>().StartDragDrop(this, moduleItem, targets, moduleItem.ModuleDefinition);
		this.HighlightSlots(moduleItem.ModuleDefinition);
	}

	private void OnModuleItemDragCompleted(ShipDesignModuleItem moduleItem)
	{
		Gui.GuiService.GetWindow<DragDropWindow>().Drop();
	}

	private void OnModuleItemMouseEnter(ShipDesignModuleItem moduleItem)
	{
		this.HighlightSlots(moduleItem.ModuleDefinition);
	}

	private void OnModuleItemMouseLeave(ShipDesignModuleItem moduleItem)
	{
		this.HighlightSlots(null);
	}

	private void OnSlotItemUnequip(ShipDesignBaseSlotItem slotItem)
	{
		this.SelectModule(this.Layout.Slots.IndexOf(slotItem.GuiSlot.Slot), null);
	}

	// The slot items of the slots that don't take the module are disabled.
	private void HighlightSlots(ModuleDefinition module)
	{
		foreach (ShipDesignOverviewSlotItem slotItem in this.SlotsTable.GetChildren<ShipDesignOverviewSlotItem>(false))
		{
			slotItem.AgeTransform.Enable = module == null || slotItem.GuiSlot.Slot.Definition.CanModuleBeBound(module, null);
		}
	}

	void IDragDropClient.ApplyDrop(IDragDropTarget dragDropTarget)
	{
		ShipDesignBaseSlotItem slotItem = dragDropTarget as ShipDesignBaseSlotItem;
		ModuleDefinition module = Gui.GuiService.GetWindow<DragDropWindow>().DragContext as ModuleDefinition;
		if (slotItem != null && module != null)
		{
			this.SelectModule(this.Layout.Slots.IndexOf(slotItem.GuiSlot.Slot), module);
		}
		this.HighlightSlots(null);
	}

	void IDragDropClient.OnDragDropCancelled()
	{
		this.HighlightSlots(null);
	}
}
