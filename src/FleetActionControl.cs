/*
 * The base for fleet action controls. It resolves an entity action definition by name, binds to a
 * fleet, and derives visibility, enablement and tooltip from whether the action can run. Load must
 * precede Bind, which uses the item and definition it sets; Refresh and PostRefresh follow, then
 * Unbind and Unload. CanBeExecuted fills the shared failureInfos list, which the tooltip and
 * SetEnable then read. Starting or cancelling an action posts an order through the active player
 * controller.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using UnityEngine;
public abstract class FleetActionControl : GuiBehaviour
{
	protected FleetActionItem fleetActionItem;

	protected string tutorialKey;

	private GuiHighlightBaseTarget highlightTarget;

	private GuiTutorialDisablerTarget disablerTarget;

	/// <summary>
	/// Cleared at the start of each check and read afterwards by the tooltip and SetEnable, so it
	/// holds only the latest check's failures.
	/// </summary>
	protected List<FailureInfo> failureInfos = new List<FailureInfo>();

	public virtual EntityActionDefinition EntityActionDefinition
	{
		get;
		private set;
	}

	protected virtual Empire PlayerEmpire
	{
		get;
		set;
	}

	protected Fleet Fleet
	{
		get;
		set;
	}

	protected virtual IGameEntity Entity
	{
		get
		{
			return Fleet;
		}
		set
		{
			Game.Assert(value == null || value is Fleet);
			Fleet = (value as Fleet);
		}
	}

	public virtual void Load(StaticString actionDefinitionName)
	{
		fleetActionItem = GetComponent<FleetActionItem>();
		fleetActionItem.ToggleButtonBlink(false);
		EntityActionDefinition = global::EntityActionDefinition.GetEntityActionDefinition(actionDefinitionName);
		Game.AssertNotNull(EntityActionDefinition);
		fleetActionItem.IconImage.Image = Gui.GetTexture(EntityActionDefinition.Name, Gui.ImageSize.Small);
		highlightTarget = GetComponent<GuiHighlightBaseTarget>();
		if (highlightTarget != null)
		{
			highlightTarget.Specify(actionDefinitionName);
		}
		disablerTarget = GetComponent<GuiTutorialDisablerTarget>();
		if (disablerTarget != null)
		{
			// Registered as the disabler's refresh callback. Refresh goes through the disabler
			// whenever one is present.
			disablerTarget.OnRefresh = Disabler_OnRefresh;
		}
	}

	public virtual void Unload()
	{
		if (highlightTarget != null)
		{
			highlightTarget.Unregister();
		}
		// After this the definition is null, so Load must run again before Bind or Refresh.
		EntityActionDefinition = null;
	}

	public virtual void Bind(IGameEntity entity, Empire playerEmpire)
	{
		Entity = entity;
		PlayerEmpire = playerEmpire;
		fleetActionItem.ExecutionStockGroup.Visible = false;
		fleetActionItem.DurationGroup.Visible = false;
		if (disablerTarget != null)
		{
			disablerTarget.Specify(EntityActionDefinition.Name);
		}
	}

	public virtual void Unbind()
	{
		if (disablerTarget != null)
		{
			disablerTarget.Unregister();
		}
		Entity = null;
		RemoveTutorialKeyIFN();
	}

	public void Refresh()
	{
		if (disablerTarget != null)
		{
			disablerTarget.Refresh();
		}
		else
		{
			DoRefresh();
		}
	}

	public virtual void PostRefresh()
	{
		Gui.AssertNotNull(EntityActionDefinition);
		// The tutorial key is held only while the control is visible and enabled; any other state
		// removes it.
		if (base.AgeTransform.Visible && fleetActionItem.IsEnabled)
		{
			AddTutorialKeyIFN();
		}
		else
		{
			RemoveTutorialKeyIFN();
		}
	}

	protected virtual void DoRefresh()
	{
		failureInfos.Clear();
		// A running action keeps the control enabled even when it cannot be started again.
		// GetEntityAction is consulted only when CanBeExecuted returns false.
		bool isEnabled = CanBeExecuted() || GetEntityAction() != null;
		bool isDiscarded = false;
		foreach (FailureInfo failureInfo in failureInfos)
		{
			// A Discard flag hides the control, while the tooltip and enablement are still
			// updated.
			if (failureInfo.Flag == "Discard")
			{
				isDiscarded = true;
				break;
			}
		}
		base.AgeTransform.Visible = !isDiscarded;
		RefreshTooltip();
		fleetActionItem.SetEnable(isEnabled, failureInfos);
	}

	protected virtual void RefreshTooltip()
	{
		if (!(base.AgeTransform.AgeTooltip == null))
		{
			GuiEntityAction target = new GuiEntityAction(EntityActionDefinition, GuiEntityAction.ActionCategory.CategoryFleetAction);
			base.AgeTransform.AgeTooltip.Target = target;
			base.AgeTransform.AgeTooltip.Context = Entity;
			base.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(Gui.GetDescription(EntityActionDefinition.Name), failureInfos, Gui.Rounding.Ceil);
		}
	}

	protected virtual void StartEntityAction()
	{
		EntityActionContext entityActionContext = BuildEntityActionContext();
		// A null context is accepted only for definitions that do not need one. The default
		// BuildEntityActionContext returns null, so nothing is posted for context-needing actions
		// unless a subclass builds a context.
		if (entityActionContext != null || !EntityActionDefinition.IsContextNeeded)
		{
			if (EntityActionDefinition.CanBeExecuted(Fleet, entityActionContext, failureInfos))
			{
				IPlayerControllerRepositoryService playerControllerService = Services.GetService<IPlayerControllerRepositoryService>();
				Game.AssertNotNull(playerControllerService);
				// Issued under PlayerEmpire's index. OnTicketRaised, which is empty here, receives
				// the ticket for subclasses to react to.
				Order order = new OrderEntityAction(PlayerEmpire.Index, EntityActionDefinition, Fleet, entityActionContext);
				playerControllerService.ActivePlayerController.PostOrder(order, this.OnTicketRaised);
				Gui.PlaySound(3860319225u);
			}
		}
	}

	protected virtual void OnTicketRaised(object sender, TicketRaisedEventArgs e)
	{
	}

	protected virtual void CancelEntityAction(EntityAction entityAction)
	{
		Order order = new OrderCancelEntityAction(entityAction.Initiator.EmpireIndex, entityAction.Id);
		Gui.GetActivePlayerController().PostOrder(order);
		Gui.PlaySound(1107245271u);
	}

	protected virtual bool CanBeExecuted()
	{
		failureInfos.Clear();
		Gui.AssertNotNull(Entity);
		// Checks run in this order and stop at the first failure: definition rules, then costs
		// against the entity as cost context, then the fleet's presence.
		if (!EntityActionDefinition.CanBeExecuted(Fleet, failureInfos))
		{
			return false;
		}
		ICostResolutionContext costResolutionContext = Entity as ICostResolutionContext;
		if (!CheckCosts(EntityActionDefinition.Costs, costResolutionContext))
		{
			FailureInfo.Add(FailureFlags.CannotAfford, EntityActionDefinition.Costs, costResolutionContext, failureInfos);
			return false;
		}
		if (Fleet == null)
		{
			return false;
		}
		return true;
	}

	protected virtual EntityAction GetEntityAction()
	{
		if (Entity == null)
		{
			return null;
		}
		// Searches the active player's empire, not PlayerEmpire, for an action initiated by this
		// entity's GUID with this definition. The first match wins.
		DepartmentOfLabour departmentOfLabour = (Gui.GetActivePlayerController().Empire as Empire).GetAgency<DepartmentOfLabour>();
		for (int i = 0; i < departmentOfLabour.EntityActions.Count; i++)
		{
			EntityAction entityAction = departmentOfLabour.EntityActions[i];
			if (entityAction.Initiator != null && entityAction.Initiator.GUID == Entity.GUID && entityAction.Definition == EntityActionDefinition)
			{
				return entityAction;
			}
		}
		return null;
	}

	protected virtual EntityActionContext BuildEntityActionContext(List<FailureInfo> failureInfos = null)
	{
		return null;
	}

	protected virtual bool CheckCosts(ICost[] costs, ICostResolutionContext costResolutionContext, KeyValuePair<StaticString, object>[] interpreterVariables = null)
	{
		// Missing costs or a missing context count as affordable. Otherwise, the first
		// unaffordable cost returns false.
		if (costResolutionContext != null && costs != null)
		{
			for (int i = 0; i < costs.Length; i++)
			{
				ICost cost = costs[i];
				if (!DepartmentOfTheTreasury.CanAffordCost(costResolutionContext, EntityActionDefinition, cost, interpreterVariables))
				{
					return false;
				}
			}
		}
		return true;
	}

	protected void AddTutorialKeyIFN()
	{
		// A key already held is left alone, so repeated PostRefresh calls do not add it twice. A
		// definition named Foo yields FleetsScreen_Foo.
		if (!string.IsNullOrEmpty(tutorialKey))
		{
			return;
		}
		Gui.AssertNotNull(EntityActionDefinition);
		ITutorialManagementService service = Services.GetService<ITutorialManagementService>();
		Gui.AssertNotNull(service);
		tutorialKey = $"FleetsScreen_{EntityActionDefinition.Name}";
		service.AddKey(tutorialKey);
	}

	protected void RemoveTutorialKeyIFN()
	{
		if (!string.IsNullOrEmpty(tutorialKey))
		{
			ITutorialManagementService service = Services.GetService<ITutorialManagementService>();
			// Without the service the key is kept, so a later call can still remove it.
			if (service != null)
			{
				service.RemoveKey(tutorialKey);
				tutorialKey = null;
			}
		}
	}

	private void Disabler_OnRefresh(out AgeTransform transform, out AgeTooltip tooltip)
	{
		transform = base.AgeTransform;
		tooltip = transform.AgeTooltip;
		DoRefresh();
	}
}
