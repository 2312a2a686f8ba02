/*
 * Fire-obliterator button. Bind builds a GUI model from the fleet and shows a remaining-turns
 * label. A click does not fire directly; it swaps the cursor for an obliterator fire cursor that
 * receives the fleet. The tooltip keeps the base content but replaces its class and target with
 * this model.
 */
#region

using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.View;

using UnityEngine;

#endregion

public class FleetActionButtonFireObliterator : FleetActionButton
{
	#region Constants

	public static readonly StaticString ReadOnlyTooltipClass = new StaticString("FireObliteratorFleetAction");

	#endregion

	#region Fields

	private GuiFireObliteratorFleetAction guiEntityAction;

	#endregion

	#region Constructors and Destructors

	public FleetActionButtonFireObliterator()
	{
	}

	#endregion

	#region Public Methods and Operators

	public override void Bind(IGameEntity entity, Empire playerEmpire)
	{
		base.Bind(entity, playerEmpire);

		this.guiEntityAction = new GuiFireObliteratorFleetAction(this.EntityActionDefinition as FireObliteratorFleetActionDefinition);
		this.guiEntityAction.RefreshFromFleet(this.Fleet);

		// The duration group is shown only when turns remain; at 0 it is hidden, but the label
		// below is still set.
		this.fleetActionItem.DurationGroup.Visible = this.guiEntityAction.RemainingTurns > 0;
		this.fleetActionItem.IconImage.Image = Gui.GetTexture(this.EntityActionDefinition.Name, Gui.ImageSize.Small);
		// Example: 2 remaining turns give the label "2[turn]".
		string durationLabel = string.Format("{0}{1}", this.guiEntityAction.RemainingTurns, "[turn]");
		this.fleetActionItem.SetDurationLabel(durationLabel, "%FireObliteratorFleetActionDurationDescription");
	}

	#endregion

	#region Methods

	protected override void OnClick()
	{
		ICursorService cursorService = Services.GetService<ICursorService>();
		cursorService.ChangeCursor(typeof (ObliteratorFireCursor), new object[] { this.Fleet });
	}

	protected override void RefreshTooltip()
	{
		base.RefreshTooltip();

		if (this.AgeTransform.AgeTooltip == null)
		{
			return;
		}

		this.AgeTransform.AgeTooltip.Class = ReadOnlyTooltipClass;
		this.AgeTransform.AgeTooltip.Target = this.guiEntityAction;
	}

	#endregion
}
