/*
 * Processes an order that places a hacking viewer. It checks the empire index, the node position
 * and the viewer GUID, then looks up the linked viewer-placing hacking program in the entity
 * repository. It then asks the hacking service to place the viewer and records the viewer GUID on
 * that program. The method never yields a value, so it runs to completion in a single MoveNext.
 * Each failed check logs an error and ends it with yield break before any state is changed.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;

public partial class GameClient : GameInterface, IGameClient
{
    private IEnumerator PlaceHackingViewerProcessor(OrderPlaceHackingViewer order)
    {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();

        Game.AssertNotNull(gameEntityRepositoryService);
        
        // Valid indices run from 0 to Empires.Length - 1; with four empires, index 4 is rejected.
        if (order.EmpireIndex < 0 || order.EmpireIndex >= Game.Empires.Length)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: empire index {2} is invalid", new object[] { base.GetType(), order.GetType(), order.EmpireIndex });
            yield break;
        }
        if (!order.NodePosition.IsValid)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Node position is invalid", new object[] { base.GetType(), order.GetType(), order.NodePosition });
            yield break;
        }
        if (!order.GUID.IsValid)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: failed to generate GUID", new object[] { base.GetType(), order.GetType() });
            yield break;
        }

        PlaceViewerDefenseHackingProgram viewerDefenseHackProgram;
        if (gameEntityRepositoryService.TryGetValue(order.LinkedProgramGUID, out viewerDefenseHackProgram) == false)
        {
            Diagnostics.LogError(Order.LogFlags, "[{0}] {1} preprocessor failed: failed to retrieve HackingProgram#{2} from the repository", new object[] { base.GetType(), order.GetType(), order.LinkedProgramGUID });
            yield break;
        }

        IHackingService hackingService = Services.GetService<IHackingService>();
        Game.AssertNotNull(hackingService);

        // The viewer is placed before the program is linked to it, so the program's ViewerGUID is
        // set only when every check above has passed.
        hackingService.PlaceHackingViewer(order.GUID, order.EmpireIndex, order.NodePosition);
        viewerDefenseHackProgram.ViewerGUID = order.GUID;
    }
}
