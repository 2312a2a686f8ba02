/*
 * Defines an outcome that places a hacking beacon on the targeted node. It opts in to special
 * nodes only and adds the hacking service's beacon placement rule to the base target check. On the
 * server it posts an order that creates the beacon for the operation's empire.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;

public class HackingOperationOutcomeCreateBeaconDefinition : HackingOperationOutcomeDefinition
{
    private static readonly StaticString EffectDescription = "%HackingOperationOutcomeCreateBeaconEffectDescription";

    public HackingOperationOutcomeCreateBeaconDefinition()
    {
    }
    public override bool CanTargetSpecialNodes
    {
        get
        {
            return true;
        }
    }
    public override void ServerApplyEffects(HackingOperation hackingOperation, PlayerController serverPlayerController, StaticString parameter)
    {
        base.ServerApplyEffects(hackingOperation, serverPlayerController, parameter);

        // The beacon is created through an order posted by the server player controller, placed at
        // the target's node position.
        OrderCreateHackingBeacon order = new OrderCreateHackingBeacon(hackingOperation.EmpireIndex, hackingOperation.Target.NodePosition);
        serverPlayerController.PostOrder(order);
    }

    public override string GetDescription(HackingOperation hackingOperation)
    {
        IHackingService hackingService = Services.GetService<IHackingService>();
        Diagnostics.Assert(hackingService != null);

        // The localized text receives the processing power that the hacking service computes as
        // the starting empire's beacon allocation.
        return Gui.HighlightText(Gui.Localize(EffectDescription, hackingService.ComputeBeaconProcessingPowerAllocation(hackingOperation.Start.Empire)));
    }

    /// <summary>
    /// Applies the base rules first. The node resolved from the target's position must then accept
    /// a beacon for the hacking empire, and any rejection reasons go into failureInfos.
    /// </summary>
    public override bool CheckHackingEmpireAndTarget(Empire hackingEmpire, IHackingOperationTarget target, List<FailureInfo> failureInfos = null)
    {
        if (base.CheckHackingEmpireAndTarget(hackingEmpire, target, failureInfos) == false)
        {
            return false;
        }

        IHackingService hackingService = Services.GetService<IHackingService>();
        Diagnostics.Assert(hackingService != null);

        IPositioningService positioningService = Services.GetService<IPositioningService>();
        GameNode targetNode = positioningService.GetGameNode(target.NodePosition);

        if (hackingService.CanBeaconBePlacedOnNode(hackingEmpire, targetNode, failureInfos) == false)
        {
            return false;
        }

        return true;
    }
}
