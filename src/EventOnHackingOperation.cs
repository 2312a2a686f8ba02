/*
 * Base for hacking status events about one operation. The start node, target node and GUID go to
 * the base class. The target's node position and the trace flag are copied at construction, so
 * later changes to the operation do not alter them. HackingOperation itself still refers to the
 * live object.
 */
using Cyrotor.Unity.Game;

public abstract class EventOnHackingOperation : EventHackingStatusChanged
{
    public EventOnHackingOperation(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, GameNode gameNode, HackingOperation hackingOperation) : base(empire, instigator, gameNode, hackingOperation.StartNode, hackingOperation.TargetNode, hackingOperation.GUID)
    {
        this.HackingOperation = hackingOperation;
        this.TargetNodePosition = hackingOperation.Target.NodePosition;
        this.IsTraceOperation = hackingOperation.IsTraceOperation;
    }

    /// <summary>
    /// Same capture, without an instigating empire.
    /// </summary>
    public EventOnHackingOperation(Cyrotor.Unity.Game.Empire empire, GameNode gameNode, HackingOperation hackingOperation) : base(empire, gameNode, hackingOperation.StartNode, hackingOperation.TargetNode, hackingOperation.GUID)
    {
        this.HackingOperation = hackingOperation;
        this.TargetNodePosition = hackingOperation.Target.NodePosition;
        this.IsTraceOperation = hackingOperation.IsTraceOperation;
    }

    public HackingOperation HackingOperation { get; private set; }

    public NodePosition TargetNodePosition { get; private set; }

    public bool IsTraceOperation { get; private set; }
}
