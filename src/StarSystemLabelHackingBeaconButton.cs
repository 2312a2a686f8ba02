/*
 * Shows a hacking beacon's charge level and lets the player order a displacement through it after
 * a confirmation box. Refresh must run first, because it stores the beacon wrapper and the
 * game-node action context that the click and confirmation handlers reuse. It enables the button
 * only when the displacement definition can run from the owning empire's home system. Accepting
 * the confirmation posts an entity-action order to the empire's client controller.
 */
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using UnityEngine;

public class StarSystemLabelHackingBeaconButton : GuiBehaviour
{
    public AgeTransform ProgressIcon;

    public AgeModifierSet AnimatedProgressIconModifier;

    public AgeTransform BackgroundIcon;

    public AgeTooltip Tooltip;

    /// <summary>
    /// Reused across refreshes and cleared before each executability check, so reasons from an
    /// earlier refresh don't pile up.
    /// </summary>
    private List<FailureInfo> failureInfos = new List<FailureInfo>();

    public GuiHackingBeacon GuiHackingBeacon { get; private set; }

    /// <summary>
    /// Built in Refresh and reused when the order is posted, so Refresh must have run before a
    /// confirmation.
    /// </summary>
    private EntityActionContext_GameNode EntityActionContext { get; set; }

    public void Refresh(GuiHackingBeacon guiHackingBeacon)
    {
        this.GuiHackingBeacon = guiHackingBeacon;

        // Turns the 0–1 charge ratio into a top cut-off percentage: a ratio of 0.25 gives 100 - 25
        // = 75.
        var percentTop = 100.0f - this.GuiHackingBeacon.ChargeProgressRatio * 100.0f;
        this.ProgressIcon.PercentTop = percentTop;

        // At full charge the animated overlay is hidden. Otherwise its first PercentTop value is
        // set to match the static icon.
        if (this.GuiHackingBeacon.ChargeProgressRatio >= 1.0f)
        {
            this.AnimatedProgressIconModifier.AgeTransform.Visible = false;
        }
        else
        {
            AgeModifierItem ageModifierItem;
            // If the modifier set has no PercentTop item, the value is left alone but the overlay
            // is still shown.
            if (this.AnimatedProgressIconModifier.TryGetModifierItem("AgeTransform", "PercentTop", out ageModifierItem))
            {
                ageModifierItem.SetValue(0, percentTop);
            }
            this.AnimatedProgressIconModifier.AgeTransform.Visible = true;
        }

        var departmentOfTheInterior = this.GuiHackingBeacon.Beacon.Empire.GetAgency<DepartmentOfTheInterior>();
        this.EntityActionContext = new EntityActionContext_GameNode(this.GuiHackingBeacon.Beacon.GameNode);

        this.failureInfos.Clear();
        // Executability is checked with the home system as actor, and any refusal reasons are
        // written into failureInfos.
        base.AgeTransform.Enable = this.GuiHackingBeacon.DisplacementActionDefinition.CanBeExecuted(departmentOfTheInterior.HomeSystem, this.EntityActionContext, this.failureInfos);
        this.GuiHackingBeacon.FailureInfos = this.failureInfos;

        this.Tooltip.Target = this.GuiHackingBeacon;
        this.Tooltip.Context = Gui.PlayerEmpire;
    }

    private void OnClickHackingBeaconButtonCb(GameObject obj = null)
    {
        var beaconLocalizedName = Gui.HighlightText(this.GuiHackingBeacon.Beacon.GameNode.LocalizedName);

        var originSystemName = string.Empty;
        var originPrefix = string.Empty;
        var destinationSystemName = string.Empty;
        var destinationPrefix = string.Empty;

        this.GuiHackingBeacon.ComputeDisplacementVariables(out originSystemName, out originPrefix, out destinationSystemName, out destinationPrefix);

        // Charge time still missing. Zero or less selects the fully charged text, which takes no
        // destination prefix argument.
        var remainingTime = this.GuiHackingBeacon.Beacon.MaxChargeTime - this.GuiHackingBeacon.Beacon.GetCurrentChargeTime();
        var confirmDisplacementMessage = string.Empty;

        if(remainingTime > 0)
        {
            confirmDisplacementMessage = Gui.Localize("%ConfirmDisplacementDescription", beaconLocalizedName, originSystemName, originPrefix, destinationSystemName, destinationPrefix);
        }
        else
        {
            confirmDisplacementMessage = Gui.Localize("%ConfirmDisplacementFullyChargedDescription", beaconLocalizedName, originSystemName, originPrefix, destinationSystemName);
        }

        // The player's choice arrives in OnDisplaceConfirmation.
        Gui.GuiService.ShowMessage(confirmDisplacementMessage, MessageBoxType.IMPORTANT, this.OnDisplaceConfirmation, "%MessageBoxConfirmationTitle", "%MessageBoxValidateTitle", "%MessageBoxCancelTitle");
    }

    private void OnDisplaceConfirmation(object sender, MessageBoxResultEventArgs e)
    {
        if (e.Result != MessageBoxResult.Ok)
            return;

        var departmentOfTheInterior = this.GuiHackingBeacon.Beacon.Empire.GetAgency<DepartmentOfTheInterior>();

        // Without an interior agency or a home system no order is posted, since the order acts
        // from that system.
        if (departmentOfTheInterior == null || departmentOfTheInterior.HomeSystem == null)
            return;

        // The order carries the empire index, the panel's displacement action name, the home
        // system and the context built in Refresh.
        var orderEntityAction = new OrderEntityAction(this.GuiHackingBeacon.Beacon.Empire.Index, PanelFeatureBeaconDisplacement.DisplacementSystemActionName, departmentOfTheInterior.HomeSystem, this.EntityActionContext);
        this.GuiHackingBeacon.Beacon.Empire.PlayerControllers.Client.PostOrder(orderEntityAction);
    }
}
