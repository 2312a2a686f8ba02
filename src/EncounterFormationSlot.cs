/*
 * A placed formation slot that either takes a ship itself or is replaced by substitution slots
 * built from a substitution pattern, so the slots form a tree. GetSlotInHierarchyForShipSize walks
 * that tree depth first, and builds substitutes the first time a slot cannot take the requested
 * size directly. A slot can take a ship only while SubstitutionSlots is null; once substitutes
 * exist, only they can.
 */
using System;

using UnityEngine;

public class EncounterFormationSlot : IDisposable
{
	#region Fields

	private bool disposed;

	public bool IsUsed { get; set; }

	/// <summary>
	/// Substitution slots use the parent's Position as their offset. A parent at (1,0,10) with a
	/// child defined at (0.5,0,0) puts the child at (1.5,0,10).
	/// </summary>
	public Vector3 Position
	{
		get
		{
			return this.Offset + this.Definition.Position;
		}
	}

	public Vector3 Offset { get; private set; }
	public int OrderOfAppearance { get; private set; }
	public int ModuleOrderOfAppearanceOffset { get; private set; }

	#endregion

	#region Constructors and Finalizer

	public EncounterFormationSlot(EncounterFormationSlotDefinition definition) : this(definition, Vector3.zero, 0, 0) { }

	public EncounterFormationSlot(EncounterFormationSlotDefinition definition, Vector3 offset, int orderOfAppearance, int moduleOrderOfAppearanceOffset)
	{
		if (definition == null)
		{
			throw new ArgumentNullException("definition");
		}

		this.Definition = definition;
		this.IsUsed = false;
		this.SubstitutionSlots = null;
		this.Offset = offset;
		this.OrderOfAppearance = orderOfAppearance;
		this.ModuleOrderOfAppearanceOffset = moduleOrderOfAppearanceOffset;
	}

	#endregion

	#region Properties

	public EncounterFormationSlotDefinition Definition { get; private set; }
	public EncounterFormationSlot[] SubstitutionSlots { get; private set; }

	#endregion

	#region Methods

	public void Dispose()
	{
		this.Dispose(true);
	}

	/// <summary>
	/// True for an unused slot with no substitutes, or when some substitute further down is free.
	/// An empty substitute array makes this false from then on.
	/// </summary>
	public bool CanWelcomeShipInHierarchy()
	{
		if (this.IsUsed)
		{
			return false;
		}
		if (this.SubstitutionSlots == null)
		{
			return true;
		}
		for (int i = 0; i < this.SubstitutionSlots.Length; i++)
		{
			var slot = this.SubstitutionSlots[i];
			if (slot.CanWelcomeShipInHierarchy())
			{
				return true;
			}
		}
		return false;
	}

	public bool CanWelcomeShipSize(Cyrotor.StaticString shipSize)
	{
		if (this.IsUsed || this.SubstitutionSlots != null)
		{
			return false;
		}
		if (this.Definition.ShipSize == shipSize)
		{
			return true;
		}
		return false;
	}

	public EncounterFormationSlot GetSlotInHierarchyForShipSize(Cyrotor.StaticString shipSize, EncounterFormation formation)
	{
		if (!this.CanWelcomeShipInHierarchy())
		{
			return null;
		}
		if (this.CanWelcomeShipSize(shipSize))
		{
			return this;
		}
		// Building the substitutes is not undone when none of them matches, so the slot stays
		// split for later searches.
		if (this.SubstitutionSlots == null)
		{
			EncounterFormationPatternDefinition substitutionPattern = formation.Definition.GetSubstitutionPatternForSlotDefinition(this.Definition, shipSize);

			if (substitutionPattern == null)
			{
				return null;
			}
			this.BuildSubstitutionSlots(substitutionPattern);
		}
		if (this.SubstitutionSlots != null)
		{
			for (int i = 0; i < this.SubstitutionSlots.Length; i++)
			{
				EncounterFormationSlot slot = this.SubstitutionSlots[i];
				var slotInHierarchyForShipSize = slot.GetSlotInHierarchyForShipSize(shipSize, formation);
				if (slotInHierarchyForShipSize != null)
				{
					return slotInHierarchyForShipSize;
				}
			}
		}
		return null;
	}

	public void BuildSubstitutionSlots(EncounterFormationPatternDefinition patternDefinition)
	{
		if (patternDefinition == null || patternDefinition.Slots == null)
		{
			return;
		}
		// Substitutes take this slot's order of appearance and module offset, not values from
		// their own definitions.
		this.SubstitutionSlots = new EncounterFormationSlot[patternDefinition.Slots.Length];
		for (int i = 0; i < patternDefinition.Slots.Length; i++)
		{
			this.SubstitutionSlots[i] = new EncounterFormationSlot(patternDefinition.Slots[i], this.Position, this.OrderOfAppearance, this.ModuleOrderOfAppearanceOffset);
		}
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
			if (this.SubstitutionSlots != null)
			{
				for (int i = 0; i < this.SubstitutionSlots.Length; i++)
				{
					this.SubstitutionSlots[i].Dispose();
					this.SubstitutionSlots[i] = null;
				}
				this.SubstitutionSlots = null;
			}
			this.disposed = true;
		}
	}

	#endregion
}
