/*
 * Checked on each run. Once the game turn has passed the battle's current turn and hacking does
 * not pause the battle, it asks for a change back to the setup state and posts a replay update
 * order.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

public class ServerGroundBattleState_WaitForNextTurn : ServerGroundBattleState {
    public ServerGroundBattleState_WaitForNextTurn(ServerGroundBattle serverGroundBattle)
        : base(serverGroundBattle) {
    }


    public override void Run() {
        base.Run();

        Game game = Game.GetGame();
        Game.AssertNotNull(game);

        // With CurrentTurn 4, game turns 3 and 4 keep waiting and turn 5 goes on. A hacking pause
        // keeps it waiting even after the turn has passed.
        if (game.Turn <= this.ServerGroundBattle.CurrentTurn) {
            return;
        }

        if (this.ServerGroundBattle.IsPausedByHacking) {
            return;
        }

        this.ServerGroundBattle.PostStateChange(typeof(ServerGroundBattleState_Setup));
        this.ServerGroundBattle.PostUpdateReplayOrder();
    }
}
