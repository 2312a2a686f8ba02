/*
 * On entry, computes the battle report, clears the defender's colonized star system, and then
 * posts the report order, in that order.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

public class ServerGroundBattleState_Report : ServerGroundBattleState {
    public ServerGroundBattleState_Report(ServerGroundBattle serverGroundBattle)
        : base(serverGroundBattle) {
    }

    public override void Begin(params object[] parameters) {
        base.Begin(parameters);
        this.ServerGroundBattle.ComputeBattleReport();
        this.ServerGroundBattle.ClearDefenderColonizedStarSystem();
        this.ServerGroundBattle.PostReportOrder();
    }
}
