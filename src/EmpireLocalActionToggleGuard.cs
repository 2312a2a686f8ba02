/*
 * Adapts the empire-local toggle to guarding. The action context is the fleet's current node, so a
 * fleet that is not in orbit fails. On refresh the toggle is disabled when the fleet's
 * privateering status differs from that of the guard already running, and the reason is added to
 * the tooltip. The tooltip also lists income leeched from trading routes.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Extensions;

public class EmpireLocalActionToggleGuard : EmpireLocalActionToggle
{
    protected override EntityActionContext BuildEntityActionContext(List<FailureInfo> failureInfos = null)
    {
        GameNode gameNode = this.Fleet.GetGameNode();
        if (gameNode == null)
        {
            // A fleet that is not at a node records FleetNotInOrbit and yields no context.
            FailureInfo.Add(FailureFlags.FleetNotInOrbit, failureInfos);
            return null;
        }
        return new EntityActionContext_GameNode(gameNode);
    }

    protected override bool CanBeExecuted()
    {
        this.failureInfos.Clear();
        EntityActionContext context = this.BuildEntityActionContext(failureInfos);
        // A Discard failure from building the context stops the check before the definition is
        // consulted.
        if (FailureInfo.ContainsFlag(ConstructionFlags.Discard, this.failureInfos))
        {
            return false;
        }
        if (!this.EntityActionDefinition.CanBeExecuted(this.Fleet, context, this.failureInfos, null))
        {
            return false;
        }
        // A null context fails even if the definition accepted it.
        if (context == null)
        {
            return false;
        }

        return true;
    }

    protected override void StartEntityAction()
    {
        base.StartEntityAction();
        Gui.PlaySound(4095162936u);
    }

    protected override void DoRefresh()
    {
        base.DoRefresh();
        if (this.Fleet == null)
        {
            return;
        }
        GuardEmpireLocalAction empireLocalAction = this.GetEntityAction() as GuardEmpireLocalAction;
        if (empireLocalAction == null || empireLocalAction.Context_InitiatedAction == null)
        {
            return;
        }
        // Regular fleets and privateers cannot join each other's guard: a privateer fleet at a
        // regular guard gets FleetIsPrivateersButRegularFleetsAreGuarding.
        if (empireLocalAction.Context_InitiatedAction.IsPrivateering != this.Fleet.IsPrivateering)
        {
            this.fleetActionItem.SetEnable(false, null);
            if (this.Fleet.IsPrivateering)
            {
                FailureInfo.Add(FailureFlags.FleetIsPrivateersButRegularFleetsAreGuarding, this.failureInfos);
            }
            else
            {
                FailureInfo.Add(FailureFlags.FleetIsNotPrivateersButPrivateersAreGuarding, this.failureInfos);
            }
            // The tooltip is rebuilt so the newly added failure reason appears.
            this.RefreshTooltip();
        }
    }

    protected override void RefreshTooltip()
    {
        base.RefreshTooltip();
        //add data leech stats to tooltip
        GuardEmpireLocalAction guardEmpireLocalAction = this.GetEntityAction() as GuardEmpireLocalAction;
        if (guardEmpireLocalAction == null)
        {
            return;
        }
        float leechPercentage = guardEmpireLocalAction.GetLeechPercentage();
        // Leech details are shown only when the guard leeches a positive percentage.
        if (leechPercentage > 0f)
        {
            string text = string.Empty;
            for (int i = 0; i < DepartmentOfCommerce.TradingRouteIncomeResources.Length; i++)
            {
                string resourceName = DepartmentOfCommerce.TradingRouteIncomeResources[i];
                float leechValue = this.Fleet.GetPropertyValue("TradingRouteLeech_" + resourceName);
                // A per-resource leech of at least 1 shows its amount, and one between 0 and 1
                // shows "?": 3 shows as 3, while 0.4 shows as "?".
                if (leechValue >= 1f)
                {
                    text = text + " " + leechValue.ToString(0, false, false) + " " + Gui.GetSymbolString(resourceName, true, false);
                }
                else if (leechValue > 0f)
                {
                    text = text + " ? " + Gui.GetSymbolString(resourceName, true, false);
                }
            }
            if (!string.IsNullOrEmpty(text))
            {
                AgeTooltip ageTooltip = base.AgeTransform.AgeTooltip;
                // Appended on a new line below the base tooltip.
                ageTooltip.Content = ageTooltip.Content + "\r\n" + Gui.Localize("%IncomeLeechedByFleetDescription", new object[]
                {
                    text                        
                });
            }
        }
    }
}
