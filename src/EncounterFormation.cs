/*
 * Lays out ship slots for an encounter by creating slots from the patterns of an
 * EncounterFormationDefinition. The constructor spawns the default pattern at the origin.
 * GetFreeSlotForShipSize then searches the slots, each of which may split into substitution slots.
 * When nothing fits, it spawns the next pattern in the chain at a growing offset and searches
 * again; nextPatternToSpawn and nextPatternOffset carry that chain from one call to the next.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class EncounterFormation : IDisposable
{
	#region Fields

	private bool disposed;
	private EncounterFormationPatternSpawnDefinition nextPatternToSpawn;
	private Vector3 nextPatternOffset = Vector3.zero;

	#endregion

	#region Constructors and Finalizer

	public EncounterFormation(EncounterFormationDefinition definition)
	{
		if (definition == null)
		{
			throw new ArgumentNullException("definition");
		}

		this.Definition = definition;
		this.Slots = new List<EncounterFormationSlot>();

		if (this.Definition.DefaultPatternName != null)
		{
			this.SpawnPattern(this.Definition.GetPatternDefinitionByName(this.Definition.DefaultPatternName), Vector3.zero, 0);
		}
	}

	#endregion

	#region Properties

	public EncounterFormationDefinition Definition { get; private set; }
	public List<EncounterFormationSlot> Slots { get; private set; }

	#endregion

	#region Methods

	public void Dispose()
	{
		this.Dispose(true);
	}

	/// <summary>
	/// A null pattern adds nothing and leaves the pending next pattern unchanged. Otherwise the
	/// pattern's NextPattern replaces it, and each slot gets the offset plus its own order of
	/// appearance shifted by orderOfAppearanceOffset.
	/// </summary>
	public void SpawnPattern(EncounterFormationPatternDefinition patternDefinition, Vector3 offset, int orderOfAppearanceOffset)
	{
		if (patternDefinition != null)
		{
			this.nextPatternToSpawn = patternDefinition.NextPattern;
			for (int i = 0; i < patternDefinition.Slots.Length; i++)
			{
				this.Slots.Add(new EncounterFormationSlot(patternDefinition.Slots[i], offset, patternDefinition.Slots[i].OrderOfAppearance + orderOfAppearanceOffset, patternDefinition.Slots[i].ModuleOrderOfAppearanceOffset));
			}
		}
	}

	public EncounterFormationSlot GetFreeSlotForShipSize(Cyrotor.StaticString shipSize)
	{
		const int LOOP_LIMIT = 5;

		// Each round scans every slot, including those added in the previous round, and then
		// spawns one more chained pattern. A single call therefore spawns at most five patterns,
		// and the last one is only searched on a later call.
		for (int l = 0; l < LOOP_LIMIT; l++)
		{
			for (int i = 0; i < this.Slots.Count; i++)
			{
				EncounterFormationSlot slot = this.Slots[i] as EncounterFormationSlot;
				EncounterFormationSlot patternSlot = slot.GetSlotInHierarchyForShipSize(shipSize, this);

				if (patternSlot != null)
				{
					return patternSlot;
				}
			}
			if (this.nextPatternToSpawn == null)
			{
				break;
			}
			var patternDefinition = this.Definition.GetPatternDefinitionByName(this.nextPatternToSpawn.PatternName);
			if (patternDefinition == null)
			{
				break;
			}
			// Offsets add up along the chain: if each link has an offset of (0,0,10), the first
			// chained pattern sits at (0,0,10) and the second at (0,0,20).
			this.nextPatternOffset += this.nextPatternToSpawn.Offset;
			this.SpawnPattern(patternDefinition, this.nextPatternOffset, this.nextPatternToSpawn.OrderOfAppearanceOffset);
		}
		return null;
	}
	
	#endregion

	#region Private Methods

	private void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}

		if (disposing)
		{
			this.Definition = null;

			this.disposed = true;
		}
	}

	#endregion
}
