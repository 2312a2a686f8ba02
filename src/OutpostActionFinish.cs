/// <summary>
/// Outpost action that, at server initialization, asks the colonized star system repository to
/// complete the outpost for this system. It gets the repository service and its control interface,
/// asserts that both are present, and returns false only when the base initialization fails.
/// </summary>
public class OutpostActionFinish : OutpostAction {
    public OutpostActionFinish(ulong entityActionID, OutpostActionFinishDefinition definition, ColonizedStarSystem initiator, EntityActionContext context)
            : base(entityActionID, definition, initiator, context) {
    }

    protected OutpostActionFinish() {
    }

    public override bool ServerInitialize() {
        if (!base.ServerInitialize()) {
            return false;
        }

        IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(colonizedStarSystemRepositoryService);

        IColonizedStarSystemRepositoryControl colonizedStarSystemRepositoryControl = colonizedStarSystemRepositoryService as IColonizedStarSystemRepositoryControl;
        Game.AssertNotNull(colonizedStarSystemRepositoryControl);

        colonizedStarSystemRepositoryControl.ServerCompleteOutpost(this.ColonizedStarSystem);

        return true;
    }
}
