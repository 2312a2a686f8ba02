/*
 * Holds a fixed-size row of play slots that start locked; setting UnlockedSlotsCount opens that
 * many and raises UnlockedSlotsCountChanged. Plays are bound into Available slots and matched by
 * name when checking registration, and the deck is valid once any slot is Filled. Its price comes
 * from registry entries turned into one EncounterPlayDeckCost, plus an optional cost reduction
 * looked up by name; both are built on first access and kept. Only the unlocked count and the
 * slots are serialized.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Runtime;
using UnityEngine;

public class EncounterPlayDeck : IDisposable, ISerializable, ICostProvider
{
	#region Static Fields

	private static readonly StaticString CostReductionName = new StaticString("EncounterPlayDeck");

	private static readonly string CostFormulaKey = "Gameplay/Empire/Agencies/DepartmentOfDefense/PlayDeckCostFormula";

	private static readonly string CostResourceKey = "Gameplay/Empire/Agencies/DepartmentOfDefense/PlayDeckCostResourceName";

	#endregion

	#region Fields

	private bool disposed;

	private int unlockedSlotsCount;

	private ICost[] costs;

	private CostReduction[] costReductions;

	#endregion

	#region Constructors and Finalizer

	/// <summary>
	/// Capacity must be at least 1; every slot starts Locked until UnlockedSlotsCount opens it.
	/// </summary>
	public EncounterPlayDeck(int capacity)
	{
		if (capacity <= 0)
		{
			throw new Diagnostics.Exception("The deck capacity must be positive (current value {0})", new object[] { capacity });
		}

		this.Slots = new EncounterPlayDeckSlot[capacity];
		for (int i = 0; i < capacity; i++)
		{
			this.Slots[i] = new EncounterPlayDeckSlot(EncounterPlayDeckSlot.SlotState.Locked);
		}
	}

	/// <summary>
	/// Leaves Slots null until SerializeElements assigns it.
	/// </summary>
	protected EncounterPlayDeck()
	{
	}

	#endregion

	#region Events

	public event EventHandler<EncounterPlayDeckUnlockedSlotsCountChangedEventArgs> UnlockedSlotsCountChanged;

	#endregion

	#region Properties

	public int UnlockedSlotsCount
	{
		get
		{
			return unlockedSlotsCount;
		}
		set
		{
			if (value == this.unlockedSlotsCount)
			{
				return;
			}

			int oldCount = this.unlockedSlotsCount;
			// The count is capped at the slot count, so on a 4-slot deck setting 6 stores 4. Slots
			// below the count are unlocked only if they cannot already be used, and every slot at
			// or above the count is locked. On 4 slots, a value of 2 opens slots 0 and 1 and locks
			// slots 2 and 3.
			this.unlockedSlotsCount = Mathf.Min(value, this.Slots.Length);
			for (int i = 0; i < this.unlockedSlotsCount; i++)
			{
				if (!this.Slots[i].CanBeUsed)
				{
					this.Slots[i].Unlock();
				}
			}
			for (int i = this.unlockedSlotsCount; i < this.Slots.Length; i++)
			{
				this.Slots[i].Lock();
			}

			this.OnUnlockedSlotsCountChanged(oldCount, this.unlockedSlotsCount);
		}
	}

	public EncounterPlayDeckSlot[] Slots { get; private set; }

	public ICost[] Costs
	{
		get
		{
			// Built on the first read from the two registry keys and reused afterwards, so later
			// registry changes do not reach a deck that already has costs.
			if (this.costs == null)
			{
				StaticString costResourceName = (StaticString)Runtime.Registry.GetValue(EncounterPlayDeck.CostResourceKey);
				string formula = Runtime.Registry.GetValue(EncounterPlayDeck.CostFormulaKey);
				this.costs = new ICost[1];
				this.costs[0] = new EncounterPlayDeckCost(costResourceName, formula);
			}

			return this.costs;
		}
	}

	public IStock[] CurrentStocks
	{
		get
		{
			return null;
		}
	}

	public CostReduction[] CostReductions
	{
		get
		{
			// Looked up once; when the database has no entry under CostReductionName, the result
			// is an empty array, not null.
			if (this.costReductions == null)
			{
				IDatabase<CostReduction> database = Databases.GetDatabase<CostReduction>(false);
				var availableCostReductions = new System.Collections.Generic.List<CostReduction>();
				CostReduction costReduction;
				if (!StaticString.IsNullOrEmpty(EncounterPlayDeck.CostReductionName) && database.TryGetValue(EncounterPlayDeck.CostReductionName, out costReduction))
				{
					availableCostReductions.Add(costReduction);
				}
				this.costReductions = availableCostReductions.ToArray();
			}

			return this.costReductions;
		}
	}

	public float BuyoutCostModifier { get; private set; }

	#endregion

	#region Methods

	public void Dispose()
	{
		this.Dispose(true);
	}

	public string GetCostRessourceName()
	{
		return Runtime.Registry.GetValue(EncounterPlayDeck.CostResourceKey);
	}

	public void Clear()
	{
		for (int i = 0; i < this.Slots.Length; i++)
		{
			this.Slots[i].UnbindPlay();
		}
	}

	public int GetFirstAvailableSlotIndex()
	{
		for (int i = 0; i < this.Slots.Length; i++)
		{
			if (this.Slots[i].State == EncounterPlayDeckSlot.SlotState.Available)
			{
				return i;
			}
		}

		return -1;
	}

	/// <summary>
	/// Compares plays by Name, not by reference, and skips empty slots.
	/// </summary>
	public bool IsPlayRegistered(EncounterPlayDefinition play)
	{
		if (play == null)
		{
			return false;
		}

		for (int i = 0; i < this.Slots.Length; i++)
		{
			if (this.Slots[i].Play == null)
			{
				continue;
			}
			if (this.Slots[i].Play.Name == play.Name)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// index must be a valid slot index; only that slot's play name is compared.
	/// </summary>
	public bool IsPlayRegisteredAtIndex(EncounterPlayDefinition play, int index)
	{
		if (play == null)
		{
			return false;
		}

		if (this.Slots[index].Play == null)
		{
			return false;
		}
		if (this.Slots[index].Play.Name == play.Name)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Locked slots and slots that are only Available do not count; at least one Filled slot is
	/// needed.
	/// </summary>
	public bool IsValid()
	{
		int filledSlotCount = 0;
		for (int i = 0; i < this.Slots.Length; i++)
		{
			if (this.Slots[i].State == EncounterPlayDeckSlot.SlotState.Filled)
			{
				filledSlotCount++;
			}
		}

		return filledSlotCount > 0;
	}

	/// <summary>
	/// Unlike IsPlayRegistered, this compares by reference and unbinds every slot holding this
	/// exact play object.
	/// </summary>
	public void OnRemoveAvailablePlay(EncounterPlayDefinition play)
	{
		if (play == null)
		{
			return;
		}

		for (int i = 0; i < this.Slots.Length; i++)
		{
			if (this.Slots[i].Play == play)
			{
				this.Slots[i].UnbindPlay();
			}
		}
	}

	/// <summary>
	/// Does nothing when a play with the same name is already in the deck or when no slot is
	/// Available; otherwise binds the Available slot with the lowest index.
	/// </summary>
	public void AutoFillFirstEmptySlotWithPlay(EncounterPlayDefinition play)
	{
		if (play == null)
		{
			return;
		}

		if (this.IsPlayRegistered(play))
		{
			return;
		}

		for (int i = 0; i < this.Slots.Length; i++)
		{
			if (this.Slots[i].State == EncounterPlayDeckSlot.SlotState.Available)
			{
				this.Slots[i].BindPlay(play);
				break;
			}
		}
	}

	public void OnUnlockedSlotsCountChanged(int oldCount, int newCount)
	{
		if (this.UnlockedSlotsCountChanged != null)
		{
			this.UnlockedSlotsCountChanged(this, new EncounterPlayDeckUnlockedSlotsCountChangedEventArgs(oldCount, newCount));
		}
	}

	/// <summary>
	/// Writes the field directly instead of going through the UnlockedSlotsCount setter, so loading
	/// neither locks nor unlocks slots and does not raise the event.
	/// </summary>
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.unlockedSlotsCount = serializer.SerializeAttribute<int>("UnlockedSlotsCount", this.unlockedSlotsCount);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.Slots = serializer.SerializeElement<EncounterPlayDeckSlot>("Slots", this.Slots, "Slot");
	}

	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}

		if (disposing)
		{
			for (int i = 0; i < this.Slots.Length; i++)
			{
				this.Slots[i].Dispose();
				this.Slots[i] = null;
			}
			this.Slots = null;

			this.disposed = true;
		}
	}

	#endregion
}
