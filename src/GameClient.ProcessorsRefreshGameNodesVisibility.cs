using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

public partial class GameClient : GameInterface, IGameClient
{
    /// <summary>
    /// Refreshes visibility, then influence on the next frame, then the exploration state of every
    /// link for every empire.
    /// </summary>
    private IEnumerator RefreshGameNodesVisibilityProcessor(OrderRefreshGameNodesVisibility order)
    {
        INodesVisibilityManagementService nodesVisibilityManagementService = Services.GetService<INodesVisibilityManagementService>();
        Game.AssertNotNull(nodesVisibilityManagementService);

        nodesVisibilityManagementService.RefreshGameNodesVisibility();
        // NOTE: Do not change that : Yield one more time to be sure that event fired by GameNodesVisibilityState are done!
        yield return null;

        IInfluenceService influenceService = Services.GetService<IInfluenceService>();
        Game.AssertNotNull(influenceService);

        // Influence is updated only after the extra frame, so it sees the state left by the
        // visibility events.
        influenceService.UpdateInfluence();

        // Refresh the links that might not be in Visibility events sent by server.
        for (int linkIndex = 0; linkIndex < this.Game.Galaxy.Links.Count; linkIndex++)
        {
            // Every link is refreshed for every empire, so the cost grows as links times empires.
            for (int empireIndex = 0; empireIndex < this.Game.Empires.Length; empireIndex++)
            {
                Empire empire = this.Game.Empires[empireIndex];
                this.Game.Galaxy.Links[linkIndex].RefreshExplorationState(empire);
            }
        }
    }
}
