/*
 * Lists the ships damaged by an ion wave. When the player's empire caused the wave, Refresh
 * gathers from its DepartmentOfDefense every IonWaveReport at the notification's game node and
 * sums their damaged ships. Otherwise it uses the base class's Report as the player's own single
 * report. Each gathered report becomes one table line, and the label gives the total with a
 * singular or plural ship word.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;
using UnityEngine;

public class IonWaveReportNotificationWindow : DamageReportNotificationWindow
{
	public AgePrimitiveLabel ShipsLabel;

	public Transform ShipLineItemPrefab;

	public AgeTransform ShipLinesTable;

	/// <summary>
	/// Records which side the player is on; each line receives its inverse, true for the
	/// instigator.
	/// </summary>
	private bool isVictim;

	private List<IonWaveReport> ionWaveReports = new List<IonWaveReport>();

	protected override void OnEndHide()
	{
		base.OnEndHide();
		// Releases the tooltip data held by each line when the window hides.
		DestroyedShipInfoItem[] componentsInChildren = this.ShipLinesTable.GetComponentsInChildren<DestroyedShipInfoItem>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].AgeTransform.AgeTooltip.ReleaseData();
		}
	}

	protected override void Refresh()
	{
		base.Refresh();
		NotificationIonWaveReport notificationIonWaveReport = this.GuiNotification as NotificationIonWaveReport;
		Gui.AssertNotNull(notificationIonWaveReport);
		// Cleared on every refresh so reports from earlier refreshes do not add extra lines.
		this.ionWaveReports.Clear();
		string descriptionKey = string.Empty;
		int damagedShipCount = 0;
		if (notificationIonWaveReport.MyEmpireIndex == notificationIonWaveReport.InstigatorEmpireIndex)
		{
			descriptionKey = "%NotificationIonWaveReportAllShipsDescription";
			this.isVictim = false;
			Empire empire = Gui.GuiWrapperProviderService.GetGuiEmpire(notificationIonWaveReport.InstigatorEmpireIndex).Empire;
			DepartmentOfDefense agency = empire.GetAgency<DepartmentOfDefense>();
			foreach (DamageReport damageReport in agency.GetDamageReports())
			{
				IonWaveReport ionWaveReport = damageReport as IonWaveReport;
				if (ionWaveReport != null)
				{
					// Reports are matched by node GUID. For example, two matching reports with 2
					// and 3 damaged ships give a count of 5 and two lines.
					if (ionWaveReport.GameNode.GUID == notificationIonWaveReport.GameNode.GUID)
					{
						damagedShipCount += ionWaveReport.DamagedShips.Count;
						this.ionWaveReports.Add(ionWaveReport);
					}
				}
			}
		}
		else
		{
			IonWaveReport victimReport = this.Report as IonWaveReport;
			descriptionKey = "%NotificationIonWaveReportShipsDescription";
			this.isVictim = true;
			// The victim path treats Report as an IonWaveReport and shows exactly one line.
			damagedShipCount = victimReport.DamagedShips.Count;
			this.ionWaveReports.Add(victimReport);
		}
		this.ShipLinesTable.ReserveChildren(this.ionWaveReports.Count, this.ShipLineItemPrefab, "Item");
		this.ShipLinesTable.RefreshChildrenIList<IonWaveReport>(this.ionWaveReports, new AgeTransform.RefreshTableItem<IonWaveReport>(this.RefreshShipLineItem));
		this.ShipLinesTable.ArrangeChildren(false);
		// A count of exactly 1 uses the singular ship word; 0 or more than 1 uses the plural.
		this.ShipsLabel.Text = Gui.Localize(descriptionKey, new object[]
		{
			damagedShipCount,
			Gui.Localize((damagedShipCount != 1) ? "%ClassShipMultipleTitle" : "%ClassShipTitle")
		});
	}

	private void RefreshShipLineItem(AgeTransform tableItem, IonWaveReport ionWaveReport, int index)
	{
		DamagedShipLineItem component = tableItem.GetComponent<DamagedShipLineItem>();
		if (component != null)
		{
			component.Refresh(ionWaveReport.DamagedShips, ionWaveReport.EmpireIndex, !this.isVictim);
		}
	}
}
