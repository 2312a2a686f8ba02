/*
 * OnBeginShow finds the player empire's senate through its domestic affairs department and drops
 * any earlier selection. Each refresh rebuilds the list from the law database, leaving out laws
 * the senate already has active, binds one card per law, and enables the validate button only for
 * an activatable selection. Toggling a card selects or deselects its law and refreshes;
 * double-clicking selects and validates at once. Validating posts an activate-law order for the
 * senate's empire and hides the window; cancelling only hides it.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using UnityEngine;

/// <summary>
/// Modal window that lists the laws the player's senate may vote (those not already active), lets
/// the player pick one and posts its activation.
/// </summary>
public class LawsManagementModalWindow : GuiModalWindow
{
	public Transform LawCardPrefab;

	public AgeTransform LawCardsTable;

	public AgeControlButton ValidateButton;

	private readonly List<LawDefinition> availableLaws = new List<LawDefinition>();

	/// <summary>
	/// Scratch list filled by Senate.CanActivateLaw through ref; it is shared by every check, so it
	/// is cleared before each one.
	/// </summary>
	private List<StaticString> failureFlags = new List<StaticString>();

	private LawDefinition selectedLaw;

	public Senate Senate { get; private set; }

	public IList<LawDefinition> AvailableLaws
	{
		get
		{
			// Callers get a read-only wrapper and cannot change the list that Refresh rebuilds.
			return this.availableLaws.AsReadOnly();
		}
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		DepartmentOfDomesticAffairs departmentOfDomesticAffairs = (Gui.PlayerEmpire != null) ? Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>() : null;
		this.Senate = (departmentOfDomesticAffairs != null) ? departmentOfDomesticAffairs.Senate : null;
		// A selection from an earlier showing never carries into a new one.
		this.selectedLaw = null;
	}

	protected override void Refresh()
	{
		base.Refresh();
		this.availableLaws.Clear();
		IDatabase<LawDefinition> database = Databases.GetDatabase<LawDefinition>(false);
		// With no senate or no law database, the list stays empty and neither the cards nor the
		// button are updated.
		if (this.Senate == null || database == null)
		{
			return;
		}
		foreach (LawDefinition lawDefinition in database.GetValues())
		{
			// A law is left out when any active law of the senate holds this same definition.
			if (!this.Senate.ActiveLaws.Exists(activeLaw => activeLaw.LawDefinition == lawDefinition))
			{
				this.availableLaws.Add(lawDefinition);
			}
		}
		if (this.LawCardsTable != null)
		{
			this.LawCardsTable.ReserveChildren(this.availableLaws.Count, this.LawCardPrefab, "LawCard");
			this.LawCardsTable.RefreshChildrenIList(this.availableLaws, this.BindLawCard);
		}
		if (this.ValidateButton != null)
		{
			this.failureFlags.Clear();
			// With nothing selected the button is disabled; otherwise it is enabled only when the
			// senate can activate the selected law.
			this.ValidateButton.Enable = this.selectedLaw != null && Senate.CanActivateLaw(this.Senate, this.selectedLaw, ref this.failureFlags);
		}
	}

	private void BindLawCard(AgeTransform tableItem, LawDefinition lawDefinition, int index)
	{
		LawCard lawCard = tableItem.GetComponent<LawCard>();
		if (lawCard == null)
		{
			return;
		}
		lawCard.Unbind();
		this.failureFlags.Clear();
		// The third argument is true when the senate cannot activate this law, so the card can
		// show it as unavailable.
		lawCard.Bind(Gui.GuiWrapperProviderService.GetGuiLaw(lawDefinition.Name), this.Senate, !Senate.CanActivateLaw(this.Senate, lawDefinition, ref this.failureFlags), this.gameObject, "LawsManagementModalWindow", false);
		lawCard.Toggle.State = lawDefinition == this.selectedLaw;
	}

	private void OnToggleLawCard(LawCard lawCard)
	{
		// Unchecking a card clears the selection; RefreshNow then updates the button and the other
		// cards' toggles.
		this.selectedLaw = (lawCard.GuiLaw != null && lawCard.Toggle.State) ? lawCard.GuiLaw.LawDefinition : null;
		this.RefreshNow();
	}

	private void OnDoubleClickLawCard(LawCard lawCard)
	{
		this.selectedLaw = (lawCard.GuiLaw != null) ? lawCard.GuiLaw.LawDefinition : null;
		// Validates straight away; OnValidateCb itself checks only that a law, a senate and its
		// empire are set.
		this.OnValidateCb(null);
	}

	/// <summary>
	/// The law chosen is voted: its activation goes to the server, which takes its costs.
	/// </summary>
	private void OnValidateCb(GameObject obj = null)
	{
		if (this.selectedLaw == null || this.Senate == null || this.Senate.Empire == null)
		{
			return;
		}
		// The order names the empire by index and the law by name; the ticket returned by
		// PostOrder is not used here.
		Order order = new OrderActivateLaw(this.Senate.Empire.Index, this.selectedLaw.Name);
		Ticket ticket;
		Gui.GetActivePlayerController().PostOrder(order, out ticket, null);
		// Cleared before hiding so the window holds no selection while closed.
		this.selectedLaw = null;
		Gui.GuiService.HideWindow(this, false);
	}

	protected override void OnCancelCb(GameObject obj = null)
	{
		Gui.GuiService.HideWindow(this, false);
	}
}
