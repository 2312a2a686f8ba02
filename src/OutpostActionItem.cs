/*
 * One outpost-action button for a colonized star system. Bind picks one of three states: a running
 * action, shown with progress and turns left; an action the viewing empire may start, shown with
 * its final cost and enabled only when the definition can execute; or hidden. The tooltip targets
 * either the running action or the definition, with the star system as context. Clicks send this
 * item to the client passed to Bind.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class OutpostActionItem : GuiBehaviour
{
	public AgeControlToggle Toggle;

	public AgePrimitiveImage Icon;

	public AgeTransform CostGroup;

	public AgePrimitiveLabel CostLabel;

	public AgeTransform DurationGroup;

	public AgePrimitiveLabel DurationLabel;

	public AgeTransform ProgressSymbol;

	private GameObject client;

	private List<FailureInfo> failureInfos = new List<FailureInfo>();

	public OutpostActionDefinition Definition { get; private set; }

	public OutpostAction Action { get; private set; }

	public ColonizedStarSystem ColonizedStarSystem { get; set; }

	public void Bind(OutpostActionDefinition definition, OutpostAction action, ColonizedStarSystem colonizedStarSystem, Empire empireLooking, GameObject client)
	{
		Gui.AssertNotNull(definition);
		Definition = definition;
		Action = action;
		ColonizedStarSystem = colonizedStarSystem;
		this.client = client;
		Icon.Image = Gui.GetTexture(definition.Name, Gui.ImageSize.Small);
		Toggle.OnResetInteraction();
		AgeTooltip ageTooltip = base.AgeTransform.AgeTooltip;
		base.AgeTransform.AgeTooltip.Context = ColonizedStarSystem;
		if (Action != null)
		{
			Toggle.State = true;
			base.AgeTransform.Visible = true;
			IEndTurnService service = Services.GetService<IEndTurnService>();
			// A running action stays interactive only for the initiator's empire and only during
			// the turn it started.
			base.AgeTransform.Enable = action.Initiator.GetEmpire() == empireLooking && service.Turn == Action.StartTurn;
			ProgressSymbol.Visible = true;
			CostGroup.Visible = false;
			DurationGroup.Visible = true;
			GuiOutpostAction guiOutpostAction = new GuiOutpostAction(Action);
			ageTooltip.Target = guiOutpostAction;
			ageTooltip.Class = guiOutpostAction.TooltipClass;
			// Remaining turns are end turn minus current turn: an action ending on turn 12, viewed
			// on turn 9, shows 3.
			DurationLabel.Text = string.Empty + (Action.EndTurn - service.Turn) + "[turnColored]";
			DurationLabel.Visible = true;
		}
		else if (colonizedStarSystem.Empire == empireLooking)
		{
			// The failure list is reused across binds, so it is cleared first. A Discard flag then
			// hides the item entirely instead of just disabling it.
			failureInfos.Clear();
			base.AgeTransform.Enable = Definition.CanBeExecuted(colonizedStarSystem, failureInfos);
			if (FailureInfo.ContainsFlag("Discard", failureInfos))
			{
				base.AgeTransform.Visible = false;
				return;
			}
			Toggle.State = false;
			base.AgeTransform.Visible = true;
			DurationGroup.Visible = false;
			CostGroup.Visible = true;
			ProgressSymbol.Visible = false;
			GuiOutpostAction guiOutpostActionFromDefinition = new GuiOutpostAction(Definition, colonizedStarSystem);
			ageTooltip.Target = guiOutpostActionFromDefinition;
			ageTooltip.Class = guiOutpostActionFromDefinition.TooltipClass;
			CostLabel.Text = guiOutpostActionFromDefinition.GetFinalCostsString(colonizedStarSystem);
			AgeTransform ageTransform = CostLabel.AgeTransform;
			// The cost group is as wide as the label plus its left and right margins, and the
			// label sits at its left margin inside the group.
			CostGroup.Width = ageTransform.Width + ageTransform.PixelMarginLeft + ageTransform.PixelMarginRight;
			ageTransform.X = ageTransform.PixelMarginLeft;
		}
		else
		{
			// Systems of other empires that have no running action show nothing.
			base.AgeTransform.Visible = false;
		}
	}

	public void Unbind()
	{
		Definition = null;
		Action = null;
		ColonizedStarSystem = null;
		base.AgeTransform.AgeTooltip.ReleaseData();
	}

	/// <summary>
	/// Relies on Bind having set client; Unbind does not clear it.
	/// </summary>
	private void OnActionSwitchCb(GameObject obj = null)
	{
		client.SendMessage("OnOutpostActionSwitchCb", this);
	}
}
