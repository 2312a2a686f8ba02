/*
 * Objective for the exploration minigame that is won as soon as a fleet belonging to one of the
 * minigame's teams docks at its node. Load registers the objective with its node and subscribes to
 * the node's docked-fleet changes, and Release undoes both. The handler awards the point, raises
 * the secured event and asks the minigame to check whether it is over.
 */
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Game;

public class ExplorationMinigameObjective : MinigameObjective
{
    public ExplorationMinigameObjective(NodePosition nodePosition, MinigameDefinition.Team[] teams)
        : base(nodePosition, teams)
    {
    }

    public ExplorationMinigameObjective()
    {
    }

    public ExplorationMinigame ExplorationMinigame
    {
        get { return this.Minigame as ExplorationMinigame; }
    }

    public override void Load(Minigame minigame)
    {
        base.Load(minigame);
        Game.AssertNotNull(this.GameNode);
        this.GameNode.AddRelatedMinigameObjective(this);
        // The subscription must be removed in Release, otherwise the node keeps calling an
        // objective that was released.
        this.GameNode.OnDockedEntitiesCollectionChanged += this.GameNode_OnDockedEntitiesCollectionChanged;
    }

    public override void Release()
    {
        // Guarded because Release may run on an objective whose node is not set.
        if (this.GameNode != null)
        {
            this.GameNode.OnDockedEntitiesCollectionChanged -= this.GameNode_OnDockedEntitiesCollectionChanged;
            this.GameNode.RemoveRelatedMinigameObjective(this);
        }
        base.Release();
    }

    void GameNode_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        // Once the objective is won, later docking changes are ignored.
        if (!StaticString.IsNullOrEmpty(this.Winner))
        {
            return;
        }
        MinigameTeam winningTeam = null;
        Empire winningEmpire = null;
        // The first non-destroyed docked fleet in list order that has a team in this minigame
        // decides the winner, even when fleets of several teams are docked.
        for (int i = 0; i < this.GameNode.DockedEntities.Count; i++)
        {
            Fleet fleet = this.GameNode.DockedEntities[i];
            if (fleet.IsDestroyed)
            {
                continue;
            }
            winningTeam = fleet.GetMinigameTeam(this.Minigame.GUID);
            if (winningTeam != null)
            {
                winningEmpire = fleet.Empire;
                break;
            }
        }
        if (winningTeam == null)
        {
            return;
        }
        winningTeam.Score++;
        this.Winner = winningTeam.Name;
        IEventService eventService = Services.GetService<IEventService>();
        Game.AssertNotNull(eventService);
        eventService.Notify(new EventMinigameObjectiveSecured(winningEmpire, this));
        this.ExplorationMinigame.NotifyObjectiveSecured();
    }
}
