/*
 * Shows the traitor actions available for a colonized star system as a table of action items, and
 * toggles an action on click. Load gathers every system-traitors action definition from the entity
 * action database. Bind loads them if needed, binds each item to the system and subscribes to
 * treasury resource changes; Unbind undoes both. The table is rebuilt on resource changes and
 * whenever a posted order is processed.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class TraitorsGroup : GuiBehaviour
{
	public AgeTransform ActionsTable;

	public Transform ActionPrefab;

	private ColonizedStarSystem colonizedStarSystem;

	/// <summary>
	/// Built by Load and reused by every Refresh; Refresh reads its Length, so Load must run first.
	/// </summary>
	private GuiSystemTraitorsAction[] traitorActions;

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	public void Load()
	{
		List<GuiSystemTraitorsAction> list = new List<GuiSystemTraitorsAction>();
		IDatabase<EntityActionDefinition> database = Databases.GetDatabase<EntityActionDefinition>(false);
		Game.AssertNotNull(database);
		foreach (EntityActionDefinition actionDefinition in database)
		{
			if (actionDefinition is SystemTraitorsActionDefinition entityActionDefinition)
			{
				list.Add(new GuiSystemTraitorsAction(entityActionDefinition));
			}
		}
		traitorActions = list.ToArray();
	}

	public void Bind(ColonizedStarSystem colonizedStarSystem)
	{
		// Unbinding the previous system first removes the earlier treasury subscription, so
		// rebinding does not attach a second handler.
		if (this.colonizedStarSystem != null)
		{
			Unbind();
		}
		if (traitorActions == null)
		{
			Load();
		}
		this.colonizedStarSystem = colonizedStarSystem;
		// Refresh runs before the treasury is looked up; it reads only the stored system and the
		// action list.
		Refresh();
		departmentOfTheTreasury = colonizedStarSystem.Empire.GetAgency<DepartmentOfTheTreasury>();
		Gui.AssertNotNull(departmentOfTheTreasury);
		departmentOfTheTreasury.ResourcePropertyChange += DepartmentOfTheTreasury_ResourcePropertyChange;
	}

	public void Refresh()
	{
		ActionsTable.ReserveChildren(traitorActions.Length, ActionPrefab.transform, "TraitorSuppressionActionItem");
		ActionsTable.RefreshChildrenArray(traitorActions, RefreshTraitorSuppressionActionItem);
		ActionsTable.ArrangeChildren();
		base.AgeTransform.ArrangeChildren();
		// The whole group hides when no action item is visible.
		base.AgeTransform.Visible = ActionsTable.GetVisibleChildrenCount() > 0;
	}

	public void Unbind()
	{
		if (departmentOfTheTreasury != null)
		{
			departmentOfTheTreasury.ResourcePropertyChange -= DepartmentOfTheTreasury_ResourcePropertyChange;
			departmentOfTheTreasury = null;
		}
		// Every action item under the table is unbound before the system reference is cleared.
		SystemTraitorsActionItem[] componentsInChildren = ActionsTable.GetComponentsInChildren<SystemTraitorsActionItem>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].Unbind();
		}
		colonizedStarSystem = null;
	}

	private void RefreshTraitorSuppressionActionItem(AgeTransform tableItem, GuiSystemTraitorsAction action, int index)
	{
		SystemTraitorsActionItem systemTraitorsActionItem = tableItem.GetComponent<SystemTraitorsActionItem>();
		if (systemTraitorsActionItem != null)
		{
			systemTraitorsActionItem.Bind(colonizedStarSystem, action);
			systemTraitorsActionItem.Tooltip.Anchor = base.AgeTransform;
		}
	}

	private void OnClickTraitorAction(StaticString actionDefinitionName)
	{
		DepartmentOfLabour agency = colonizedStarSystem.Empire.GetAgency<DepartmentOfLabour>();
		Gui.AssertNotNull(agency);
		EntityActionDefinition entityActionDefinition = EntityActionDefinition.GetEntityActionDefinition(actionDefinitionName);
		Gui.AssertNotNull(entityActionDefinition);
		// Clicking toggles the action: one already present for this system and definition is
		// cancelled; otherwise a new one is ordered on the system's GUID. Both kinds of order
		// refresh the table once processed.
		if (agency.GetEntityActionByEntityAndDefinition(colonizedStarSystem, entityActionDefinition) is EntityAction entityAction)
		{
			OrderCancelEntityAction cancelActionOrder = new OrderCancelEntityAction(colonizedStarSystem.Empire.Index, entityAction.Id, false);
			Gui.GetActivePlayerController().PostOrder(cancelActionOrder, OnOrderProcessed);
		}
		else
		{
			OrderEntityAction startActionOrder = new OrderEntityAction(colonizedStarSystem.Empire.Index, actionDefinitionName, colonizedStarSystem.GUID);
			Gui.GetActivePlayerController().PostOrder(startActionOrder, OnOrderProcessed);
		}
	}

	private void OnOrderProcessed(object sender, TicketRaisedEventArgs e)
	{
		Refresh();
	}

	private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		Refresh();
	}
}
