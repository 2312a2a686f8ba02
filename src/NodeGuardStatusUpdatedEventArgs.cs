/*
 * Event data pairing a game node with the empire reported as guarding it, both fixed at
 * construction.
 */
using System;

public class NodeGuardStatusUpdatedEventArgs : EventArgs
{
    public NodeGuardStatusUpdatedEventArgs(GameNode gameNode, Empire guardingEmpire)
    {
        this.GameNode = gameNode;
        this.GuardingEmpire = guardingEmpire;
    }

    public GameNode GameNode { get; private set; }
    public Empire GuardingEmpire { get; private set; }
}
