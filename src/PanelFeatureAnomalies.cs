/*
 * Lists the target's anomalies, one table row each. Each row is titled and tinted from a
 * GuiAnomaly built on that anomaly's definition.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class PanelFeatureAnomalies : GuiPanelFeature
{
	public Transform AnomalyPrefab;

	public AgeTransform TitleLabel;

	public AgeTransform AnomaliesTable;

	/// <summary>
	/// Kept across binds; it is cleared and refilled on each Bind so the table mirrors the latest
	/// provider result.
	/// </summary>
	private List<Anomaly> anomalies = new List<Anomaly>();

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		IAnomaliesProvider anomaliesProvider = this.target as IAnomaliesProvider;
		if (anomaliesProvider == null)
		{
			FailAndHide("Target '{0}' is not a IAnomaliesProvider.", this.target);
			return;
		}
		anomalies.Clear();
		anomalies.AddRange(anomaliesProvider.GetAnomalies());
		// Rows are reserved from AnomalyPrefab before the refresh, so RefreshChildrenIList has one
		// item per anomaly to fill through RefreshAnomalyLine.
		AnomaliesTable.ReserveChildren(anomalies.Count, AnomalyPrefab, "Item");
		AnomaliesTable.RefreshChildrenIList(anomalies, RefreshAnomalyLine);
		AnomaliesTable.ArrangeChildren(false);
		base.AgeTransform.FitToLastVisibleChildVertically();
		base.AgeTransform.Height = UnityEngine.Mathf.Max(base.AgeTransform.Height, base.minimumHeight);
		// Layout runs before this check, so an empty list still sizes the row, to at least
		// minimumHeight, before it is hidden.
		base.AgeTransform.Visible = anomalies.Count > 0;
	}

	private void RefreshAnomalyLine(AgeTransform tableItem, Anomaly anomaly, int index)
	{
		AnomalyLine component = tableItem.GetComponent<AnomalyLine>();
		Gui.AssertNotNull(component);
		GuiAnomaly guiAnomaly = new GuiAnomaly(anomaly.AnomalyDefinition);
		component.Title.Text = guiAnomaly.Title;
		component.Title.TintColor = guiAnomaly.Color;
	}
}
