using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

public class ServerGroundBattleState_WaitForStrategies : ServerGroundBattleState {
    public ServerGroundBattleState_WaitForStrategies(ServerGroundBattle serverGroundBattle)
        : base(serverGroundBattle) {
    }


    public override void Run() {
        base.Run();

        // Moves to the report only once both sides have chosen. Until then this check repeats on
        // every Run.
        if (this.ServerGroundBattle.IsAttackerStrategySelected && this.ServerGroundBattle.IsDefenderStrategySelected) {
            this.ServerGroundBattle.PostStateChange(typeof(ServerGroundBattleState_Report));
        }
    }
}
