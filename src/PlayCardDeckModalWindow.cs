using System.Collections.Generic;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;

/// <summary>
/// The window showing the empire's deck of battle plays, opened from the play deck notifications:
/// a card for each slot of the deck and one for each play the empire holds. A play held out of the
/// deck goes into the first free slot, a slot's play goes out of the deck; when the window closes
/// on a deck that changed, the change is paid for and the next one waits the deck's delay.
/// </summary>
public class PlayCardDeckModalWindow : GuiModalWindow
{
	public AgeTransform DeckSlotsTable;

	public AgeTransform PlayCardsTable;

	public Transform BattlePlayCardPrefab;

	private EncounterPlayDefinition[] playsShown = new EncounterPlayDefinition[0];

	private DepartmentOfDefense DepartmentOfDefense
	{
		get
		{
			return Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>();
		}
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		EncounterPlayDeckSlot[] slots = this.DepartmentOfDefense.PlayDeck.Slots;
		this.playsShown = new EncounterPlayDefinition[slots.Length];
		for (int index = 0; index < slots.Length; index++)
		{
			this.playsShown[index] = slots[index].Play;
		}
	}

	protected override void OnBeginHide(bool instant)
	{
		EncounterPlayDeckSlot[] slots = this.DepartmentOfDefense.PlayDeck.Slots;
		List<OrderUpdatePlayDeck.PlayDeckSlotBindings> bindings = new List<OrderUpdatePlayDeck.PlayDeckSlotBindings>();
		bool changed = false;
		for (int index = 0; index < slots.Length; index++)
		{
			changed |= slots[index].Play != this.playsShown[index];
			if (slots[index].State == EncounterPlayDeckSlot.SlotState.Filled)
			{
				bindings.Add(new OrderUpdatePlayDeck.PlayDeckSlotBindings(index, slots[index].Play.Name));
			}
		}

		if (changed)
		{
			Gui.GetActivePlayerController().PostOrder(new OrderUpdatePlayDeck(Gui.PlayerEmpire.Index, bindings));
		}

		base.OnBeginHide(instant);
	}

	protected override void Refresh()
	{
		base.Refresh();
		DepartmentOfDefense departmentOfDefense = this.DepartmentOfDefense;
		EncounterPlayDeckSlot[] slots = departmentOfDefense.PlayDeck.Slots;
		this.DeckSlotsTable.DestroyAllChildren();
		for (int index = 0; index < slots.Length; index++)
		{
			EncounterPlayDeckSlot slot = slots[index];
			GuiBattlePlaySlot guiSlot = (slot.State == EncounterPlayDeckSlot.SlotState.Filled) ? new GuiBattlePlaySlot(Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(slot.Play)) : new GuiBattlePlaySlot(slot.State);
			BattlePlayCard card = this.DeckSlotsTable.InstantiateChild<BattlePlayCard>(this.BattlePlayCardPrefab, "DeckSlot" + index);
			card.Bind(null, guiSlot, Gui.PlayerEmpire, slot.State == EncounterPlayDeckSlot.SlotState.Filled, slot.State == EncounterPlayDeckSlot.SlotState.Locked, index, base.gameObject);
		}

		List<EncounterPlayDefinition> plays = departmentOfDefense.PlayDeckController.AvailablePlays;
		this.PlayCardsTable.DestroyAllChildren();
		for (int index = 0; index < plays.Count; index++)
		{
			BattlePlayCard card = this.PlayCardsTable.InstantiateChild<BattlePlayCard>(this.BattlePlayCardPrefab, "PlayCard" + index);
			card.Bind(null, new GuiBattlePlaySlot(Gui.GuiWrapperProviderService.GetGuiBattlePlayCard(plays[index])), Gui.PlayerEmpire, departmentOfDefense.CanPlayBeRegisteredInDeck(plays[index]), false, index, base.gameObject);
		}
	}

	private void OnSelectPlayCb(GameObject obj)
	{
		BattlePlayCard card = obj.GetComponent<BattlePlayCard>();
		if (card.Selectable)
		{
			Gui.GetActivePlayerController().PostOrder(new OrderBindPlayToDeckSlot(Gui.PlayerEmpire.Index, card.GuiBattlePlaySlot.Name, -1), this.OrderTicketRaised);
		}
	}

	private void OnSelectDeckSlotCb(GameObject obj)
	{
		BattlePlayCard card = obj.GetComponent<BattlePlayCard>();
		if (card.Selectable)
		{
			Gui.GetActivePlayerController().PostOrder(new OrderUnbindPlayFromDeckSlot(Gui.PlayerEmpire.Index, card.Index), this.OrderTicketRaised);
		}
	}

	// The deck shown again once the order that changes it is through.
	private void OrderTicketRaised(object sender, TicketRaisedEventArgs e)
	{
		this.Dirty = true;
	}
}
