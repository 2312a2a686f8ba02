/*
 * An end state that adds nothing beyond the base state's entry log.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

public class ServerGroundBattleState_Finished : ServerGroundBattleState {
    public ServerGroundBattleState_Finished(ServerGroundBattle serverGroundBattle)
        : base(serverGroundBattle) {
    }
}
