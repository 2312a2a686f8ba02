/*
 * Holds what a battle play card shows: the window, slot, empires, flotilla setups and selection
 * flags given by Bind. Provider reads the bound window as a selection provider, and IsBound
 * depends only on the slot. Unbind clears the references but leaves Index, Selectable, Locked and
 * visibility as they were.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A card showing one battle play of an empire, inside the window that binds it.
/// </summary>
public class BattlePlayCard : GuiBehaviour
{
	public AgeControlToggle Toggle;

	public GuiWindow Window { get; private set; }

	public ISelectedEncounterPlayProvider Provider
	{
		get
		{
			// Null when no window is bound or when the window does not implement the interface.
			return this.Window as ISelectedEncounterPlayProvider;
		}
	}

	public GuiBattlePlaySlot GuiBattlePlaySlot { get; private set; }

	public Empire Empire { get; private set; }

	public Empire OpposingEmpire { get; private set; }

	public List<EncounterFlotillaSetup> FlotillaSetups { get; private set; }

	public int Index { get; private set; }

	public bool Selectable { get; private set; }

	public bool Locked { get; private set; }

	public GameObject Client { get; private set; }

	public bool IsBound
	{
		get
		{
			// A card bound with a null slot counts as unbound even though its other fields are
			// set.
			return this.GuiBattlePlaySlot != null;
		}
	}

	public void Bind(GuiWindow window, GuiBattlePlaySlot guiBattlePlaySlot, Empire empire, bool selectable = false, bool locked = false, int index = 0, GameObject client = null, Empire opposingEmpire = null, List<EncounterFlotillaSetup> flotillaSetups = null)
	{
		this.Window = window;
		this.GuiBattlePlaySlot = guiBattlePlaySlot;
		this.Empire = empire;
		this.Selectable = selectable;
		this.Locked = locked;
		this.Index = index;
		this.Client = client;
		this.OpposingEmpire = opposingEmpire;
		this.FlotillaSetups = flotillaSetups;
		this.AgeTransform.Visible = true;
	}

	public void Unbind()
	{
		this.Window = null;
		this.GuiBattlePlaySlot = null;
		this.Empire = null;
		this.OpposingEmpire = null;
		this.FlotillaSetups = null;
		this.Client = null;
	}
}
