/*
 * Turns a layout definition into live Slot objects and resolves each link's slot indices to those
 * objects, so links and Slots share the same instances that GetLinksFromSlot then searches.
 */
using System.Collections.Generic;

/// <summary>
/// A ship design's copy of its hull layout: one Slot per slot definition, in the same order, and
/// the links between them.
/// </summary>
public class ShipDesignLayout
{
	public ShipDesignLayout(ShipDesignLayoutDefinition definition)
	{
		this.Definition = definition;
		this.Slots = new List<Slot>();
		if (definition.Slots != null)
		{
			for (int i = 0; i < definition.Slots.Length; i++)
			{
				this.Slots.Add(new Slot(definition.Slots[i]));
			}
		}
		// Without link definitions Links stays null, which GetLinksFromSlot treats as having no
		// links.
		if (definition.Links != null)
		{
			this.Links = new SlotLink[definition.Links.Length];
			for (int i = 0; i < definition.Links.Length; i++)
			{
				SlotLinkDefinition linkDefinition = definition.Links[i];
				Slot[] slots = new Slot[linkDefinition.SlotsIdentificationData.Length];
				for (int j = 0; j < slots.Length; j++)
				{
					int slotIndex = linkDefinition.SlotsIdentificationData[j].SlotIndex;
					// An out-of-range index leaves null in the link instead of throwing; with 4
					// slots, index 4 or -1 gives null.
					slots[j] = (slotIndex >= 0 && slotIndex < this.Slots.Count) ? this.Slots[slotIndex] : null;
				}
				this.Links[i] = new SlotLink(linkDefinition, slots);
			}
		}
	}

	public ShipDesignLayoutDefinition Definition { get; private set; }

	public List<Slot> Slots { get; private set; }

	public SlotLink[] Links { get; private set; }

	public IEnumerable<SlotLink> GetLinksFromSlot(Slot slot)
	{
		if (this.Links == null || slot == null)
		{
			yield break;
		}
		for (int i = 0; i < this.Links.Length; i++)
		{
			// A link is yielded once even if it lists the slot several times, since only presence
			// is checked.
			if (System.Array.IndexOf(this.Links[i].Slots, slot) >= 0)
			{
				yield return this.Links[i];
			}
		}
	}
}
