/*
 * On entry, computes the ground battle's spawn report and then posts its setup order.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

public class ServerGroundBattleState_Setup : ServerGroundBattleState {
    public ServerGroundBattleState_Setup(ServerGroundBattle serverGroundBattle)
        : base(serverGroundBattle) {
    }


    public override void Begin(params object[] parameters) {
        base.Begin(parameters);
        this.ServerGroundBattle.ComputeSpawnReport();
        this.ServerGroundBattle.PostSetupOrder();
    }
}
