/*
 * Builds and binds the flotilla cards of one encounter group, at most three. Bind resizes the card
 * list to the flotilla count, resets every card, then gives each active 3D card its flotilla data,
 * slot position and color before refreshing. RefreshFlotillaCards2D then reserves one 2D overlay
 * and one fighter/bomber card per flotilla and binds them to the 3D card at the same index. Data
 * comes from the group's setup when UseSetup is set, otherwise from its live flotillas, and OnHide
 * unbinds the overlays so they release their event subscriptions and tutorial keys.
 */
using System.Collections.Generic;
using UnityEngine;

public class EncounterPlayFlotillaCardContainer : EncounterPlayShipCardContainer
{
	public Transform FlotillaCard2DPrefab;

	public AgeTransform FlotillaCard2DContainer;

	public bool HideInvalidFlotillas;

	public Transform FighterBomberPrefab;

	public AgeTransform FighterBomber2DCardGroup;

	/// <summary>
	/// Number of active cards, set in Bind and used by every later refresh.
	/// </summary>
	private int flotillaCount;

	public override void Bind(GuiWindow client, EncounterPlayScreen3D screen3D, EncounterGroup encounterGroup, EncounterGroup opposingEncounterGroup, bool mirrored, bool useSetup, EncounterPlayDefinition customPlayDefinition = null, string tutorialKeyPrefix = null)
	{
		base.Bind(client, screen3D, encounterGroup, opposingEncounterGroup, mirrored, useSetup, customPlayDefinition, tutorialKeyPrefix);
		// Capped at the three screen slots: 5 setups give 3 cards, 2 flotillas give 2.
		this.flotillaCount = Mathf.Min((!this.UseSetup) ? this.EncounterGroup.Flotillas.Length : this.EncounterGroup.Setup.FlotillaSetups.Count, 3);
		List<EncounterPlayShipItem> surplusShips = new List<EncounterPlayShipItem>();
		// Surplus cards are disabled rather than destroyed so they can be reused; their ships are
		// gathered into surplusShips, which is not read afterwards.
		if (this.shipCards.Count > this.flotillaCount)
		{
			for (int i = this.flotillaCount; i < this.shipCards.Count; i++)
			{
				surplusShips.AddRange(this.shipCards[i].AllShips);
				this.EnableShipCardAt(i, false);
			}
		}
		else if (this.shipCards.Count < this.flotillaCount)
		{
			int missingCardCount = this.flotillaCount - this.shipCards.Count;
			for (int j = 0; j < missingCardCount; j++)
			{
				this.AddShipCard();
			}
		}
		// Every card is reset, disabled surplus ones included, so none keeps ships from an earlier
		// binding.
		for (int k = 0; k < this.shipCards.Count; k++)
		{
			this.shipCards[k].ResetContent();
		}
		for (int l = 0; l < this.flotillaCount; l++)
		{
			EncounterPlayFlotillaCard3D card = this.shipCards[l] as EncounterPlayFlotillaCard3D;
			this.EnableShipCardAt(l, true);
			this.BindFlotillaCard3D(card, l);
		}
		// 3D cards are refreshed before the overlays, which take their position from each 3D
		// card's anchor point.
		this.RefreshShipCards3D();
		this.RefreshFlotillaCards2D();
	}

	public override void OnHide()
	{
		if (this.FlotillaCard2DContainer != null)
		{
			foreach (EncounterPlayFlotillaCard2D encounterPlayFlotillaCard2D in this.FlotillaCard2DContainer.GetChildren<EncounterPlayFlotillaCard2D>(true))
			{
				encounterPlayFlotillaCard2D.Unbind();
			}
		}
		base.OnHide();
	}

	public override void Refresh()
	{
		base.Refresh();
		this.RefreshFlotillaCards2D();
	}

	protected void RefreshFlotillaCards2D()
	{
		if (this.FlotillaCard2DContainer != null)
		{
			this.FlotillaCard2DContainer.ReserveChildren(this.flotillaCount, this.FlotillaCard2DPrefab, "FlotillaCard2D");
			// Each 2D child is bound to the 3D card at the same index through BindFlotillaCard2D.
			this.FlotillaCard2DContainer.RefreshChildrenIList(this.shipCards, new AgeTransform.RefreshTableItem<EncounterPlayShipCard3D>(this.BindFlotillaCard2D));
		}
		if (this.FighterBomber2DCardGroup != null)
		{
			this.FighterBomber2DCardGroup.ReserveChildren(this.flotillaCount, this.FighterBomberPrefab, "Item");
			for (int i = 0; i < this.flotillaCount; i++)
			{
				// The first flotillaCount cards are expected to be flotilla cards; the cast result
				// is used without a check.
				EncounterPlayFlotillaCard3D encounterPlayFlotillaCard3D = this.shipCards[i] as EncounterPlayFlotillaCard3D;
				EncounterFighterBomberCard2D component = this.FighterBomber2DCardGroup.Children[i].GetComponent<EncounterFighterBomberCard2D>();
				encounterPlayFlotillaCard3D.RefreshFighterBombers(component, this.UseSetup);
			}
		}
	}

	protected virtual void BindFlotillaCard3D(EncounterPlayFlotillaCard3D flotillaCard3D, int index)
	{
		// The container height is split into three equal slots and positionFraction gives a slot's
		// center: height 600 gives cards 200 tall, and fraction 0.5 puts the top at 300 - 100 =
		// 200.
		float cardHeight = base.AgeTransform.Position.height / 3f;
		float positionFraction = this.Mirrored ? EncounterPlayScreen3D.FlotillaPositionsMirrored[index] : EncounterPlayScreen3D.FlotillaPositions[index];
		flotillaCard3D.HideIfInvalid = this.HideInvalidFlotillas;
		flotillaCard3D.FlotillaData = this.GetFlotillaDataAt(this.EncounterGroup, index);
		flotillaCard3D.VisualFlotillaIndex = index + 1;
		flotillaCard3D.AgeTransform.Position = new Rect(0f, positionFraction * base.AgeTransform.Position.height - 0.5f * cardHeight, base.AgeTransform.Width, cardHeight);
		// Command points are only shown while the encounter is in its setup state.
		flotillaCard3D.ShowCommandPoints = (this.EncounterGroup.Encounter.State == EncounterState.Setup);
		// The player's own group uses its real empire color; any other group uses its
		// DisplayedEmpire's color.
		Empire empire = (this.EncounterGroup.Leader.Empire == Gui.PlayerEmpire) ? this.EncounterGroup.Leader.Empire : this.EncounterGroup.Leader.DisplayedEmpire;
		flotillaCard3D.Color = empire.Color;
		flotillaCard3D.RefreshShipItemList();
		// The opposing flotilla in the same slot supplies the range; with no opposing group or too
		// few flotillas, the range is an empty string.
		IEncounterFlotillaRequestedData flotillaDataAt = this.GetFlotillaDataAt(this.OpposingEncounterGroup, index);
		if (flotillaDataAt != null)
		{
			flotillaCard3D.OpposingFlotillaRange = (string)flotillaDataAt.FlotillaDefinition.OptimalRangeName;
		}
		else
		{
			flotillaCard3D.OpposingFlotillaRange = string.Empty;
		}
	}

	protected virtual void BindFlotillaCard2D(AgeTransform tableItem, EncounterPlayShipCard3D card3D, int index)
	{
		EncounterPlayFlotillaCard2D component = tableItem.GetComponent<EncounterPlayFlotillaCard2D>();
		if (component != null && card3D is EncounterPlayFlotillaCard3D)
		{
			EncounterPlayFlotillaCard3D encounterPlayFlotillaCard3D = card3D as EncounterPlayFlotillaCard3D;
			// The overlay is tinted with the leader's own empire color, not the DisplayedEmpire
			// color used for the 3D card.
			component.Bind(encounterPlayFlotillaCard3D.FlotillaData, encounterPlayFlotillaCard3D, this.EncounterGroup.Leader.Empire.Color, index, this.TutorialKeyPrefix);
			component.RefreshNow();
		}
	}

	private IEncounterFlotillaRequestedData GetFlotillaDataAt(EncounterGroup encounterGroup, int index)
	{
		// Returns null for a null group or an index past the end of the setups or flotillas.
		if (encounterGroup == null)
		{
			return null;
		}
		if (this.UseSetup)
		{
			if (encounterGroup.Setup.FlotillaSetups.Count > index)
			{
				return encounterGroup.Setup.FlotillaSetups[index];
			}
		}
		else if (encounterGroup.Flotillas.Length > index)
		{
			return encounterGroup.Flotillas[index];
		}
		return null;
	}
}
