/*
 * Keeps the plays an empire has unlocked next to its deck of slots, and routes slot changes
 * through an index check so that locked or out-of-range slots are ignored. Registering a play adds
 * it to the list once and tries to place it in the deck's first free slot. ResetDeck repeats that
 * placement for every unlocked play, in registration order. Serialization stores the deck and the
 * play names; on read, each name is looked up again in the play database and names it cannot find
 * are dropped.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// An empire's battle play deck and the plays it has unlocked: a newly unlocked play goes into the
/// first free slot.
/// </summary>
public class EncounterPlayDeckController : IDisposable, ISerializable
{
	/// <summary>
	/// Order matters: ResetDeck fills the slots in this order, so earlier plays get the earlier
	/// free slots.
	/// </summary>
	private List<EncounterPlayDefinition> availablePlays = new List<EncounterPlayDefinition>();

	public EncounterPlayDeckController(int capacity)
	{
		this.Deck = new EncounterPlayDeck(capacity);
	}

	public EncounterPlayDeckController()
	{
	}

	public event EventHandler PlayDeckChanged;

	public EncounterPlayDeck Deck { get; private set; }

	public List<EncounterPlayDefinition> AvailablePlays
	{
		get
		{
			return this.availablePlays;
		}
	}

	public void RegisterPlay(EncounterPlayDefinition play)
	{
		if (play == null)
		{
			return;
		}

		if (!this.availablePlays.Contains(play))
		{
			this.availablePlays.Add(play);
		}

		this.Deck.AutoFillFirstEmptySlotWithPlay(play);
	}

	public bool IsSlotIndexValid(int slotIndex)
	{
		// Checks that the deck exists and that the index is in range before reading the slot, then
		// rejects locked slots.
		return this.Deck != null && slotIndex >= 0 && slotIndex < this.Deck.Slots.Length && this.Deck.Slots[slotIndex].CanBeUsed;
	}

	public int GetFirstAvailableDeckSlotIndex()
	{
		return this.Deck.GetFirstAvailableSlotIndex();
	}

	public void BindPlayToDeckSlot(int slotIndex, EncounterPlayDefinition play)
	{
		if (this.IsSlotIndexValid(slotIndex))
		{
			this.Deck.Slots[slotIndex].BindPlay(play);
		}
	}

	public void UnbindPlayFromDeckSlot(int slotIndex)
	{
		if (this.IsSlotIndexValid(slotIndex))
		{
			this.Deck.Slots[slotIndex].UnbindPlay();
		}
	}

	// Empties the deck, unlocks the given number of slots and fills them again with the unlocked plays.
	public void ResetDeck(int unlockedSlotsCount)
	{
		this.Deck.Clear();
		this.Deck.UnlockedSlotsCount = unlockedSlotsCount;
		for (int index = 0; index < this.availablePlays.Count; index++)
		{
			this.Deck.AutoFillFirstEmptySlotWithPlay(this.availablePlays[index]);
		}
	}

	public void RefreshUnlockedSlotsCount(int unlockedSlotsCount)
	{
		this.Deck.UnlockedSlotsCount = unlockedSlotsCount;
	}

	public void OnPlayDeckChanged()
	{
		if (this.PlayDeckChanged != null)
		{
			this.PlayDeckChanged(this, EventArgs.Empty);
		}
	}

	public void Dispose()
	{
		if (this.Deck != null)
		{
			this.Deck.Dispose();
		}

		this.availablePlays.Clear();
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.Deck = serializer.SerializeElement<EncounterPlayDeck>("Deck", this.Deck);
		// Filled with names only when writing; when reading it starts empty and the serializer
		// returns the stored names.
		List<string> playNames = new List<string>();
		if (serializer.Mode == Serializer.SerializationMode.Write)
		{
			for (int index = 0; index < this.availablePlays.Count; index++)
			{
				playNames.Add(this.availablePlays[index].Name);
			}
		}

		playNames = serializer.SerializeElement<string>("AvailablePlays", playNames);
		if (serializer.Mode == Serializer.SerializationMode.Read)
		{
			this.availablePlays = new List<EncounterPlayDefinition>();
			IDatabase<EncounterPlayDefinition> database = Databases.GetDatabase<EncounterPlayDefinition>(false);
			// With no database or no stored names the list stays empty; names the database does
			// not know are skipped.
			for (int index = 0; database != null && playNames != null && index < playNames.Count; index++)
			{
				EncounterPlayDefinition play;
				if (database.TryGetValue(playNames[index], out play))
				{
					this.availablePlays.Add(play);
				}
			}
		}
	}
}
