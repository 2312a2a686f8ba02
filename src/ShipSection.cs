using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// A section of a ship: a simulation object holding, as children, one module per filled slot of
/// the design layout that belongs to this section. Only the section index is saved; the modules
/// are rebuilt from the layout on Load.
/// </summary>
public class ShipSection : SimulationObjectWrapper
{
	public ShipSection() : base("ShipSection")
	{
		this.Modules = new List<Module>();
	}

	public ShipSection(ShipDesign shipDesign, SectionDefinition sectionDefinition) : base(string.Concat("ShipSection#", sectionDefinition.Index))
	{
		this.Index = sectionDefinition.Index;
		this.Modules = new List<Module>();
	}

	public int Index { get; private set; }

	public List<Module> Modules { get; private set; }

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.Index = serializer.SerializeAttribute<int>("Index", this.Index);
	}

	/// <summary>
	/// Builds the modules of the layout's filled slots in this section, unless they exist already.
	/// </summary>
	public void Load(ShipDesignLayout layout)
	{
		if (this.Modules.Count > 0 || layout == null)
		{
			return;
		}
		for (int i = 0; i < layout.Slots.Count; i++)
		{
			Slot slot = layout.Slots[i];
			if (slot.SectionIndex == this.Index && slot.ModuleDefinition != null)
			{
				Module module = new Module(slot.ModuleDefinition, slot, i);
				this.Modules.Add(module);
				this.AddChild(module);
			}
		}
		this.Refresh(false);
	}

	/// <summary>
	/// Replaces the modules by those of another design (a retrofit).
	/// </summary>
	public void ResetSection(ShipDesign shipDesign)
	{
		this.ClearModules();
		this.Load(shipDesign.Layout);
	}

	public IEnumerable<Module> GetModulesBySlot(Slot slot)
	{
		for (int i = 0; i < this.Modules.Count; i++)
		{
			if (this.Modules[i].Slot == slot)
			{
				yield return this.Modules[i];
			}
		}
	}

	public void ResetHealth(float healthRatio)
	{
		healthRatio = Mathf.Clamp01(healthRatio);
		this.SetPropertyBaseValue(SimulationProperties.ShipSection.Health, healthRatio * this.GetPropertyValue(SimulationProperties.ShipSection.MaximumHealth));
		for (int i = 0; i < this.Modules.Count; i++)
		{
			this.Modules[i].ResetHealth(healthRatio);
		}
	}

	public void ResetSealedProperties()
	{
		this.ResetHealth(1f);
		this.Refresh(false);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			this.ClearModules();
		}
		base.Dispose(disposing);
	}

	private void ClearModules()
	{
		for (int i = this.Modules.Count - 1; i >= 0; i--)
		{
			this.RemoveChild(this.Modules[i]);
			this.Modules[i].Dispose();
		}
		this.Modules.Clear();
	}
}
