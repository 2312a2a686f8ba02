/*
 * Game event raised when a minigame ends. It keeps the minigame's GUID and the caller's team
 * ranking, and computes which objective nodes no one has won.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Event;

public class EventMinigameFinished : GameEvent
{
    /// <summary>
    /// Takes the ranking list by reference; later changes the caller makes to it show through
    /// TeamsInWinningOrder.
    /// </summary>
    public EventMinigameFinished(Minigame minigame, List<MinigameTeam> teamsInWinningOrder)
    {
        this.GUID = minigame.GUID;
        this.TeamsInWinningOrder = teamsInWinningOrder;

        // An objective with a null or empty Winner counts as unclaimed. If objectives A and C have
        // no winner and B does, RemainingSystems holds A's node and C's node, in that order.
        List<GameNode> gameNodeList = new List<GameNode>();
        for (int i = 0; i < minigame.Objectives.Length; ++i)
        {
            if (StaticString.IsNullOrEmpty(minigame.Objectives[i].Winner))
            {
                gameNodeList.Add(minigame.Objectives[i].GameNode);
            }
        }

        this.RemainingSystems = gameNodeList.ToArray();
    }

    public GameEntityGUID GUID { get; private set; }
    public List<MinigameTeam> TeamsInWinningOrder { get; private set; }
    public GameNode[] RemainingSystems { get; private set; }
}
