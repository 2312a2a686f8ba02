/*
 * Processes a forced-truce proposal between two empires in an existing war. It first validates the
 * war GUID, both empire indices and a non-empty tribute array. It then finds the war instance in
 * the diplomatic war repository, builds a new ForceTruce with the order's tributes, moves it to
 * Proposed and applies its client-side effect. If an event service exists, it works out the debtor
 * and creditor groups and notifies an EventForceTruceProposed with both groups' compensation lists
 * and a cost estimate. Any failed step logs an error and ends the coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;

public partial class GameClient : GameInterface, IGameClient
{
    private IEnumerator ProposeForceTruceProcessor(OrderProposeForceTruce order)
    {
        Game.Assert(order != null);
        Game.Log(order.ToString());
        
        // Gather and verify order data
        if (!order.WarInstanteGUID.IsValid)
        {
            Game.LogError("Processor failed because the war instance GUID in not valid.");
            yield break;
        }
        // Each index is bounds-checked on its own, because both are later used to look up war
        // groups and war empires.
        if (order.EmpireIndexWhichInitiates < 0 || order.EmpireIndexWhichInitiates >= Game.Empires.Length)
        {
            Game.LogError("Processor failed because the empire index is out of bounds ({0}).", order.EmpireIndexWhichInitiates);
            yield break;
        }
        if (order.EmpireIndexWhichReceives < 0 || order.EmpireIndexWhichReceives >= Game.Empires.Length)
        {
            Game.LogError("Processor failed because the empire index is out of bounds ({0}).", order.EmpireIndexWhichReceives);
            yield break;
        }
        if (order.DiplomaticTributes == null || order.DiplomaticTributes.Length <= 0)
        {
            Game.LogError("Processor failed becauses there are no tributes.");
            yield break;
        }

        // Retreive the repository services
        IDiplomaticWarRepositoryService diplomaticWarRepositoryService = Services.GetService<IDiplomaticWarRepositoryService>();

        // Retrieve state from war instance
        WarInstance warInstance;
        if (!diplomaticWarRepositoryService.TryGetWarInstance(order.WarInstanteGUID, out warInstance))
        {
            Game.LogError("Processor failed because WarInstance#{0} could not be found in repository.", order.WarInstanteGUID);
            yield break;
        }

        // Get the war empires
        WarEmpire warEmpireInitiator = warInstance.GetWarGroup(order.EmpireIndexWhichInitiates).GetWarEmpire(order.EmpireIndexWhichInitiates);
        WarEmpire warEmpireReceiver = warInstance.GetWarGroup(order.EmpireIndexWhichReceives).GetWarEmpire(order.EmpireIndexWhichReceives);

        // Create the truce
        warInstance.ForceTruce = new ForceTruce(warInstance, warEmpireInitiator, warEmpireReceiver)
        {
            DiplomaticTributes = order.DiplomaticTributes
        };

        // Change state
        if (!warInstance.ForceTruce.TryChangeState(ForceTruce.State.Proposed))
        {
            Game.LogError("Processor failed because WarInstance#{0} already has a force truce running which cannot go to state '{1}'.", order.WarInstanteGUID, ForceTruce.State.Proposed);
            yield break;
        }

        // Apply local client effect
        if (!warInstance.ForceTruce.TryApplyClientEffect())
        {
            Game.LogError("Processor failed because WarInstance#{0} force truce could not apply its effects..", order.WarInstanteGUID);
            yield break;
        }

        // Notify
        IEventService eventService = Services.GetService<IEventService>();

        if (eventService != null)
        {
            // Who is in debt
            WarGroup debtor = warInstance.AttackerGroup.WarExhaust > warInstance.DefenderGroup.WarExhaust ? warInstance.AttackerGroup : warInstance.DefenderGroup;
            WarGroup creditor = warInstance.AttackerGroup.WarExhaust > warInstance.DefenderGroup.WarExhaust ? warInstance.DefenderGroup : warInstance.AttackerGroup;

            List<KeyValuePair<GameEntityGUID, float>> diplomaticCompensations = creditor.EnumerateCompensationsPerEntity().ToList();
            List<KeyValuePair<GameEntityGUID, float>> diplomaticCompensationsForAi = debtor.EnumerateCompensationsPerEntity().ToList();
            
            // The estimate is the creditor's absolute WarExhaust minus the gap between the two
            // groups' total compensations, floored at zero. With creditor exhaust -50, creditor
            // compensation 30 and debtor compensation 10, it is max(50 - 20, 0) = 30.
            float potentialUnavoidableWarExhaustToCosts = Mathf.Max(Mathf.Abs(creditor.WarExhaust) - (creditor.GetTotalWarExhaustCompensation() - debtor.GetTotalWarExhaustCompensation()), 0.0f);

            // The receiver's empire comes first, then the initiator's. The creditor's
            // compensations form the main list and the debtor's the AI list.
            eventService.Notify(new EventForceTruceProposed(warEmpireReceiver.Empire, warInstance.ForceTruce.Initiator.Empire, warInstance.GUID, order.DiplomaticTributes, diplomaticCompensations, diplomaticCompensationsForAi, creditor.WarExhaust, potentialUnavoidableWarExhaustToCosts));
        }
    }
}
