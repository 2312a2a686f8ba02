/*
 * Exploration minigame: one objective per node position, and each objective secured by docking
 * calls NotifyObjectiveSecured, so the game can end in the middle of a turn and not only at end of
 * turn.
 */
using Cyrotor.Unity.Framework;

public class ExplorationMinigame : Minigame
{
    public ExplorationMinigame(GameEntityGUID guid, ExplorationMinigameDefinition definition, NodePosition[] nodePositions)
        : base(guid, definition, nodePositions.Length)
    {
        for (int i = 0; i < nodePositions.Length; i++)
        {
            this.Objectives[i] = new ExplorationMinigameObjective(nodePositions[i], this.MinigameDefinition.Teams);
        }
    }

    protected ExplorationMinigame()
    {
    }

    public void NotifyObjectiveSecured()
    {
        // This is the same end test as Minigame.ClientEndTurn. The caller has already set Winner,
        // so the newly secured objective counts.
        if (this.AnyTeamHasMoreThanHalfScore || this.AllObjectivesAreSecured)
        {
            IMinigamesManagementService service = Services.GetService<IMinigamesManagementService>();
            Game.AssertNotNull(service);
            service.OnMinigameFinished(this);
        }
    }
}
