/// <summary>
/// Outpost action kept so older saves can still load it: starting one logs an error, and at the
/// next begin turn it logs a warning and terminates itself.
/// </summary>
public class OutpostActionMigration : OutpostAction {
    public OutpostActionMigration(ulong entityActionID, OutpostActionMigrationDefinition definition, ColonizedStarSystem initiator, EntityActionContext context)
            : base(entityActionID, (OutpostActionDefinition)definition, initiator, context) {
    }

    protected OutpostActionMigration() {
    }

    public override void ClientBeginTurn() {
        base.ClientBeginTurn();
        Game.LogWarning("Terminating an OutpostActionMigration, as it has become obsolete.");
        this.TerminateAction();
    }

    protected override void ClientInitialize() {
        base.ClientInitialize();
        Game.LogError("No new OutpostActionMigration should be started. This is obsolete and has been kept for save compatibility purposes.");
    }
}
