/*
 * Describes what a terraformation would change: a table of planet gameplay types, per-FIDSI deltas
 * and, when the context is a colonized planet, the change in maximum population. The provider
 * supplies the type list and the delta strings. This panel orders the list, fills the table and
 * pairs each FIDSI value label with its property.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;


public class PanelFeatureTerraformationEffects : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		ITerraformationConstructibleProvider terraformationConstructibleProvider = this.target as ITerraformationConstructibleProvider;
		if (terraformationConstructibleProvider == null)
		{
			this.FailAndHide("Target '{0}' is not an ITerraformationConstructibleProvider.", new object[]
			{
				this.target
			});
			return;
		}
		List<StaticString> planetGameplayTypes = terraformationConstructibleProvider.PlanetGameplayTypes;
		// Inserting at index 0 puts the planet type first. A planet size inserted afterwards goes
		// in front of it, giving the order size, planet type, then the provider's gameplay types.
		if (!StaticString.IsNullOrEmpty(terraformationConstructibleProvider.PlanetType))
		{
			planetGameplayTypes.Insert(0, terraformationConstructibleProvider.PlanetType);
		}
		// Without a colonized-planet context, the population group is hidden and the FIDSI deltas
		// below are requested with a null planet.
		ColonizedPlanet colonizedPlanet = context as ColonizedPlanet;
		if (colonizedPlanet != null)
		{
			planetGameplayTypes.Insert(0, colonizedPlanet.Planet.Size);
			this.PlanetPopulationGroup.Visible = true;
			this.MaxPopulationLabel.Text = terraformationConstructibleProvider.GetPopulationDelta(colonizedPlanet);
		}
		else
		{
			this.PlanetPopulationGroup.Visible = false;
		}
		this.PlanetPropertiesTable.ReserveChildren(planetGameplayTypes.Count, this.PlanetPropertyPrefab, "PlanetProperty");
		this.PlanetPropertiesTable.RefreshChildrenIList<StaticString>(planetGameplayTypes, new AgeTransform.RefreshTableItem<StaticString>(this.RefreshPlanetGameplayTypeItem));
		this.PlanetPropertiesTable.ArrangeChildren(false);
		this.FidsiEnumerator.LoadTerraformation(null, AgeTooltipAnchorMode.Right);
		IEnumerable<ValueDuplet> children = this.FidsiEnumerator.FidsiGroup.GetChildren<ValueDuplet>(true);
		// Children are matched to FidsiProperties by position, so the enumerator's group must list
		// its ValueDuplet children in the same order and count as its properties.
		int propertyIndex = 0;
		foreach (ValueDuplet valueDuplet in children)
		{
			valueDuplet.Value.Text = terraformationConstructibleProvider.GetFidsiDelta(colonizedPlanet, this.FidsiEnumerator.FidsiProperties[propertyIndex++]);
		}
		base.AgeTransform.ArrangeChildren(false);
		base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, this.minimumHeight);
	}

	/// <summary>
	/// Rows whose object lacks a PlanetGameplayTypeItem component are left as they are.
	/// </summary>
	private void RefreshPlanetGameplayTypeItem(AgeTransform tableItem, StaticString planetGameplayTypeName, int index)
	{
		PlanetGameplayTypeItem component = tableItem.GetComponent<PlanetGameplayTypeItem>();
		if (component != null)
		{
			component.Bind(planetGameplayTypeName, null);
		}
	}

	public Transform PlanetPropertyPrefab;

	public AgeTransform PlanetPropertiesTable;

	public FidsiEnumerator FidsiEnumerator;

	public AgeTransform PlanetPopulationGroup;

	public AgePrimitiveLabel MaxPopulationLabel;
}
