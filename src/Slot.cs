/// <summary>
/// A slot of a ship design's layout and the module put in it (none when null). Editing listeners
/// are the slots whose module follows this one when it is edited.
/// </summary>
public class Slot
{
	public Slot(SlotDefinition definition)
	{
		this.Definition = definition;
	}

	public SlotDefinition Definition { get; private set; }

	public int SectionIndex
	{
		get
		{
			return this.Definition.SectionIndex;
		}
	}

	public event System.EventHandler ModuleBound;

	// Setting a different module tells the ModuleBound listeners.
	public ModuleDefinition ModuleDefinition
	{
		get
		{
			return this.moduleDefinition;
		}
		set
		{
			if (this.moduleDefinition == value)
			{
				return;
			}
			this.moduleDefinition = value;
			if (this.ModuleBound != null)
			{
				this.ModuleBound(this, System.EventArgs.Empty);
			}
		}
	}

	private ModuleDefinition moduleDefinition;

	public Slot[] EditingListeners { get; set; }
}
