/*
 * Base for hacking status events about a backdoor operation. It keeps only the backdoor reference
 * and forwards the node, with or without an instigator.
 */
using Cyrotor.Unity.Game;

public abstract class EventOnHackingOperationBackdoor : EventHackingStatusChanged
{
    public EventOnHackingOperationBackdoor(Cyrotor.Unity.Game.Empire empire, Cyrotor.Unity.Game.Empire instigator, GameNode gameNode, HackingOperationBackdoor hackingOperationBackdoor) : base(empire, instigator, gameNode)
    {
        this.HackingOperationBackdoor = hackingOperationBackdoor;
    }

    public EventOnHackingOperationBackdoor(Cyrotor.Unity.Game.Empire empire, GameNode gameNode, HackingOperationBackdoor hackingOperationBackdoor) : base(empire, gameNode)
    {
        this.HackingOperationBackdoor = hackingOperationBackdoor;
    }

    public HackingOperationBackdoor HackingOperationBackdoor { get; private set; }
}
