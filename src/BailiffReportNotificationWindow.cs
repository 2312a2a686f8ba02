/*
 * Fills a table with one line per auction instruction of a bailiff report notification, then
 * writes totals under it. The totals count the instructions and sum saved upkeep and immediate
 * gain per resource. Amounts are merged by the resource's symbol string, so every resource appears
 * once in each total whatever the number of instructions.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyrotor.Extensions;

public class BailiffReportNotificationWindow : NotificationWindow
{
	public Transform BailiffReportLinePrefab;

	public AgeTransform BailiffReportLinesTable;

	public AgePrimitiveLabel TotalElementsLabel;

	public AgePrimitiveLabel TotalUpkeepLabel;

	public AgePrimitiveLabel TotalGainLabel;

	#region Properties
	private NotificationBailiffReport NotificationBailiffReport { get; set; }
	#endregion
	
	#region Protected methods
	protected override void Refresh()
	{
		base.Refresh();

		// Unlike the other notification windows, the cast happens after base.Refresh, so the base
		// refresh must not need this property.
		this.NotificationBailiffReport = this.GuiNotification as NotificationBailiffReport;
		Gui.AssertNotNull(this.NotificationBailiffReport);

		this.BailiffReportLinesTable.ReserveChildren(this.NotificationBailiffReport.Instructions.Count, this.BailiffReportLinePrefab, "BailiffReportLine");
		this.BailiffReportLinesTable.RefreshChildrenIList<AuctionInstruction>(this.NotificationBailiffReport.Instructions, this.BindBailiffReportLine);
		BailiffReportLinesTable.ArrangeChildren(false);

		this.TotalElementsLabel.Text = Gui.Localize("%NotificationBailiffReportTotalElementsTitle", this.NotificationBailiffReport.Instructions.Count);

		// Keyed by symbol string, not resource name: two instructions each saving 3 of the same
		// resource give one entry of 6.
		Dictionary<string, float> upkeeps = new Dictionary<string, float>();
		Dictionary<string, float> gains = new Dictionary<string, float>();
		for (int i = 0; i < this.NotificationBailiffReport.Instructions.Count; i++)
		{
			AuctionInstruction auctionInstruction = this.NotificationBailiffReport.Instructions[i];
			// Instructions may carry null upkeep or gain arrays; these add nothing to the totals.
			if (auctionInstruction.SavedUpkeep != null)
			{
				for (int j = 0; j < auctionInstruction.SavedUpkeep.Length; j++)
				{
					string symbolString = Gui.GetSymbolString(auctionInstruction.SavedUpkeep[j].ResourceName, true, false);
					if (upkeeps.ContainsKey(symbolString))
					{
						upkeeps[symbolString] += auctionInstruction.SavedUpkeep[j].Amount;
					}
					else
					{
						upkeeps[symbolString] = auctionInstruction.SavedUpkeep[j].Amount;
					}
				}
			}

			if (auctionInstruction.ImmediateGain != null)
			{
				for (int j = 0; j < auctionInstruction.ImmediateGain.Length; j++)
				{
					string symbolString = Gui.GetSymbolString(auctionInstruction.ImmediateGain[j].ResourceName, true, false);
					if (gains.ContainsKey(symbolString))
					{
						gains[symbolString] += auctionInstruction.ImmediateGain[j].Amount;
					}
					else
					{
						gains[symbolString] = auctionInstruction.ImmediateGain[j].Amount;
					}
				}
			}
		}

		// Each entry is written as a leading space, the amount formatted by the ToString(0)
		// extension, then the symbol; no resources gives an empty label. Entries follow Dictionary
		// enumeration order, which .NET does not guarantee to match insertion order.
		string upkeepText = string.Empty;
		foreach (KeyValuePair<string, float> item in upkeeps)
		{
			upkeepText += " " + item.Value.ToString(0) + item.Key;
		}
		this.TotalUpkeepLabel.Text = upkeepText;
		string gainText = string.Empty;
		foreach (KeyValuePair<string, float> item in gains)
		{
			gainText += " " + item.Value.ToString(0) + item.Key;
		}
		this.TotalGainLabel.Text = gainText;
	}

	private void BindBailiffReportLine(AgeTransform tableItem, AuctionInstruction auctionInstruction, int index)
	{
		BailiffReportNotificationLine bailiffReportNotificationLine = tableItem.GetComponent<BailiffReportNotificationLine>();
		if (bailiffReportNotificationLine != null)
		{
			// Each line is given this window's game object along with its instruction and
			// refreshes its content right after binding.
			bailiffReportNotificationLine.Bind(auctionInstruction, this.gameObject);
			bailiffReportNotificationLine.RefreshContent();
		}
	}
	#endregion
}
