/*
 * Base for fleet actions shown as a plain button. Load hides the toggle and shows the button. Bind
 * shows the action point group instead of the execution stock. A click either activates a hint or
 * runs OnClick, which subclasses override and which by default starts the entity action.
 */
#region

using Cyrotor;

using UnityEngine;

#endregion

public abstract class FleetActionButton : FleetActionControl
{
	#region Constructors and Destructors

	protected FleetActionButton()
	{
	}

	#endregion

	#region Public Methods and Operators

	public override void Load(StaticString actionDefinitionName)
	{
		base.Load(actionDefinitionName);
		this.fleetActionItem.Toggle.Visible = false;
		this.fleetActionItem.Button.Visible = true;
	}

	#endregion

	#region Methods

	public override void Bind(IGameEntity entity, Empire playerEmpire)
	{
		base.Bind(entity, playerEmpire);
		this.fleetActionItem.ActionPointGroup.Visible = true;
		this.fleetActionItem.ExecutionStockGroup.Visible = false;
	}

	protected virtual void OnClick()
	{
		this.StartEntityAction();
	}

	/// <summary>
	/// When a hint is active on the button, the click only activates that hint and the action does
	/// not run.
	/// </summary>
	protected virtual void OnClickCb(GameObject obj = null)
	{
		if (Gui.IsHintActive(this.fleetActionItem.Button.AgeTransform))
		{
			Gui.ActivateHint(this.fleetActionItem.Button.AgeTransform);
		}
		else
		{
			this.OnClick();
		}
	}

	#endregion
}
