/// <summary>
/// Data definition whose StartMinigame factory builds an ExplorationMinigame over the given node
/// positions.
/// </summary>
public class ExplorationMinigameDefinition : MinigameDefinition
{
    public ExplorationMinigameDefinition()
    {
    }

    public override Minigame StartMinigame(GameEntityGUID guid, NodePosition[] nodePositions)
    {
        return new ExplorationMinigame(guid, this, nodePositions);
    }
}
