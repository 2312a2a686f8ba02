/*
 * On entry to this state, the battle outcome must be the first parameter. The state clears the
 * defender's colonized star system, runs the handler of the winning side, and then posts the
 * finish order with the outcome.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class ServerGroundBattleState_Finish : ServerGroundBattleState {
    public ServerGroundBattleState_Finish(ServerGroundBattle serverGroundBattle)
        : base(serverGroundBattle) {
    }


    public override void Begin(params object[] parameters) {
        base.Begin(parameters);

        Game.Assert(parameters.Length > 0 && parameters[0] is GroundBattleState);
        GroundBattleState groundBattleState = (GroundBattleState)parameters[0];
        this.ServerGroundBattle.ClearDefenderColonizedStarSystem();

        // Outcomes other than the two victories run neither handler, but the finish order is still
        // posted for them.
        switch (groundBattleState) {
            case GroundBattleState.AttackerVictory:
                this.ServerGroundBattle.OnAttackerVictory();
                break;

            case GroundBattleState.DefenderVictory:
                this.ServerGroundBattle.OnDefenderVictory();
                break;
        }

        Cyrotor.Unity.Game.Orders.Order order = new OrderFinishGroundBattle(this.ServerGroundBattle.GUID, groundBattleState);
        this.ServerGroundBattle.PostOrder(order, true);
    }
}
