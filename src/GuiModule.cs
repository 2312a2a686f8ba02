using Cyrotor;

/// <summary>
/// Wraps a ship module (the simulation object built from its definition) for the GUI.
/// </summary>
public class GuiModule : GuiUnlock
{
	private GuiModule(Module module) : base(module.Definition)
	{
		this.Module = module;
	}

	public Module Module { get; private set; }

	public ModuleDefinition ModuleDefinition
	{
		get
		{
			return this.Module.Definition;
		}
	}

	public ModuleCategory ModuleCategory
	{
		get
		{
			return this.Module.Definition.ModuleCategory;
		}
	}

	// shared: a catalogue wrapper (kept by the wrapper provider) rather than one made for a ship's slot.
	public static GuiModule Create(Module module, bool shared = true)
	{
		if (module == null || module.Definition == null)
		{
			return null;
		}

		return new GuiModule(module);
	}

	public float GetPropertyValue(StaticString propertyName)
	{
		return this.Module.GetPropertyValue(propertyName);
	}

	public bool HasDescriptor(StaticString name)
	{
		return this.Module.SimulationObject != null && this.Module.SimulationObject.GetDescriptorByName(name) != null;
	}
}
