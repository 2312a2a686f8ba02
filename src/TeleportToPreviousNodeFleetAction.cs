/*
 * Teleports a fleet, with no extra context, to the node position the fleet reports as its previous
 * one when the action initializes on the client.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public class TeleportToPreviousNodeFleetAction : FleetAction
{
    public TeleportToPreviousNodeFleetAction(ulong entityActionID, TeleportToPreviousNodeFleetActionDefinition definition, Fleet initiator) 
        : base(entityActionID, definition, initiator, null)
    {
    }

#region Constructors and Destructors

    protected TeleportToPreviousNodeFleetAction()
    {
    }

#endregion

    protected override void ClientInitialize()
    {
        // Base initialization runs before the teleport.
        base.ClientInitialize();
        NodePosition previousNodePosition = this.Fleet.GetPreviousNodePosition();
        this.Fleet.Teleport(previousNodePosition);
    }
}
