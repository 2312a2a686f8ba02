/*
 * Waits until both sides of a ground battle have selected a strategy, then asks for a change to
 * the report state. On the first run that lacks a pick, it posts a default strategy order for each
 * side that has none and whose empire is not played by a graphical player. Begin resets the flag,
 * so this happens once for each time the state is entered.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game.Orders;

public class ServerGroundBattleState_WaitForStrategies : ServerGroundBattleState {
    /// <summary>
    /// Set on the first run that lacks a pick, so the default orders are posted at most once per
    /// entry, even while the selected flags stay false on later runs.
    /// </summary>
    private bool defaultStrategiesPosted;

    public ServerGroundBattleState_WaitForStrategies(ServerGroundBattle serverGroundBattle)
        : base(serverGroundBattle) {
    }


    public override void Begin(params object[] parameters) {
        base.Begin(parameters);
        // Cleared on each entry so that a new wait can post defaults again.
        this.defaultStrategiesPosted = false;
    }

    public override void Run() {
        base.Run();

        if (this.ServerGroundBattle.IsAttackerStrategySelected && this.ServerGroundBattle.IsDefenderStrategySelected) {
            this.ServerGroundBattle.PostStateChange(typeof(ServerGroundBattleState_Report));
            return;
        }

        // A side no player plays at a screen (the AI's) takes its setup's default strategy, once, as
        // a player's setup notification does when its timer runs out.
        if (!this.defaultStrategiesPosted) {
            this.defaultStrategiesPosted = true;
            if (!this.ServerGroundBattle.IsAttackerStrategySelected && !this.IsPlayedAtAScreen(this.ServerGroundBattle.AttackerEmpire)) {
                this.ServerGroundBattle.PostOrder(new OrderGroundBattleSelectAttackerStrategy(this.ServerGroundBattle.GUID, this.GetDefaultStrategy(GroundBattleOpponent.Attacker, this.ServerGroundBattle.AttackerStrategyName)));
            }
            if (!this.ServerGroundBattle.IsDefenderStrategySelected && !this.IsPlayedAtAScreen(this.ServerGroundBattle.DefenderEmpire)) {
                this.ServerGroundBattle.PostOrder(new OrderGroundBattleSelectDefenderStrategy(this.ServerGroundBattle.GUID, this.GetDefaultStrategy(GroundBattleOpponent.Defender, this.ServerGroundBattle.DefenderStrategyName)));
            }
        }
    }

    /// <summary>
    /// True only when the player repository returns a player for the empire's index and that
    /// player's type is Graphical. A missing service, a null empire or no player all give false,
    /// and that side then gets a default.
    /// </summary>
    private bool IsPlayedAtAScreen(Empire empire) {
        IPlayerRepositoryService playerRepositoryService = Services.GetService<IPlayerRepositoryService>();
        Player player = (playerRepositoryService != null && empire != null) ? playerRepositoryService.GetPlayerByEmpireIndex(empire.Index) : null;
        return player != null && player.Type == PlayerType.Graphical;
    }

    // The side's last strategy while it is still enabled, else its first enabled one, as the
    // client's battle keeps it.
    private StaticString GetDefaultStrategy(GroundBattleOpponent opponent, StaticString lastStrategy) {
        // Reads the side's strategies by the opponent's enum value. With [A on, B off, C on]: a
        // last strategy of C returns C. A last strategy of B skips B and ends at A. No enabled
        // strategy gives StaticString.Empty.
        GroundBattleSpawnReportAvailableStrategy[] strategies = this.ServerGroundBattle.SpawnReport.AvailableStrategies[(int)opponent];
        StaticString first = StaticString.Empty;
        // Scanning from the end means that the last assignment to first is the lowest-index
        // enabled strategy.
        for (int i = strategies.Length - 1; i >= 0; i--) {
            if (strategies[i].IsEnabled) {
                if (strategies[i].Name == lastStrategy) {
                    return lastStrategy;
                }
                first = strategies[i].Name;
            }
        }
        return first;
    }
}
