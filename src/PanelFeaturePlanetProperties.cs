/*
 * Shows a planet's properties as a table of PlanetGameplayTypeItem rows: size, then type, then its
 * gameplay types. Below the table it shows the colonization status for the player empire. Bind
 * builds the name list, reserves rows, binds each row through RefreshPlanetGameplayTypeItem, lays
 * out the table and then the panel, and enforces minimumHeight.
 */
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

public class PanelFeaturePlanetProperties : GuiPanelFeature
{
	public AgePrimitiveLabel ColonizableStatusLabel;

	public Transform PlanetPropertyPrefab;

	public AgeTransform PlanetPropertiesTable;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			FailAndHide("Target is null.");
			return;
		}
		IPlanetPropertiesProvider planetPropertiesProvider = this.target as IPlanetPropertiesProvider;
		if (planetPropertiesProvider == null)
		{
			FailAndHide("Target '{0}' is not a IPlanetPropertiesProvider.", this.target);
			return;
		}
		List<StaticString> planetGameplayTypes = planetPropertiesProvider.PlanetGameplayTypes;
		// Both inserts go to index 0, so the type goes in first and the size then goes in front of
		// it. For example, [A, B] becomes [size, type, A, B].
		planetGameplayTypes.Insert(0, planetPropertiesProvider.PlanetType);
		planetGameplayTypes.Insert(0, planetPropertiesProvider.PlanetSize);
		// Reserves one row per name from the prefab before the refresh binds each row to its name
		// by index.
		PlanetPropertiesTable.ReserveChildren(planetGameplayTypes.Count, PlanetPropertyPrefab, "PlanetProperty");
		PlanetPropertiesTable.RefreshChildrenIList(planetGameplayTypes, RefreshPlanetGameplayTypeItem);
		PlanetPropertiesTable.ArrangeChildren(false);
		ColonizableStatusLabel.Text = planetPropertiesProvider.GetColonizationStatus(Gui.PlayerEmpire);
		base.AgeTransform.ArrangeChildren(false);
		// The laid-out height is raised to minimumHeight when it is smaller. For example, 30 with
		// a minimum of 48 gives 48.
		base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, minimumHeight);
	}

	/// <summary>
	/// Binds one row to a property name. A row without a PlanetGameplayTypeItem is left as it was.
	/// </summary>
	private void RefreshPlanetGameplayTypeItem(AgeTransform tableItem, StaticString planetGameplayTypeName, int index)
	{
		PlanetGameplayTypeItem component = tableItem.GetComponent<PlanetGameplayTypeItem>();
		if (component != null)
		{
			component.Bind(planetGameplayTypeName, null);
		}
	}
}
