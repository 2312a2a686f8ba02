using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;

/// <summary>
/// The panel where a ship design is edited; its slot items filter the modules by category. It
/// keeps the chosen hull, role, module of each slot of the hull's layout and name.
/// </summary>
public class ShipDesignEditionPanel : GuiPanel
{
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

	public List<ShipRoleDefinition> GetAvailableRoles()
	{
		List<ShipRoleDefinition> roles = new List<ShipRoleDefinition>();
		IDatabase<ShipRoleDefinition> database = Databases.GetDatabase<ShipRoleDefinition>(false);
		if (this.Hull == null || this.Hull.RoleReferences == null || database == null)
		{
			return roles;
		}
		for (int i = 0; i < this.Hull.RoleReferences.Length; i++)
		{
			ShipRoleDefinition role;
			if (database.TryGetValue(this.Hull.RoleReferences[i].Name, out role))
			{
				roles.Add(role);
			}
		}
		return roles;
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
	/// A new hull empties the slots and takes the hull's first role.
	/// </summary>
	public void SelectHull(HullDefinition hull)
	{
		this.Hull = hull;
		this.Layout = null;
		this.Role = null;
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

	public bool SelectRole(ShipRoleDefinition role)
	{
		if (role == null || !this.GetAvailableRoles().Contains(role))
		{
			return false;
		}
		this.Role = role;
		this.Dirty = true;
		return true;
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
}
