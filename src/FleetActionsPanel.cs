/*
 * Creates one item per configured fleet action button whose control type is a FleetActionControl.
 * It keeps those controls bound to the first selected garrison of the parent FleetsScreen when
 * that garrison is a fleet. Bind swaps the control bindings and the owning empire's
 * DepartmentOfDefense subscription together, and unloading and hiding bind null first.
 */
using System;
using System.ComponentModel;
using UnityEngine;

/// <summary>
/// The fleets screen's panel of actions the selected fleets can take: one item a fleet action
/// button of the screen's GUI data, with the button or toggle that its data names.
/// </summary>
public class FleetActionsPanel : GuiPanel
{
	public AgeTransform FleetActionsTable;

	public Transform FleetActionItemPrefab;

	private Fleet fleet;

	private DepartmentOfDefense departmentOfDefense;

	public override void Load()
	{
		base.Load();
		foreach (FleetsScreenGuiElement.FleetActionButton button in FleetsScreen.FleetsScreenGuiElement.FleetActionButtons)
		{
			// Type.GetType yields null for a name it cannot resolve, so buttons with no control,
			// an unknown type or a type that is not a FleetActionControl get no item.
			Type control = (button.Control != null) ? Type.GetType(button.Control) : null;
			if (control != null && typeof(FleetActionControl).IsAssignableFrom(control))
			{
				GameObject item = this.FleetActionsTable.InstantiateChild(this.FleetActionItemPrefab, button.XmlSerializableActionDefinitionName).gameObject;
				item.AddComponent<GuiHighlightBaseTarget>().BaseName = "FleetsScreen_{0}";
				((FleetActionControl)item.AddComponent(control)).Load(button.ActionDefinitionName);
			}
		}
	}

	public override void Unload()
	{
		this.Bind(null);
		foreach (FleetActionControl control in this.FleetActionsTable.GetChildren<FleetActionControl>(true))
		{
			control.Unload();
		}

		this.FleetActionsTable.DestroyAllChildren();
		base.Unload();
	}

	protected override void Refresh()
	{
		base.Refresh();
		FleetsScreen screen = base.GetComponentInParent<FleetsScreen>();
		// An empty selection, or a first garrison that is not a Fleet, binds null and hides every
		// control.
		this.Bind((screen.SelectedGarrisons.Count > 0) ? (screen.SelectedGarrisons[0] as Fleet) : null);
		foreach (FleetActionControl control in this.FleetActionsTable.GetChildren<FleetActionControl>(true))
		{
			if (this.fleet != null)
			{
				control.Refresh();
				control.PostRefresh();
			}
		}
	}

	protected override void OnBeginHide(bool instant)
	{
		this.Bind(null);
		base.OnBeginHide(instant);
	}

	private void Bind(Fleet fleet)
	{
		// Binding the fleet that is already bound returns early, so each Refresh does not unbind
		// and rebind every control.
		if (fleet == this.fleet)
		{
			return;
		}

		if (this.departmentOfDefense != null)
		{
			this.departmentOfDefense.FleetsCollectionChange -= this.DepartmentOfDefense_FleetsCollectionChange;
			this.departmentOfDefense = null;
		}

		foreach (FleetActionControl control in this.FleetActionsTable.GetChildren<FleetActionControl>(true))
		{
			if (this.fleet != null)
			{
				control.Unbind();
			}

			if (fleet != null)
			{
				control.Bind(fleet, Gui.PlayerEmpire);
			}

			control.AgeTransform.Visible = fleet != null;
		}

		this.fleet = fleet;
		// A fleet without an empire gets no subscription, so its removal will not unbind it.
		if (fleet != null && fleet.Empire != null)
		{
			this.departmentOfDefense = fleet.Empire.GetAgency<DepartmentOfDefense>();
			this.departmentOfDefense.FleetsCollectionChange += this.DepartmentOfDefense_FleetsCollectionChange;
		}
	}

	// A fleet merged away or destroyed leaves its buttons at once: they listen to the systems around it.
	private void DepartmentOfDefense_FleetsCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		// Removals of other fleets are ignored; Bind(null) hides the controls and drops the
		// subscription.
		if (e.Action == CollectionChangeAction.Remove && e.Element == this.fleet)
		{
			this.Bind(null);
		}
	}
}
