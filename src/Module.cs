using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

/// <summary>
/// A module of a ship: a simulation object built from its definition (the generic module class,
/// then the definition's descriptors), sitting in one slot of its section.
/// </summary>
public class Module : SimulationObjectWrapper
{
	public static readonly StaticString ModuleCategoryDestruction = new StaticString("Destruction");

	private readonly List<Module> linkedModules = new List<Module>();

	public Module(ModuleDefinition definition) : this(definition, null, 0)
	{
	}

	public Module(ModuleDefinition definition, Slot slot, int index) : base(string.Concat(definition.Name, "#", index))
	{
		this.Definition = definition;
		this.Slot = slot;
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor classDescriptor;
		if (database != null && database.TryGetValue(ModuleDefinition.ModuleSimulationClass, out classDescriptor))
		{
			this.AddDescriptor(classDescriptor, false);
		}
		foreach (SimulationDescriptor descriptor in definition.GetDescriptors())
		{
			this.AddDescriptor(descriptor, false);
		}
		this.Refresh(true);
		this.ResetHealth(1f);
	}

	public ModuleDefinition Definition { get; private set; }

	public Slot Slot { get; private set; }

	public ModuleCategory Category
	{
		get
		{
			return (this.Definition == null) ? ModuleCategory.Support : this.Definition.ModuleCategory;
		}
	}

	public StaticString CategoryName
	{
		get
		{
			return (this.Definition == null) ? StaticString.Empty : this.Definition.Category;
		}
	}

	public IEnumerable<Module> LinkedModules
	{
		get
		{
			return this.linkedModules;
		}
	}

	/// <summary>
	/// Records the other module of a slot link this module's slot is part of.
	/// </summary>
	public void CheckAndApplyLinkEffects(Module otherModule)
	{
		if (otherModule != null && otherModule != this && !this.linkedModules.Contains(otherModule))
		{
			this.linkedModules.Add(otherModule);
		}
	}

	public void ResetHealth(float healthRatio)
	{
		healthRatio = Mathf.Clamp01(healthRatio);
		this.SetPropertyBaseValue(SimulationProperties.ShipModule.Health, healthRatio * this.GetPropertyValue(SimulationProperties.ShipModule.MaximumHealth));
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
		{
			this.linkedModules.Clear();
			this.Slot = null;
		}
		base.Dispose(disposing);
	}
}
