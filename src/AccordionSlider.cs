/*
 * Lays out a horizontal row of AccordionSliderCard children, one per data item, with one card
 * extended at a time. Bind builds the cards through BindCard, fixes their layout and slide
 * positions, then opens the default card. Cards report clicks by SendMessage to this object, and
 * OnToggleSliderCard and OnDoubleClickSliderCard pass them on to the client window.
 * SelectSliderCard collapses the old card, expands the new one and slides the cards between them,
 * so cards 1 through ActiveCardIndex sit shifted left and the rest stay at their laid-out place.
 */
using Cyrotor;
using System;
using System.Collections.Generic;
using UnityEngine;

public class AccordionSlider : GuiBehaviour
{
	public int ActiveCardIndex
	{
		get;
		set;
	}

	public void Bind(List<IAccordionSliderCardData> cardDatas, GameObject clientWindow, int defaultActiveCard = 0)
	{
		if (cardDatas == null || cardDatas.Count == 0)
		{
			Gui.LogError("No Card Data available.");
		}
		else if (defaultActiveCard >= cardDatas.Count)
		{
			Gui.LogError("DefaultActiveCard is out of card datas bounds.");
		}
		else
		{
			this.clientWindow = clientWindow;
			this.sliderCards.Clear();
			this.cardCount = cardDatas.Count;
			// Each table item is passed to BindCard, which appends its card to sliderCards, so the
			// list order follows cardDatas.
			this.CardTable.ReserveChildren(this.cardCount, this.CardPrefab, "AccordionSliderCard");
			this.CardTable.RefreshChildrenIList<IAccordionSliderCardData>(cardDatas, new AgeTransform.RefreshTableItem<IAccordionSliderCardData>(this.BindCard));
			this.CardTable.IsTable = true;
			// Card 0 is extended before layout so ArrangeChildren spaces the row around one open
			// card; SelectSliderCard then moves from index 0 to the default.
			this.ActiveCardIndex = 0;
			this.sliderCards[this.ActiveCardIndex].Preselect();
			this.CardTable.ArrangeChildren(false);
			if (this.CenterCardTable)
			{
				this.CardTable.CenterOnParentHorizontally();
			}
			this.CardTable.IsTable = false;
			// SetupAnimations reads each card's X, so it must run after ArrangeChildren and
			// centering.
			for (int i = 0; i < this.sliderCards.Count; i++)
			{
				this.sliderCards[i].SetupAnimations();
			}
			this.SelectSliderCard(defaultActiveCard, true);
		}
	}

	public void Unbind()
	{
		for (int i = 0; i < this.sliderCards.Count; i++)
		{
			this.sliderCards[i].Unbind();
		}
		this.sliderCards.Clear();
		this.clientWindow = null;
	}

	public void SelectSliderCard(int newCardIndex, bool instant = false)
	{
		if (newCardIndex >= this.sliderCards.Count)
		{
			Gui.LogError("Trying to select a slider card with an index out of bounds.");
		}
		else
		{
			int activeCardIndex = this.ActiveCardIndex;
			if (newCardIndex != activeCardIndex)
			{
				this.ActiveCardIndex = newCardIndex;
				this.sliderCards[activeCardIndex].MinimizeCard(instant);
				this.sliderCards[newCardIndex].ExtendCard(activeCardIndex, instant);
				// Example: moving from 1 to 3 slides cards 2 and 3 left, and moving back from 3 to
				// 1 slides cards 3 and 2 right; card 0 is never moved.
				if (newCardIndex > activeCardIndex)
				{
					for (int i = activeCardIndex + 1; i <= newCardIndex; i++)
					{
						this.sliderCards[i].MoveCardLeft(instant);
					}
				}
				else
				{
					for (int j = activeCardIndex; j > newCardIndex; j--)
					{
						this.sliderCards[j].MoveCardRight(instant);
					}
				}
			}
		}
	}

	private void BindCard(AgeTransform tableItem, IAccordionSliderCardData data, int index)
	{
		AccordionSliderCard component = tableItem.GetComponent<AccordionSliderCard>();
		if (component != null)
		{
			component.Bind(data, index, this.cardCount, base.gameObject);
			this.sliderCards.Add(component);
		}
	}

	private void OnToggleSliderCard(AccordionSliderCard card)
	{
		// A click on the open card would untoggle it, so State is forced back to keep the active
		// card selected.
		if (card.Index == this.ActiveCardIndex)
		{
			card.Toggle.State = true;
		}
		else
		{
			this.SelectSliderCard(card.Index, false);
			if (this.clientWindow != null)
			{
				this.clientWindow.SendMessage("OnToggleSliderCard", card);
			}
		}
	}

	private void OnDoubleClickSliderCard(AccordionSliderCard card)
	{
		if (this.clientWindow != null)
		{
			this.clientWindow.SendMessage("OnDoubleClickSliderCard", card);
		}
	}

	public Transform CardPrefab;

	public AgeTransform CardTable;

	public bool CenterCardTable;

	private GameObject clientWindow;

	private int cardCount;

	private List<AccordionSliderCard> sliderCards = new List<AccordionSliderCard>();
}
