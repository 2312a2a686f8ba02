/*
 * Turns a fleet action control into an on/off toggle whose state mirrors whether this fleet's
 * entity action is running. Switching it on starts the action, and switching it off cancels it.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;
public abstract class FleetActionToggle : FleetActionControl
{
	public override void Load(StaticString actionDefinitionName)
	{
		base.Load(actionDefinitionName);
		base.fleetActionItem.Toggle.Visible = true;
		base.fleetActionItem.Button.Visible = false;
	}

	public override void Bind(IGameEntity entity, Empire playerEmpire)
	{
		base.Bind(entity, playerEmpire);
		base.fleetActionItem.OnGoingGroup.Visible = true;
	}

	public override void PostRefresh()
	{
		base.PostRefresh();
		if (!string.IsNullOrEmpty(tutorialKey))
		{
			// Once the action is running, the tutorial key added by the base is removed again.
			EntityAction entityAction = GetEntityAction();
			if (entityAction != null)
			{
				RemoveTutorialKeyIFN();
			}
		}
	}

	protected override void DoRefresh()
	{
		base.DoRefresh();
		EntityAction entityAction = GetEntityAction();
		// While the action runs, the failures from the base check are cleared, the tooltip is
		// rebuilt, and the toggle is forced enabled so the action can always be switched off.
		base.fleetActionItem.Toggle.State = (entityAction != null);
		if (base.fleetActionItem.Toggle.State)
		{
			failureInfos.Clear();
			RefreshTooltip();
			base.fleetActionItem.SetEnable(enable: true);
		}
	}

	protected virtual void OnToggleCb(GameObject obj = null)
	{
		// While a hint is active, the click only reverts the toggle's state and shows the hint; no
		// action is started or cancelled.
		if (Gui.IsHintActive(((AgeControl)base.fleetActionItem.Toggle).AgeTransform))
		{
			base.fleetActionItem.Toggle.State = !base.fleetActionItem.Toggle.State;
			Gui.ActivateHint(((AgeControl)base.fleetActionItem.Toggle).AgeTransform);
		}
		else
		{
			OnToggle();
		}
	}

	protected virtual void OnToggle()
	{
		EntityAction entityAction = GetEntityAction();
		if (entityAction == null)
		{
			StartEntityAction();
		}
		else
		{
			CancelEntityAction(entityAction);
		}
	}

	protected override void RefreshTooltip()
	{
		if (!(base.AgeTransform.AgeTooltip == null))
		{
			GuiEntityActionToggle target = new GuiEntityActionToggle(EntityActionDefinition, GuiEntityAction.ActionCategory.CategoryFleetAction, base.fleetActionItem.Toggle.State);
			base.AgeTransform.AgeTooltip.Target = target;
			base.AgeTransform.AgeTooltip.Context = Entity;
			base.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(Gui.GetDescription(EntityActionDefinition.Name), failureInfos);
		}
	}
}
