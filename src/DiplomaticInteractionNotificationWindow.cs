/*
 * Fills the notification's terms table from the shown notification. When it is a contract state
 * change whose contract has at least one option, the terms of the selected option are each wrapped
 * in a GuiDiplomaticTerm and bound to one table line. Any other notification, a null contract or a
 * contract with no options gives an empty list, so the table is refreshed with no lines.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows a diplomatic event between two empires with its title and description; a contract's
/// notification lists the contract's terms with their quantities.
/// </summary>
public class DiplomaticInteractionNotificationWindow : SimpleDescriptionNotificationWindow
{
	public AgeTransform TermsTable;

	public Transform NotificationTermLinePrefab;

	protected override void Refresh()
	{
		base.Refresh();
		NotificationDiplomaticContractStateChange notification = this.GuiNotification as NotificationDiplomaticContractStateChange;
		DiplomaticContract contract = (notification != null) ? notification.DiplomaticContract : null;
		List<GuiDiplomaticTerm> terms = new List<GuiDiplomaticTerm>();
		if (contract != null && contract.Options.Count > 0)
		{
			// A SelectedOptionIndex below zero, e.g. -1 with no option chosen, falls back to
			// option 0 through Mathf.Max.
			terms = contract.Options[Mathf.Max(0, contract.SelectedOptionIndex)].Terms.ConvertAll((DiplomaticTerm term) => new GuiDiplomaticTerm(term));
		}
		// Children are reserved before the refresh so that each term has a line to bind to.
		this.TermsTable.ReserveChildren(terms.Count, this.NotificationTermLinePrefab, "NotificationTermLine");
		this.TermsTable.RefreshChildrenIList(terms, this.RefreshTermLine);
	}

	private void RefreshTermLine(AgeTransform tableItem, GuiDiplomaticTerm guiTerm, int index)
	{
		tableItem.GetComponent<NotificationTermLine>().Bind(base.gameObject, guiTerm, false);
	}
}
