/*
 * Button for one traitor-related action on a colonized system. Bind asks the empire's labour
 * agency for an instance of this action on the system. With none, the button follows the
 * definition's executability check, and a discard failure hides it. With one, the in-progress
 * marker shows, the button is enabled only if the instance can be cancelled, and remaining turns
 * come from the two timed action types. Failure reasons become the tooltip content, and a click
 * forwards the action name upward.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using System.Collections.Generic;
using UnityEngine;

public class SystemTraitorsActionItem : GuiBehaviour
{
    public AgeTooltip Tooltip;

    public AgePrimitiveImage Icon;

    public AgeTransform InProgressGroup;

    private List<FailureInfo> failureInfos = new List<FailureInfo>();

    private GuiEntityAction guiEntityAction;

    public void Bind(ColonizedStarSystem colonizedStarSystem, GuiSystemTraitorsAction guiEntityAction)
    {
        base.AgeTransform.Visible = true;

        this.guiEntityAction = guiEntityAction;
        this.Icon.Image = this.guiEntityAction.GetImage(Gui.ImageSize.Small);
        this.Tooltip.Class = this.guiEntityAction.TooltipClass;
        this.Tooltip.Target = guiEntityAction;
        this.Tooltip.Context = colonizedStarSystem.Empire;

        // Cleared on each bind so reasons from a previous system don't reach the tooltip.
        this.failureInfos.Clear();

        DepartmentOfLabour agency = colonizedStarSystem.Empire.GetAgency<DepartmentOfLabour>();
        Gui.AssertNotNull(agency);

        var entityAction = agency.GetEntityActionByEntityAndDefinition(colonizedStarSystem, guiEntityAction.EntityActionDefinition);

        if (entityAction == null)
        {
            base.AgeTransform.Enable = this.guiEntityAction.EntityActionDefinition.CanBeExecuted(colonizedStarSystem, this.failureInfos);
            // A discard failure hides the item and returns before the tooltip content is written.
            if (FailureInfo.ContainsFlag(ConstructionFlags.Discard, this.failureInfos))
            {
                base.AgeTransform.Visible = false;
                return;
            }
            else
            {
                this.InProgressGroup.Visible = false;
            }
            // -1 is stored when no turn count applies.
            guiEntityAction.RemainingTurns = -1;
        }
        else
        {
            if(entityAction.CanBeCancelled())
            {
                base.AgeTransform.Enable = true;
            }
            else
            {
                base.AgeTransform.Enable = false;
                // Records why the running action can't be cancelled, so the reason appears in the
                // tooltip.
                FailureInfo.Add(FailureFlags.CannotCancelThisAction, this.failureInfos);
            }

            this.InProgressGroup.Visible = true;

            // Only these two action types carry a turn count; any other running action gets -1.
            if(entityAction is ClearPopulationTraitorStatusSystemAction)
            {
                guiEntityAction.RemainingTurns = (entityAction as ClearPopulationTraitorStatusSystemAction).RemainingTurns;
            }
            else if (entityAction is TimedSystemTraitorsAction)
            {
                guiEntityAction.RemainingTurns = (entityAction as TimedSystemTraitorsAction).RemainingTurns;
            }
            else
            {
                guiEntityAction.RemainingTurns = -1;
            }
        }

        this.Tooltip.Content = Gui.FormatFailureInfos(this.failureInfos, Gui.Rounding.None);
    }

    public void Unbind()
    {
        this.guiEntityAction = null;
        this.Tooltip.ReleaseData();
    }

    private void OnLeftClickCb(GameObject obj = null)
    {
        // Calls OnClickTraitorAction with the action name on this object's components and on its
        // ancestors' components.
        base.SendMessageUpwards("OnClickTraitorAction", this.guiEntityAction.Name);
    }
}
