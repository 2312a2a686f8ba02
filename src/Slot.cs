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

	public ModuleDefinition ModuleDefinition { get; set; }

	public Slot[] EditingListeners { get; set; }
}
