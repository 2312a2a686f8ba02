/*
 * King-of-the-hill minigame with one objective per node position. Rebuilding a team's empire list
 * also tells every objective's node that the minigame data changed.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;

public class KingOfTheHillMinigame : Minigame
{
    public KingOfTheHillMinigame(GameEntityGUID guid, KingOfTheHillMinigameDefinition definition, NodePosition[] nodePositions)
        : base(guid, definition, nodePositions.Length)
    {
        for (int i = 0; i < nodePositions.Length; i++)
        {
            this.Objectives[i] = new KingOfTheHillMinigameObjective(nodePositions[i], this.MinigameDefinition.Teams);
        }
    }

    protected KingOfTheHillMinigame()
    {
    }

    public override void BuildTeam(StaticString teamName, int[] empires)
    {
        base.BuildTeam(teamName, empires);
        // This needs each objective's GameNode, so call it only after the objectives are loaded.
        for (int index = 0; index < this.Objectives.Length; index++)
        {
            this.Objectives[index].GameNode.NotifyRelatedMinigameUpdated();
        }
    }
}
