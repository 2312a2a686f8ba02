/*
 * Wraps one ship slot for the GUI, tracking the module fitted in it through a GuiModule. On
 * construction it subscribes to the slot's ModuleBound event and runs the handler once. The
 * handler rescans the ship's sections for the module bound to this slot, so GuiModule stays in
 * step with later bindings. Category, title, description, tooltip class and image switch between
 * slot and module keys depending on whether a module definition is present. Final costs combine
 * module costs, scaled by hull, slot and empire multipliers, with the slot's own unscaled costs.
 * Reset detaches the handler and drops both references; the finalizer calls it too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GuiSlot : GuiWrapper, ISlotInfoProvider, IModuleEffectsProvider, IFinalCostsProvider
{
	#region Private Fields
	/// <summary>
	/// Ship that owns the slot; its sections are scanned for the bound module, and its design
	/// supplies the cost multipliers.
	/// </summary>
	private readonly Ship ship;
	#endregion

	#region Constructors and Finalizer

	/// <summary>
	/// The element name falls back to the literal "null" when the slot has no definition.
	/// </summary>
	public GuiSlot(Ship ship, Slot slot) : base(slot.Definition != null ? slot.Definition.Name.ToString() : "null")
	{
		this.ship = ship;
		this.Slot = slot;
		// The handler is attached before the direct call below, so bindings after construction
		// also refresh GuiModule.
		this.Slot.ModuleBound += Slot_OnSlotBound;
		// Runs the handler immediately so GuiModule reflects a module that was already bound
		// before this wrapper existed.
		this.Slot_OnSlotBound(null, null);
	}

	/// <summary>
	/// Reset detaches the ModuleBound handler from the slot.
	/// </summary>
	~GuiSlot()
	{
		this.Reset();
	}

	#endregion

	#region Public Properties

	public Slot Slot { get; private set; }

	public GuiModule GuiModule { get; private set; }

	/// <summary>
	/// With a fitted module, the key is built from its category; a Weapon module gives
	/// "CategoryModuleWeapon".
	/// </summary>
	public override string Category
	{
		get
		{
			if (this.Slot.ModuleDefinition == null)
			{
				return "CategorySlot";
			}
			else
			{
				return "CategoryModule" + this.Slot.ModuleDefinition.Category.ToString();
			}
		}
	}

	/// <summary>
	/// An empty slot uses the generic slot category key for its title; a fitted slot uses the
	/// module's name.
	/// </summary>
	public override string Title
	{
		get
		{
			if (this.Slot.ModuleDefinition == null)
			{
				return Gui.GetTitle(this.Category);
			}
			else
			{
				return Gui.GetTitle(this.Slot.ModuleDefinition.Name);
			}
		}
	}

	public override string Description
	{
		get
		{
			if (this.Slot.ModuleDefinition == null)
			{
				return Gui.GetDescription(this.Category);
			}
			else
			{
				return Gui.GetDescription(this.Slot.ModuleDefinition.Name);
			}
		}
	}

	public override string TooltipClass
	{
		get
		{
			return this.Slot.ModuleDefinition == null ? "ShipSlot" : "ShipSlotEquiped";
		}
	}

	/// <summary>
	/// Builds one key per restricted category in the same "CategoryModule" + category format as
	/// Category, and returns null when there are no restrictions.
	/// </summary>
	public string[] ModuleTypeRestrictions
	{
		get
		{
			if (this.Slot.Definition.RestrictedModuleCategories != null && this.Slot.Definition.RestrictedModuleCategories.Length > 0)
			{
				var moduleTypeRestrictions = new string[this.Slot.Definition.RestrictedModuleCategories.Length];
				for (int i = 0; i < this.Slot.Definition.RestrictedModuleCategories.Length; i++)
				{
					moduleTypeRestrictions[i] = "CategoryModule" + this.Slot.Definition.RestrictedModuleCategories[i];
				}
				return moduleTypeRestrictions;
			}

			return null;
		}
	}

	public bool IsLarge
	{
		get
		{
			return this.Slot.Definition.IsLargeSlot;
		}
	}

	public bool IsSymetrical
	{
		get
		{
			// The slot counts as symmetrical when it has at least one editing listener.
			return this.Slot.EditingListeners != null && this.Slot.EditingListeners.Length > 0;
		}
	}

	public bool ShowPositionMarker
	{
		get
		{
			return this.Slot.Definition.ShowPositionMarker;
		}
	}

	public float PositionMarkerAngle
	{
		get
		{
			return this.Slot.Definition.PositionMarkerAngle;
		}
	}

	public float Multiplier
	{
		get
		{
			return this.Slot.Definition.EffectMultiplier;
		}
	}

	/// <summary>
	/// Only the first cost is formatted, because the loop returns on its first element; the result
	/// is an empty string when Costs is null or empty.
	/// </summary>
	public string SpecialCost
	{
		get
		{
			if (this.Slot.Definition.Costs != null)
			{
				foreach (var cost in this.Slot.Definition.Costs)
				{
					return Gui.FormatCost(cost, Gui.PlayerEmpire, null, true);
				}
			}

			return string.Empty;
		}
	}

	public List<ModuleDefinition.DescriptorEffectProviderWithCategory> CategorizedSimulationDescriptors
	{
		get
		{
			if (this.Slot.ModuleDefinition != null)
			{
				return this.Slot.ModuleDefinition.CategorizedSimulationDescriptorsToDisplay;
			}

			return null;
		}
	}

	public ModuleCategory ModuleCategory
	{
		get { return this.GuiModule.ModuleCategory; }
	}

	#endregion

	#region Public Methods

	/// <summary>
	/// Unsubscribes before clearing Slot, since the handler can only be removed while the slot
	/// reference is still held; a second call only clears GuiModule again.
	/// </summary>
	public void Reset()
	{
		if (this.Slot != null)
		{
			this.Slot.ModuleBound -= Slot_OnSlotBound;
			this.Slot = null;
		}

		this.GuiModule = null;
	}

	public void ForceRefreshModule()
	{
		this.Slot_OnSlotBound(null, null);
	}

	/// <summary>
	/// The module multiplier is hull × slot, multiplied further by the empire's property value when
	/// the design has an empire, the hull names a property, and the value is positive. Example:
	/// hull 1.5, slot 2 and empire value 0.5 give 1.5; an empire value of 0 leaves 3. Module costs
	/// get this multiplier, and the slot's own costs get 1.
	/// </summary>
	public string GetFinalCostsString(ICostResolutionContext costResolutionContext)
	{
		float empireCostMultiplier = this.ship.ShipDesign.Hull.ModuleCostMultiplier * this.Slot.Definition.ModuleCostMultiplier;
		if ((this.ship.ShipDesign.Empire != null) && (StaticString.IsNullOrEmpty(this.ship.ShipDesign.Hull.ModuleCostMultiplierProperty) == false))
		{
			float empireModuleCostMultiplier = this.ship.ShipDesign.Empire.GetPropertyValue(this.ship.ShipDesign.Hull.ModuleCostMultiplierProperty);
			if (empireModuleCostMultiplier > 0f)
			{
				empireCostMultiplier *= empireModuleCostMultiplier;
			}
		}
		List<ICost> costsList = new List<ICost>();
		List<float> costsMultipliers = new List<float>();
		if ((this.Slot.ModuleDefinition != null) && (this.Slot.ModuleDefinition.Costs != null))
		{
			CostHelper.AddCosts(this.Slot.ModuleDefinition.Costs, ref costsList);
			// Starting at the current multiplier count gives one multiplier to each entry that
			// AddCosts just appended, so the cost and multiplier lists stay index-aligned.
			for (int moduleCostIndex = costsMultipliers.Count; moduleCostIndex < costsList.Count; moduleCostIndex++)
			{
				costsMultipliers.Add(empireCostMultiplier);
			}
		}
		if ((this.Slot.Definition != null) && (this.Slot.Definition.Costs != null))
		{
			CostHelper.AddCosts(this.Slot.Definition.Costs, ref costsList);
			for (int slotCostIndex = costsMultipliers.Count; slotCostIndex < costsList.Count; slotCostIndex++)
			{
				costsMultipliers.Add(1f);
			}
		}
		// The two aligned lists go to FormatCosts together with a global factor of 1.
		return Gui.FormatCosts(this.Slot.ModuleDefinition, costResolutionContext, null, costsList.ToArray(), 1f, costsMultipliers);
	}

	/// <summary>
	/// An empty slot uses the base wrapper image; a fitted slot uses the module definition's
	/// texture.
	/// </summary>
	public override Texture2D GetImage(StaticString size)
	{
		if (this.Slot.ModuleDefinition == null)
		{
			return base.GetImage(size);
		}

		return Gui.GetTexture(this.Slot.ModuleDefinition.Name, size);
	}

	public float GetPropertyValue(StaticString propertyName)
	{
		return this.GuiModule.GetPropertyValue(propertyName);
	}

	/// <summary>
	/// False while no module is bound.
	/// </summary>
	public bool HasDescriptor(StaticString name)
	{
		if (this.GuiModule != null)
		{
			return this.GuiModule.HasDescriptor(name);
		}

		return false;
	}

	/// <summary>
	/// True only for exactly {Weapon}, exactly {Squadron}, or a pair containing both Weapon and
	/// Squadron. A pair of two Weapon entries gives false, and three or more entries always give
	/// false.
	/// </summary>
	public bool IsWeaponOrSquadronOnly()
	{
		ModuleCategory[] restrictedCategories = this.Slot.Definition.RestrictedModuleCategories;
		if (restrictedCategories.Length == 1)
		{
			return restrictedCategories[0] == ModuleCategory.Weapon || restrictedCategories[0] == ModuleCategory.Squadron;
		}
		else if (restrictedCategories.Length == 2)
		{
			bool isWeapon = false;
			bool isSquadron = false;
			for (int i = 0; i < restrictedCategories.Length; i++)
			{
				ModuleCategory category = restrictedCategories[i];
				if (category == ModuleCategory.Weapon)
				{
					isWeapon = true;
				}
				else if (category == ModuleCategory.Squadron)
				{
					isSquadron = true;
				}
			}
			return isWeapon && isSquadron;
		}
		else
		{
			return false;
		}
	}

	#endregion

	#region Private Methods

	/// <summary>
	/// Clears GuiModule first, so it stays null when no module in any section points at this slot;
	/// a match is found by comparing slot references.
	/// </summary>
	private void Slot_OnSlotBound(object sender, EventArgs args)
	{
		this.GuiModule = null;

		for (int i = 0; i < this.ship.Sections.Length; i++)
		{
			var section = this.ship.Sections[i];
			for (int j = 0; j < section.Modules.Count; j++)
			{
				var module = section.Modules[j];
				if (module.Slot == this.Slot)
				{
					this.GuiModule = GuiModule.Create(module, false);
					// The break leaves only the module loop, so the remaining sections are still
					// scanned.
					break;
				}
			}
		}
	}

	#endregion
}
