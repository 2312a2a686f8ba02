using System.Collections.Generic;

/// <summary>
/// A link between slots of one design's layout; see SlotLinkDefinition.
/// </summary>
public class SlotLink
{
	public SlotLink(SlotLinkDefinition definition, Slot[] slots)
	{
		this.Definition = definition;
		this.Slots = slots;
	}

	public SlotLinkDefinition Definition { get; private set; }

	public Slot[] Slots { get; private set; }

	/// <summary>
	/// The modules are the ones found in the linked slots; the effects apply only when each slot
	/// gave one.
	/// </summary>
	public void CheckAndApplyLinkEffects(List<Module> linkedModules)
	{
		if (linkedModules == null || linkedModules.Count < this.Slots.Length)
		{
			return;
		}
		for (int i = 0; i < linkedModules.Count; i++)
		{
			for (int j = 0; j < this.Definition.Descriptors.Length; j++)
			{
				linkedModules[i].AddDescriptor(this.Definition.Descriptors[j], false);
			}
			linkedModules[i].Refresh(false);
		}
	}
}
