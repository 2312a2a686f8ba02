/*
 * Tracks one deck slot's state and its play. Binding needs an unlocked slot and a non-null play,
 * and the play survives locking so that Unlock can restore Filled. The state is serialized as an
 * int and the play by its name; on read, the name is looked up in the play database.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// One place of an empire's battle play deck: locked until the empire earns it, then empty
/// (Available) or holding a play (Filled).
/// </summary>
public class EncounterPlayDeckSlot : ISerializable, IDisposable
{
	public EncounterPlayDeckSlot()
	{
		this.State = EncounterPlayDeckSlot.SlotState.Locked;
	}

	public EncounterPlayDeckSlot(EncounterPlayDeckSlot.SlotState state)
	{
		this.State = state;
	}

	public enum SlotState
	{
		Locked,
		Available,
		Filled
	}

	public bool CanBeUsed
	{
		get
		{
			return this.State != EncounterPlayDeckSlot.SlotState.Locked;
		}
	}

	public EncounterPlayDefinition Play { get; private set; }

	public EncounterPlayDeckSlot.SlotState State { get; private set; }

	public void BindPlay(EncounterPlayDefinition play)
	{
		if (!this.CanBeUsed || play == null)
		{
			return;
		}

		this.Play = play;
		this.State = EncounterPlayDeckSlot.SlotState.Filled;
	}

	public void Dispose()
	{
		this.Play = null;
	}

	/// <summary>
	/// A locked slot keeps its play, which comes back once the slot is unlocked again.
	/// </summary>
	public void Lock()
	{
		this.State = EncounterPlayDeckSlot.SlotState.Locked;
	}

	public void UnbindPlay()
	{
		this.Play = null;
		// On a locked slot the play is still dropped, but the state stays Locked.
		if (this.CanBeUsed)
		{
			this.State = EncounterPlayDeckSlot.SlotState.Available;
		}
	}

	public void Unlock()
	{
		// Filled when a play was kept while the slot was locked, Available otherwise.
		this.State = (this.Play != null) ? EncounterPlayDeckSlot.SlotState.Filled : EncounterPlayDeckSlot.SlotState.Available;
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.State = (EncounterPlayDeckSlot.SlotState)serializer.SerializeAttribute<int>("State", (int)this.State);
		string playName = serializer.SerializeAttribute<string>("Play", (this.Play != null) ? this.Play.Name.ToString() : string.Empty);
		// The lookup runs only when the slot has no play yet, which is the case when reading into
		// a fresh slot.
		if (this.Play == null && !string.IsNullOrEmpty(playName))
		{
			IDatabase<EncounterPlayDefinition> database = Databases.GetDatabase<EncounterPlayDefinition>(false);
			EncounterPlayDefinition play;
			if (database != null && database.TryGetValue(playName, out play))
			{
				this.Play = play;
			}
		}

		// A Filled state whose play name could not be resolved falls back to Available, so no slot
		// leaves this method Filled without a play.
		if (this.State == EncounterPlayDeckSlot.SlotState.Filled && this.Play == null)
		{
			this.State = EncounterPlayDeckSlot.SlotState.Available;
		}
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
