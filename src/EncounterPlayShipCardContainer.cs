/*
 * Binds one group's side of a battle screen, together with its opponent, mirroring and setup flag,
 * and keeps the ship cards it instantiated from a prefab. Refresh asks every card to lay out its
 * ships again, and OnHide empties each card's content.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Holds the ship cards one group shows on a battle screen, on the left or (mirrored) the right.
/// </summary>
public class EncounterPlayShipCardContainer : GuiBehaviour
{
	public Transform ShipCard3DPrefab;

	protected List<EncounterPlayShipCard3D> shipCards = new List<EncounterPlayShipCard3D>();

	public GuiWindow Client { get; private set; }

	public EncounterPlayDefinition CustomPlayDefinition { get; private set; }

	public EncounterGroup EncounterGroup { get; private set; }

	public bool Mirrored { get; private set; }

	public EncounterGroup OpposingEncounterGroup { get; private set; }

	public EncounterPlayScreen3D Screen3D { get; private set; }

	public string TutorialKeyPrefix { get; private set; }

	public bool UseSetup { get; private set; }

	/// <summary>
	/// Only stores the context; nothing is laid out until Refresh is called.
	/// </summary>
	public virtual void Bind(GuiWindow client, EncounterPlayScreen3D screen3D, EncounterGroup encounterGroup, EncounterGroup opposingEncounterGroup, bool mirrored, bool useSetup, EncounterPlayDefinition customPlayDefinition = null, string tutorialKeyPrefix = null)
	{
		this.Client = client;
		this.Screen3D = screen3D;
		this.EncounterGroup = encounterGroup;
		this.OpposingEncounterGroup = opposingEncounterGroup;
		this.Mirrored = mirrored;
		this.UseSetup = useSetup;
		this.CustomPlayDefinition = customPlayDefinition;
		this.TutorialKeyPrefix = tutorialKeyPrefix;
	}

	public virtual void OnHide()
	{
		for (int i = 0; i < this.shipCards.Count; i++)
		{
			this.shipCards[i].ResetContent();
		}
	}

	public virtual void Refresh()
	{
		this.RefreshShipCards3D();
	}

	protected void AddShipCard()
	{
		// With no prefab, or a prefab without a ship card component, nothing is added, so
		// shipCards can hold fewer cards than there were calls.
		Transform cardTransform = (this.ShipCard3DPrefab != null) ? Object.Instantiate<Transform>(this.ShipCard3DPrefab, this.transform) : null;
		EncounterPlayShipCard3D card = (cardTransform != null) ? cardTransform.GetComponent<EncounterPlayShipCard3D>() : null;
		if (card != null)
		{
			this.shipCards.Add(card);
		}
	}

	protected void EnableShipCardAt(int index, bool enable)
	{
		if (index < 0 || index >= this.shipCards.Count)
		{
			return;
		}

		// Setting Hidden makes the card's Refresh skip layout while the card is not visible.
		this.shipCards[index].Hidden = !enable;
		this.shipCards[index].AgeTransform.Visible = enable;
	}

	/// <summary>
	/// True when at least one card laid its ships out again.
	/// </summary>
	protected virtual bool RefreshShipCards3D()
	{
		bool result = false;
		for (int i = 0; i < this.shipCards.Count; i++)
		{
			// The non-short-circuit |= makes every card refresh, even after an earlier card
			// returned true.
			result |= this.shipCards[i].Refresh(false);
		}

		return result;
	}
}
