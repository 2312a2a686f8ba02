/*
 * Defines an outcome for trace operations that ends the operation being traced. When the client
 * applies it, the traced operation is looked up by GUID. It is cancelled, or, if all its steps
 * have already run, only reported as traced. The outcome opts in to colonized star systems and
 * backdoors as targets.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class HackingOperationOutcomeAbortTracedOperationDefinition : HackingOperationOutcomeDefinition
{
    public HackingOperationOutcomeAbortTracedOperationDefinition()
    {
    }
    public override bool CanTargetColonizedStarSystems
    {
        get
        {
            return true;
        }
    }
    public override bool CanTargetBackdoors
    {
        get
        {
            return true;
        }
    }
    /// <summary>
    /// Asserts that it is applied to a trace operation. If no operation with the traced GUID exists
    /// any more, nothing is sent or cancelled, and only the base effects run.
    /// </summary>
    public override void ClientApplyEffects(HackingOperation hackingOperation, StaticString parameter)
    {
        Diagnostics.Assert(hackingOperation.IsTraceOperation);

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Diagnostics.Assert(gameEntityRepositoryService != null);

        HackingOperation hackingOperation2;
        if (gameEntityRepositoryService.TryGetValue<HackingOperation>(hackingOperation.TracedOperationGUID, out hackingOperation2))
        {
            IHackingService hackingService = Services.GetService<IHackingService>();

            IEventService eventService = Services.GetService<IEventService>();
            Diagnostics.Assert(eventService != null);

            // If the target hacking operation has just finished
            if (hackingOperation2.CurrentStepIndex >= hackingOperation2.Steps.Length)
            {
                eventService.Notify(new EventHackingOperationTracedButNotCanceled(hackingOperation2.Start.Empire, hackingOperation2.StartNode, hackingOperation2));
            }
            // Otherwise cancel it
            else
            {
                eventService.Notify(new EventHackingOperationCanceledByTrace(hackingOperation2.Start.Empire, hackingOperation2.StartNode, hackingOperation2));
                hackingService.CancelHackingOperation(hackingOperation2);
            }
        }

        base.ClientApplyEffects(hackingOperation, parameter);
    }
}
